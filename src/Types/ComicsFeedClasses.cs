/*
 * Downloads comic RSS feeds, stores each strip in isolated storage as a folder holding the image
 * and a rewritten content.html page, and reads those folders back as articles. The abstract
 * ComicFeed starts the feed download with WebClient. Each concrete feed parses the XML in its
 * completion handler, starts one image request per strip not yet stored, and deletes stored
 * folders that are not among the first limitOfArticles items. Each image callback writes the files
 * on the UI dispatcher and then raises ArticlesUpdated, which the comic page waits on. GetArticle
 * indexes the list of stored folders, so it returns null until enough strip folders exist.
 */
using System;
using System.Net;
using System.Linq;
using System.Xml.Linq;
using System.Windows.Resources;
using System.IO;
using System.ComponentModel;
using System.Windows.Controls;
using System.IO.IsolatedStorage;
using System.Collections.Generic;

namespace ComicsReader.Types
{
    /// <summary>
    /// Carries downloaded text that is fixed at construction, plus an Error that the creator may
    /// set afterwards.
    /// </summary>
    public class StringDownloadedEventArgs : EventArgs
    {
        private string downloadedContent;
        public string DownloadedContent
        {
            get { return downloadedContent; }
        }
        public Exception Error { get; set; }
        
        public StringDownloadedEventArgs(string content)
        {
            this.downloadedContent = content;
        }
    }

    /// <summary>
    /// Same shape as the text variant, but it carries the downloaded stream.
    /// </summary>
    public class StreamDownloadedEventArgs : EventArgs
    {
        private Stream downloadedStream;
        public Stream DownloadedStream
        {
            get { return downloadedStream; }
        }
        public Exception Error { get; set; }

        public StreamDownloadedEventArgs(Stream stream)
        {
            downloadedStream = stream;
        }
    }
    

    /// <summary>
    /// Base for one feed. It holds the feed link, the TextBlock whose text names the storage
    /// folder, and the article limit, and it leaves parsing and article lookup to subclasses.
    /// </summary>
    public abstract class ComicFeed : INotifyPropertyChanged
    {
        public Uri ImageSource { get; set; }
        public string NotificationCount { get; set; }
        public string ComicTitle { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// A plain delegate field rather than an event, so the subclasses can invoke it directly;
        /// they raise it once per strip written to storage.
        /// </summary>
        public EventHandler ArticlesUpdated;
        public string rssFeedLink = string.Empty;
        /// <summary>
        /// Besides naming the feed's storage folder through its Text, this TextBlock supplies the
        /// Dispatcher that moves image callbacks back to the UI thread.
        /// </summary>
        public TextBlock comicTitle;
        public List<ComicArticle> comicArticles = new List<ComicArticle>();
        public int latestArticleNumber = 0;
        /// <summary>
        /// Caps how many feed items are stored and, on the comic page, how many positions can be
        /// browsed; subclasses replace the default.
        /// </summary>
        public int limitOfArticles = 4;
        public bool downloadInProgress = false;

        /// <summary>
        /// Raises PropertyChanged only when at least one handler is attached, so having no
        /// listeners does not throw.
        /// </summary>
        protected virtual void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// The base version returns the page markup unchanged; subclasses rewrite it just before it
        /// is saved as content.html.
        /// </summary>
        public virtual string ModifyHtml(string html, string title)
        {
            return html;
        }

        /// <summary>
        /// Starts an asynchronous download of rssFeedLink and returns at once. The text arrives in
        /// webclient_DownloadStringCompleted, which the subclasses override to do the parsing and
        /// storing.
        /// </summary>
        public virtual void SyncLatestArticles()
        {
            WebClient webclient = new WebClient();
            webclient.DownloadStringCompleted += new DownloadStringCompletedEventHandler(webclient_DownloadStringCompleted);
            webclient.DownloadStringAsync(new Uri(rssFeedLink));
        }

        /// <summary>
        /// Empty here, so a feed without an override downloads the text and discards it.
        /// </summary>
        public virtual void webclient_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {

        }

        /// <summary>
        /// Returns the stored strip at a zero-based position, or null when that strip is not stored
        /// yet.
        /// </summary>
        public abstract ComicArticle GetArticle(int counter);
    }

    /// <summary>
    /// Keeps up to seven strips; the articles it returns carry markup, folder and date, but
    /// GetArticle sets no title or description for them.
    /// </summary>
    public class DilbertFeed : ComicFeed
    {
        public DilbertFeed()
        {
            limitOfArticles = 7;
            comicTitle = new TextBlock();
            comicTitle.Text = "DILBERT";
            rssFeedLink = "http://feeds.dilbert.com/DilbertDailyStrip?format=xml";
        }
        //The article is fetched from the isolated storage... that is where it is syndicated to.
        public override ComicArticle GetArticle(int counter)
        {
            using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // No feed folder means nothing has been stored yet; the null makes the page show
                // its spinner and wait for ArticlesUpdated.
                if (!storage.DirectoryExists(comicTitle.Text))
                    return null;

                List<string> directoryList = 
                    storage.GetDirectoryNames(String.Format(@"{0}\*",comicTitle.Text)).ToList();

                // The counter indexes the folder list; for example, with three stored folders,
                // counters 0 to 2 return articles and 3 returns null.
                if (directoryList.Count <= counter)
                {
                    return null;
                }

                ComicArticle article = new ComicArticle();
                // This folder path becomes htmlFilePath, which the page uses as the browser's
                // base, so content.html finds the image saved beside it.
                string folderName = System.IO.Path.Combine(comicTitle.Text, directoryList[counter]);
                using (IsolatedStorageFileStream fileStream = storage.OpenFile(String.Format(@"{0}\content.html",
                    folderName), FileMode.Open))
                using (TextReader reader = new StreamReader(fileStream))
                {
                    string html = reader.ReadToEnd();
                    article.html = html;
                    article.htmlFilePath = folderName;
                    // The folder name is the feed's pubDate with ':', ',' and '-' replaced by '_',
                    // so it serves as the article's date.
                    article.publishDate = directoryList[counter];
                }

                return article;
            }
        }

        public override string ModifyHtml(string html, string title)
        {
            // Keeps everything before the first '/>', which is the image tag without its end, then
            // closes it with a fixed width and height inside a black page. For '<img src="a.gif"
            // />rest' the saved page holds '<img src="a.gif" width=1000 height=700 />'.
            string image = html.Substring(0,html.IndexOf("/>"));

            //Not a good idea to hardcode these values, but just this once since we know that Dilbert's images are never going to change.
            html = String.Format(@"<html><title>{0}</title><body BGCOLOR=""black"">{1}width={2} height={3} /></description></body></html>", title, image, 1000, 700);

            return html;
        }

        //This method syncs the feeds after checking the isolated storage if they already exist.
        //If the downloaded feed article is not in the isolated storage, thats when the image and
        //the html file are created.
        public override void webclient_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            try
            {
                // A failed download goes straight to the catch, so nothing is stored and no
                // folders are pruned.
                if (e.Error != null)
                    throw new Exception();

                // Starts as every folder already stored. Entries still found in the feed are
                // removed below, and whatever is left is deleted at the end.
                List<string> existingFolders = new List<string>();
                using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (storage.DirectoryExists(comicTitle.Text))
                    {
                        existingFolders = storage.GetDirectoryNames(String.Format(@"{0}\*", comicTitle.Text)).ToList();
                    }
                }

                XElement result = XElement.Parse(e.Result);

                IEnumerable<XElement> items = from i in result.Descendants()
                                              where i.Name.LocalName.Equals("item",
                                              StringComparison.InvariantCultureIgnoreCase) select i;
                // Descriptions and dates are gathered from all items and later paired by position,
                // so each item is expected to hold one description and one pubDate, in the same
                // order.
                IEnumerable<XElement> descriptions = from i in items.Descendants() where i.Name.LocalName.Equals("description", StringComparison.InvariantCultureIgnoreCase) select i;
                IEnumerable<XElement> publishDates = from i in items.Descendants() where i.Name.LocalName.Equals("pubDate", StringComparison.InvariantCultureIgnoreCase) select i;

                int counter = 0;
                foreach (XElement item in descriptions)
                {
                    // Only the first limitOfArticles descriptions are handled; stored folders for
                    // later items stay in existingFolders and are deleted below.
                    if (counter == limitOfArticles)
                        break;

                    XElement date = publishDates.ElementAt(counter);
                    
                    string publishDate = date.Value;
                    // Turns the date into a folder name; for example, 'a:b, c-d' becomes 'a_b_
                    // c_d'. The same name is used for the existence check, for pruning and in the
                    // image callback.
                    publishDate = publishDate.Replace(':','_');
                    publishDate = publishDate.Replace(',','_');
                    publishDate = publishDate.Replace('-','_');

                    using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        // An existing folder means the strip is already stored, so it is kept and
                        // taken off the deletion list instead of being downloaded again.
                        if (storage.DirectoryExists(String.Format(@"{0}/{1}", comicTitle.Text, publishDate)))
                        {
                            existingFolders.Remove(publishDate);
                            //Directory already exists... just let it be
                        }
                        else
                        {
                            // Value is the description's text. Decoding it turns the escaped image
                            // tag into plain markup that can be searched.
                            String itemHtmlDecoded = HttpUtility.HtmlDecode(item.Value);
                            // The image URL is the text between the first 'img src="' and the next
                            // quote.
                            string url = itemHtmlDecoded.Substring(itemHtmlDecoded.IndexOf("img src=\"") + "img src=\"".Length);
                            url = url.Substring(0, url.IndexOf("\""));

                            //Now here download the image and add the html file to it
                            HttpWebRequest imageRequest = (HttpWebRequest)HttpWebRequest.Create(new Uri(url));

                            //A new prop on windows phone. essential for download... The whole stream can be buffered and created later 
                            //Otherwise, only a part of the stream might be copied.
                            imageRequest.AllowReadStreamBuffering = true;

                            RequestState state = new RequestState();
                            state.request = imageRequest;
                            // The text after the last '/' becomes the image's file name inside the
                            // strip folder.
                            state.fileName = url.Substring(url.LastIndexOf('/') + 1);
                            state.htmlContent = itemHtmlDecoded;
                            state.url = url;
                            // Pointing the markup at the bare file name makes the saved page load
                            // the image from its own folder rather than from the web.
                            state.htmlContent = state.htmlContent.Replace(state.url,state.fileName);
                            state.publishDate = publishDate;

                            // The loop does not wait for the image, so several downloads may run
                            // at once; each finishes in OnImageDownloadCompleted with its own
                            // state.
                            imageRequest.BeginGetResponse(OnImageDownloadCompleted, state);
                        }
                    }

                    counter++;
                }

                //The remaining folders does not exist at the ItemList, clear them from Isolated storage.
                using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // Each leftover folder has its files deleted first, because DeleteDirectory
                    // removes only an empty directory.
                    foreach (var item in existingFolders)
                    {
                        string folder = String.Format(@"{0}/{1}", comicTitle.Text, item);
                        foreach (string file in storage.GetFileNames(folder + "/*"))
                        {
                            storage.DeleteFile(folder + "/" + file);
                        }
                        storage.DeleteDirectory(folder);
                    }
                }
            }

            catch (Exception)
            {
                //Here, it means there were no comics to download
            }
        }

        //Called when the image is ready to be downloaded...
        private void OnImageDownloadCompleted(IAsyncResult result)
        {
            // The state built in the feed handler comes back through AsyncState and carries the
            // request, the target names and the rewritten markup.
            RequestState state = (RequestState)result.AsyncState;
            HttpWebRequest request = state.request;
            try
            {
                state.response = (HttpWebResponse)request.EndGetResponse(result);
            }
            catch (WebException)
            {
                //The image could not be downloaded; the strip is fetched again at the next sync.
                return;
            }
            Stream imageStream = state.response.GetResponseStream();

            // With the whole response buffered, Length is known here, and the array is sized from
            // it and filled with a single Read call.
            byte[] imageData = new byte[imageStream.Length];
            imageStream.Read(imageData, 0, (int)(imageStream.Length));

            // Storage writes and the ArticlesUpdated call run on the UI thread through the
            // TextBlock's Dispatcher, so handlers such as the comic page's can change controls
            // directly.
            comicTitle.Dispatcher.BeginInvoke(() =>
            {
                using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // Makes sure the feed folder and then the strip folder exist before any file
                    // is opened inside them.
                    if (!storage.DirectoryExists(comicTitle.Text))
                    {
                        storage.CreateDirectory(comicTitle.Text);
                    }

                    if (!storage.DirectoryExists(String.Format(@"{0}/{1}", comicTitle.Text, state.publishDate)))
                    {
                        storage.CreateDirectory(String.Format(@"{0}/{1}", comicTitle.Text, state.publishDate));
                    }
                }//Dispose file storage

                using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                using (IsolatedStorageFileStream fileStream = storage.OpenFile(
                                String.Format(@"{0}/{1}/{2}", comicTitle.Text, state.publishDate, state.fileName), FileMode.OpenOrCreate))
                using (IsolatedStorageFileStream htmlStream = storage.OpenFile(
                                    String.Format(@"{0}/{1}/content.html", comicTitle.Text, state.publishDate), FileMode.OpenOrCreate))
                using (StreamWriter write = new StreamWriter(fileStream))
                using (StreamWriter htmlWrite = new StreamWriter(htmlStream))
                {
                    // The image bytes go straight to the underlying file stream, bypassing the
                    // writer's text encoding.
                    write.BaseStream.Write(imageData, 0, (int)imageStream.Length);
                    
                    // The subclass's ModifyHtml rewrites the markup before it is saved as
                    // content.html, the page that GetArticle later reads back.
                    string modifiedHtml = ModifyHtml(state.htmlContent, state.title);
                    htmlWrite.Write(modifiedHtml);
                }
                state.response.Close();
                
                // Raised once per stored strip, after its files are closed, so a waiting page that
                // calls GetArticle can now find the new folder.
                if (ArticlesUpdated != null)
                {
                    ArticlesUpdated(this, new EventArgs());
                }

                return;
            });
        }
    }


    /// <summary>
    /// Keeps up to four strips. Unlike the other feed, it stores each item's title, so its articles
    /// can show a title and a description.
    /// </summary>
    public class XkcdComicFeed : ComicFeed
    {
        public XkcdComicFeed()
        {
            limitOfArticles = 4;
            comicTitle = new TextBlock();
            comicTitle.Text = "xkcd";
            rssFeedLink = "http://xkcd.com/rss.xml";
        }

        //The article is fetched from the isolated storage... that is where it is syndicated to.
        public override ComicArticle GetArticle(int counter)
        {
            using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Returning null here, as for a position past the stored folders below, makes the
                // page wait for ArticlesUpdated.
                if (!storage.DirectoryExists(comicTitle.Text))
                    return null;

                List<string> directoryList =
                    storage.GetDirectoryNames(String.Format(@"{0}\*", comicTitle.Text)).ToList();

                if (directoryList.Count <= counter)
                {
                    return null;
                }

                ComicArticle article = new ComicArticle();
                string folderName = System.IO.Path.Combine(comicTitle.Text, directoryList[counter]);
                using (IsolatedStorageFileStream fileStream = storage.OpenFile(String.Format(@"{0}\content.html",
                    folderName), FileMode.Open))
                using (TextReader reader = new StreamReader(fileStream))
                {
                    string html = reader.ReadToEnd();
                    article.html = html;
                    article.htmlFilePath = folderName;

                    // The description is the text from the first alt=" up to the next '" width';
                    // for example, 'alt="Hi" width=' gives 'Hi'. Both markers come from the page
                    // that ModifyHtml saved.
                    int startIndex = html.IndexOf("alt=\"") + "alt=\"".Length;
                    int endIndex = html.IndexOf("\" width",startIndex);
                    article.description = html.Substring(startIndex, endIndex - startIndex);

                    // The title is read back from the <title> element that ModifyHtml filled with
                    // the item's title.
                    startIndex = html.IndexOf("<title>") + "<title>".Length;
                    endIndex = html.IndexOf("</title>", startIndex);
                    article.title = html.Substring(startIndex, endIndex - startIndex);
                    
                    // As with the other feed, the folder name is the cleaned pubDate and serves as
                    // the article's date.
                    article.publishDate = directoryList[counter];
                }

                return article;
            }
        }

        public override string ModifyHtml(string html, string title)
        {
            // Same rewrite as the other feed: keeps the image tag up to '/>', closes it with a
            // fixed size and puts the item title into the page's <title>.
            string image = html.Substring(0, html.IndexOf("/>"));

            //Not a good idea to hardcode these values.
            html = String.Format(@"<html><title>{0}</title><body BGCOLOR=""black"">{1}width={2} height={3} /></description></body></html>", title, image, 1000, 700);

            return html;
        }

        //This method syncs the feeds after checking the isolated storage if they already exist.
        //If the downloaded feed article is not in the isolated storage, thats when the image and
        //the html file are created.
        public override void webclient_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null)
                    throw new Exception();

                // Holds every stored folder; folders still in the feed are removed from it, and
                // the rest are deleted after the loop.
                List<string> existingFolders = new List<string>();
                using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (storage.DirectoryExists(comicTitle.Text))
                    {
                        existingFolders = storage.GetDirectoryNames(String.Format(@"{0}\*", comicTitle.Text)).ToList();
                    }
                }


                XElement result = XElement.Parse(e.Result);

                IEnumerable<XElement> items = from i in result.Descendants()
                                              where i.Name.LocalName.Equals("item",
                                              StringComparison.InvariantCultureIgnoreCase)
                                              select i;
                IEnumerable<XElement> descriptions =  from i in items.Descendants() where i.Name.LocalName.Equals("description", StringComparison.InvariantCultureIgnoreCase) select i;
                IEnumerable<XElement> publishDates =  from i in items.Descendants() where i.Name.LocalName.Equals("pubDate", StringComparison.InvariantCultureIgnoreCase) select i;
                // Titles are paired with descriptions by position, like the dates. Only
                // descendants of items are searched, so the channel's own title is not in the
                // list.
                IEnumerable<XElement> titles =  from i in items.Descendants() where i.Name.LocalName.Equals("title", StringComparison.InvariantCultureIgnoreCase) select i;
                
                int counter = 0;
                foreach (XElement item in descriptions)
                {
                    if (counter == limitOfArticles)
                        break;

                    // ElementAt walks the date query again from the start on each pass, and it
                    // throws when an item lacks a date; the catch below then stops the sync.
                    XElement date = publishDates.ElementAt(counter);
                    
                    string publishDate = date.Value;
                    publishDate = publishDate.Replace(':','_');
                    publishDate = publishDate.Replace(',','_');
                    publishDate = publishDate.Replace('-','_');

                    XElement title = titles.ElementAt(counter);
                    string titleValue = title.Value;

                    using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        if (storage.DirectoryExists(String.Format(@"{0}/{1}", comicTitle.Text,publishDate)))
                        {
                            //Item Exists: Don't redownload.
                            existingFolders.Remove(publishDate);
                        }
                        else
                        {
                            // Unlike the other feed, this decodes the whole element's markup
                            // rather than only its text, so the description's own start tag is
                            // part of the saved content.
                            String itemHtmlDecoded = HttpUtility.HtmlDecode(item.ToString());
                            string url = itemHtmlDecoded.Substring(itemHtmlDecoded.IndexOf("img src=\"") + "img src=\"".Length);
                            url = url.Substring(0, url.IndexOf("\""));

                            //Now here download the image and add the html file to it
                            HttpWebRequest imageRequest = (HttpWebRequest)HttpWebRequest.Create(new Uri(url));

                            //A new prop on windows phone. essential for download... The whole stream can be buffered and created later 
                            //Otherwise, only a part of the stream might be copied.
                            imageRequest.AllowReadStreamBuffering = true;

                            RequestState state = new RequestState();
                            state.request = imageRequest;
                            state.fileName = url.Substring(url.LastIndexOf('/') + 1);
                            state.htmlContent = itemHtmlDecoded;
                            state.url = url;
                            // The title goes with the request so that ModifyHtml can write it into
                            // the saved page, where GetArticle reads it back.
                            state.title = titleValue;
                            state.htmlContent = state.htmlContent.Replace(state.url, state.fileName);
                            state.publishDate = publishDate;

                            imageRequest.BeginGetResponse(OnImageDownloadCompleted, state);
                        }
                    }

                    counter++;
                }

                //The remaining folders does not exist at the ItemList, clear them from Isolated storage.
                using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    foreach (string item in existingFolders)
                    {
                        string folder = String.Format(@"{0}/{1}", comicTitle.Text, item);
                        // The files come out before the folder, because DeleteDirectory needs an
                        // empty directory.
                        foreach (string file in storage.GetFileNames(folder + "/*"))
                        {
                            storage.DeleteFile(folder + "/" + file);
                        }
                        storage.DeleteDirectory(folder);
                    }
                }
            }

            catch (Exception)
            {
                //Here, it means there were no comics to download
            }
        }

        //Called when the image is ready to be downloaded...
        private void OnImageDownloadCompleted(IAsyncResult result)
        {
            // Works like the other feed's callback: it buffers the image, then writes both files
            // and raises ArticlesUpdated on the UI thread.
            RequestState state = (RequestState)result.AsyncState;
            HttpWebRequest request = state.request;
            try
            {
                state.response = (HttpWebResponse)request.EndGetResponse(result);
            }
            catch (WebException)
            {
                //The image could not be downloaded; the strip is fetched again at the next sync.
                return;
            }
            Stream imageStream = state.response.GetResponseStream();

            byte[] imageData = new byte[imageStream.Length];
            imageStream.Read(imageData, 0, (int)(imageStream.Length));

            // Moving to the TextBlock's Dispatcher keeps the storage writes and the page's
            // handlers on the UI thread.
            comicTitle.Dispatcher.BeginInvoke(() =>
            {
                using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (!storage.DirectoryExists(comicTitle.Text))
                    {
                        storage.CreateDirectory(comicTitle.Text);
                    }

                    if (!storage.DirectoryExists(String.Format(@"{0}/{1}", comicTitle.Text, state.publishDate)))
                    {
                        storage.CreateDirectory(String.Format(@"{0}/{1}", comicTitle.Text, state.publishDate));
                    }
                }//Dispose file storage

                using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                using (IsolatedStorageFileStream fileStream = storage.OpenFile(
                                String.Format(@"{0}/{1}/{2}", comicTitle.Text, state.publishDate, state.fileName), FileMode.OpenOrCreate))
                using (IsolatedStorageFileStream htmlStream = storage.OpenFile(
                                    String.Format(@"{0}/{1}/content.html", comicTitle.Text, state.publishDate), FileMode.OpenOrCreate))
                using (StreamWriter write = new StreamWriter(fileStream))
                using (StreamWriter htmlWrite = new StreamWriter(htmlStream))
                {
                    write.BaseStream.Write(imageData, 0, (int)imageStream.Length);

                    // The saved page keeps the alt text and the title that GetArticle later cuts
                    // out as the description and the title.
                    string modifiedHtml = ModifyHtml(state.htmlContent, state.title);
                    htmlWrite.Write(modifiedHtml);
                }
                state.response.Close();

                // Fired once per stored strip, so a page waiting on a missing position retries
                // after each new folder appears.
                if (ArticlesUpdated != null)
                {
                    ArticlesUpdated(this, new EventArgs());
                }

                return;
            });
        }
    }
}
