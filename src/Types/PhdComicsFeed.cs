/*
 * Keeps a local copy of recent PhD Comics strips in isolated storage, with one folder per publish
 * date under the feed's title folder, and reads them back as ComicArticle objects. When the RSS
 * text arrives, the download handler parses the items and starts an image request for each date
 * that has no folder yet. It then deletes the folders whose dates are not among the first
 * limitOfArticles items. Each image callback runs off the UI thread and then moves to the UI
 * thread through comicTitle's Dispatcher to create the folder, write the image and a content.html
 * page built by ModifyHtml, and raise ArticlesUpdated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.IsolatedStorage;
using System.Net;
using System.Windows.Controls;
using System.IO;
using System.Xml.Linq;
using System.Windows;

namespace ComicsReader.Types
{
    public class PhdComicsFeed : ComicFeed
    {
        public PhdComicsFeed()
        {
            // The title text doubles as the root folder name in isolated storage, so every storage
            // path below starts with phdcomics.
            latestArticleNumber = 7;
            comicTitle = new TextBlock();
            comicTitle.Text = "phdcomics";
            rssFeedLink = @"http://www.phdcomics.com/gradfeed.php";
        }

        /// <summary>
        /// Returns the strip at position counter among the date folders, in the order
        /// GetDirectoryNames lists them. It returns null when the root folder is missing or counter
        /// is past the end; for example, with two folders, counter 2 gives null.
        /// </summary>
        public override ComicArticle GetArticle(int counter)
        {
            using (IsolatedStorageFile userStoreForApplication = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!userStoreForApplication.DirectoryExists(comicTitle.Text))
                { return null; }

                List<string> directoryList = userStoreForApplication.GetDirectoryNames(comicTitle.Text + "\\*").ToList();
                if (directoryList.Count <= counter)
                { return null; }

                ComicArticle article = new ComicArticle();
                string folderName = System.IO.Path.Combine(comicTitle.Text, directoryList[counter]);
                // content.html is opened with FileMode.Open, so a date folder without that file
                // makes this call throw instead of returning null.
                using (IsolatedStorageFileStream fileStream = userStoreForApplication.OpenFile(string.Format("{0}\\content.html", folderName), FileMode.Open))
                {
                    using (TextReader reader = new StreamReader(fileStream))
                    {
                        string html = reader.ReadToEnd();
                        article.html = html;
                        article.htmlFilePath = folderName;
                        article.description = string.Empty;
                        // The title is the text between the first <title> and the next </title>,
                        // HTML-decoded; pages written by ModifyHtml carry exactly that tag.
                        int startIndex = html.IndexOf("<title>") + "<title>".Length;
                        int endIndex = html.IndexOf("</title>", startIndex);
                        article.title = System.Net.HttpUtility.HtmlDecode(html.Substring(startIndex, endIndex - startIndex));
                        // The folder name is the publish date with underscores, so it is returned
                        // as the date string.
                        article.publishDate = directoryList[counter];
                    }
                }
                return article;
            }
        }

        /// <summary>
        /// Keeps the markup up to one character before &lt;/img&gt;, dropping that character, and
        /// appends width and height as attributes closed with /&gt;. For &lt;img
        /// src="a.gif"&gt;&lt;/img&gt;, IndexOf gives 17, the cut keeps &lt;img src="a.gif" and the
        /// body becomes &lt;img src="a.gif"width=1000 height=700 /&gt; on a black page titled with
        /// the encoded title.
        /// </summary>
        public override string ModifyHtml(string html, string title)
        {
            string image = html.Substring(0, html.IndexOf("</img>") - 1);
            html = string.Format("<html><title>{0}</title><body BGCOLOR=\"black\">{1}width={2} height={3} /></body></html>", System.Net.HttpUtility.HtmlEncode(title), image, 1000, 700);
            return html;
        }

        //! Triggered when DownloadString is completed
        /*!
          \param sender sender object
          \param e event argument
        */
        public override void webclient_DownloadStringCompleted(object sender, System.Net.DownloadStringCompletedEventArgs e)
        {
            try
            {
                // A failed download throws into the empty catch at the end, so nothing on disk is
                // created or deleted.
                if (e.Error != null)
                { throw new Exception(); }

                List<string> fileNames = new List<string>();
                // fileNames starts as every existing date folder; entries still found in the feed
                // are removed below, and whatever remains afterwards is deleted.
                using (IsolatedStorageFile userStoreForApplication = IsolatedStorageFile.GetUserStoreForApplication())
                { if (userStoreForApplication.DirectoryExists(comicTitle.Text)) { fileNames = userStoreForApplication.GetDirectoryNames(comicTitle.Text + @"\*").ToList(); } }
              
                    //<Summary>
                    //Synchronize the RSS with the local file storage                
                    //</Summary>
                    XElement el = XElement.Parse(e.Result);

                    //<summary>
                    //getting the items from the document
                    //</summary>

                    var items = from i in el.Descendants() where i.Name.LocalName.Equals("item", StringComparison.CurrentCultureIgnoreCase) select i;
                    // Descriptions, dates and titles are gathered separately across all items and
                    // matched by position, so each item must hold exactly one of each for the
                    // indexes to stay aligned.
                    var itemDescriptions = from i in items.Descendants() where i.Name.LocalName.Equals("description", StringComparison.CurrentCultureIgnoreCase) select i;
                    var itemPublishDates = from i in items.Descendants() where i.Name.LocalName.Equals("pubDate", StringComparison.CurrentCultureIgnoreCase) select i;
                    var itemTitles = from i in items.Descendants() where i.Name.LocalName.Equals("title", StringComparison.CurrentCultureIgnoreCase) select i;
                    int count = 0;

              
                    //<summary>
                    //Iterate through the item descriptions in the RSS
                    //</summary>
                    foreach (var item in itemDescriptions)
                    {
                        // Only the first limitOfArticles items are considered, and older strips
                        // outside that window lose their folders in the cleanup below.
                        if (count == limitOfArticles) { break; }

                        string itemPubDateString = itemPublishDates.ElementAt(count).Value;
                        DateTime date = DateTime.Parse(itemPubDateString);
                        // The short date follows the current culture, and its slashes become
                        // underscores so it can serve as a folder name; for example, 3/14/2012
                        // becomes 3_14_2012 under a US culture.
                        string publishDate = date.Date.ToShortDateString().Replace("/", "_");

                        string itemTitle = itemTitles.ElementAt(count).Value;
                        // Keeps the text between the first and last single quote, so a title like
                        // Comic: 'Deadline' yields Deadline.
                        int startTitle = itemTitle.IndexOf('\'') + 1; int lastTitle = itemTitle.LastIndexOf('\'');
                        itemTitle = itemTitle.Substring(startTitle, lastTitle - startTitle);

                        //find out if the comic volume exists
                        using (IsolatedStorageFile userStoreForApplication = IsolatedStorageFile.GetUserStoreForApplication())
                        {
                            // An existing folder means the strip is already stored, so its date is
                            // only taken off the delete list; otherwise a new download starts.
                            if (userStoreForApplication.DirectoryExists(comicTitle.Text + "/" + publishDate))
                            {
                                fileNames.Remove(publishDate);
                            }
                            else
                            {
                                //<summary>
                                //Parse the content into img tag item
                                //</summary>
                                string itemDescription = System.Net.HttpUtility.HtmlDecode(item.ToString());
                                // The decoded description is cut from the first <img to the end of
                                // the first </img>, and the src attribute value is then taken from
                                // that fragment.
                                itemDescription = itemDescription.Substring(itemDescription.IndexOf("<img"));
                                itemDescription = itemDescription.Substring(0, itemDescription.IndexOf("</img>") + "</img>".Length);

                                string imgSource = itemDescription.Substring(itemDescription.IndexOf("img ") + "img ".Length);
                                imgSource = imgSource.Substring(imgSource.IndexOf("src=\"") + "src=\"".Length);
                                imgSource = imgSource.Substring(0, imgSource.IndexOf("\""));

                                //this code is used to download the image
                                System.Net.HttpWebRequest imageRequest = (HttpWebRequest)HttpWebRequest.Create(new Uri(imgSource));
                                // Buffering the whole response lets the callback read the stream
                                // length and get the full image in a single Read.
                                imageRequest.AllowReadStreamBuffering = true;

                                RequestState reqState = new RequestState();
                                reqState.request = imageRequest;
                                reqState.fileName = imgSource.Substring(imgSource.LastIndexOf('/')+1);
                                reqState.htmlContent = itemDescription;
                                reqState.url = imgSource;
                                reqState.title = itemTitle;
                                reqState.htmlContent = reqState.htmlContent.Replace(reqState.url, reqState.fileName);
                                reqState.publishDate = publishDate;
                                // The date folder is created only when this request completes, so
                                // a failed image leaves no folder and the date counts as new at
                                // the next sync.
                                imageRequest.BeginGetResponse(new AsyncCallback(OnImageDownloadCompleted), reqState);
                            }
                        }
                        count++;
                    }

                    using (IsolatedStorageFile userStoreForApplication = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        foreach (string filename in fileNames)
                        {
                            // Files are deleted first because DeleteDirectory removes only an
                            // empty folder.
                            string folder = comicTitle.Text + "/" + filename;
                            foreach (string file in userStoreForApplication.GetFileNames(folder + "/*")) { userStoreForApplication.DeleteFile(folder + "/" + file); }
                            userStoreForApplication.DeleteDirectory(folder);
                        }
                    }
                
            }
            catch (Exception) { }
        }   //! Closes webclient_DownloadStringCompleted

        void OnImageDownloadCompleted(IAsyncResult result)
        {
            // get the request's asynchronous state.
            RequestState reqState = (RequestState)result.AsyncState;
            HttpWebRequest request = reqState.request;
            // End the Asynchronous response.
            try { reqState.response = (HttpWebResponse)request.EndGetResponse(result); }
            catch (WebException) { return; }   // the image could not be downloaded; the strip is fetched again at the next sync
            // Start reading data from the response stream.
            Stream imageStream = reqState.response.GetResponseStream();
            // The buffer is sized from the stream length, which the buffered request makes
            // available.
            byte[] imageData = new byte[imageStream.Length];
            imageStream.Read(imageData, 0, (int)imageStream.Length);

            // Storage writes and the event are moved to the UI thread through the TextBlock's
            // Dispatcher, so ArticlesUpdated handlers run there and can touch controls.
            this.comicTitle.Dispatcher.BeginInvoke(delegate()
                                            {               
                                                using (IsolatedStorageFile userStoreForApplication = IsolatedStorageFile.GetUserStoreForApplication())
                                                {                                          
                                                    // The root and date folders are created on demand,
                                                    // and FileMode.Create below overwrites any earlier
                                                    // image or page with the same name.
                                                    if (!userStoreForApplication.DirectoryExists(comicTitle.Text))
                                                    { userStoreForApplication.CreateDirectory(comicTitle.Text); }

                                                    if (!userStoreForApplication.DirectoryExists(comicTitle.Text + "/" + reqState.publishDate))
                                                    { userStoreForApplication.CreateDirectory(comicTitle.Text + "/" + reqState.publishDate); }
                                                }

                                                using (IsolatedStorageFile userStoreForApplication = IsolatedStorageFile.GetUserStoreForApplication())
                                                {
                                                    using (IsolatedStorageFileStream userFileStream = userStoreForApplication.OpenFile(comicTitle.Text + "/" + reqState.publishDate + "/" + reqState.fileName, FileMode.Create))
                                                    {
                                                        using (IsolatedStorageFileStream htmlFileStream = userStoreForApplication.OpenFile(comicTitle.Text + "/" + reqState.publishDate + @"/content.html", FileMode.Create))
                                                        {
                                                            using (System.IO.StreamWriter userFileWriter = new System.IO.StreamWriter(userFileStream))
                                                            using (System.IO.StreamWriter htmlFileWriter = new System.IO.StreamWriter(htmlFileStream))
                                                            {
                                                                // The image bytes go straight to the base stream,
                                                                // bypassing the writer's text encoding; the page is
                                                                // then written as text after ModifyHtml shapes it.
                                                                userFileWriter.BaseStream.Write(imageData, 0, (int)imageStream.Length);
                                                                string modifiedHtml = ModifyHtml(reqState.htmlContent, reqState.title);
                                                                htmlFileWriter.Write(modifiedHtml);

                                                            }
                                                        }
                                                    }
                                                }
                                                reqState.response.Close();

                                                // Raised once for each saved strip, after its files
                                                // are closed.
                                                if (ArticlesUpdated != null)
                                                {
                                                    ArticlesUpdated(this, new EventArgs());    
                                                }
                                              
                                            });
        }
    }   //! Closes PhdComicsFeed
}   //! Closes ComicsReader.Types
