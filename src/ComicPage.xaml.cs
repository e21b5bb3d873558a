/*
 * Shows one stored comic strip at a time in a web browser control and steps through the feed's
 * strips with next and previous buttons, wrapping at both ends. On navigation it takes the feed
 * from the root visual's Tag and uses the feed's article limit as the wrap bound. Each display
 * asks the feed for the article at the current index. When none is stored yet, it shows a spinner
 * and waits on the feed's ArticlesUpdated delegate, retrying after each update. The browser's
 * Loaded handler starts a display, and navigation starts one only once the browser has loaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using ComicsReader.Types;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Shell;

namespace ComicsReader
{
    public partial class ComicPage : PhoneApplicationPage
    {
        /// <summary>
        /// Position in the feed's stored strips, kept between 0 and MAX - 1 by the two button
        /// handlers.
        /// </summary>
        private int currentIndex = 0;
        /// <summary>
        /// Wrap bound for navigation, replaced by the feed's limitOfArticles on navigation; with 7,
        /// pressing next at index 6 gives 7 % 7 = 0.
        /// </summary>
        private int MAX = 5;
        private string currentComics = string.Empty;
        /// <summary>
        /// Set when the browser raises Loaded; navigation displays a strip right away only after
        /// that.
        /// </summary>
        private bool isBrowserLoaded = false;
        private ComicFeed currentFeed = null;

        public ComicPage()
        {
            InitializeComponent();
            webBrowser1.Loaded += new RoutedEventHandler(webBrowser1_Loaded);
        }

        void webBrowser1_Loaded(object sender, RoutedEventArgs e)
        {
            isBrowserLoaded = true;

            DisplayFeed();
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            currentComics = string.Empty;
            if (NavigationContext.QueryString.TryGetValue("comics", out currentComics))
            {
                currentFeed = (Application.Current.RootVisual as FrameworkElement).Tag as ComicFeed;
                // The page can move through only as many positions as the feed keeps in storage.
                MAX = currentFeed.limitOfArticles;
                
                if (isBrowserLoaded == true)
                {
                    DisplayFeed();
                }
            }
        }

        private void DisplayFeed()
        {
            ComicArticle article = currentFeed.GetArticle(currentIndex);
            if (article == null)
            {
                Spinner.Visibility = Visibility.Visible;
                webBrowser1.Visibility = Visibility.Collapsed;
                
                //Wait for Article Lists to be updated
                currentFeed.ArticlesUpdated -= DownloadCompleted;
                currentFeed.ArticlesUpdated += new EventHandler(DownloadCompleted);

                //To avoid Index out of bounds exception
                DescriptionTextBlock.Text = string.Empty;
                return;
            }

            UpdateBrowserWithArticle(article);
        }

        void DownloadCompleted(object sender, EventArgs e)
        {
            // Unsubscribing first means each update is handled once. The handler adds itself back
            // only while the strip is still missing, and it reads currentIndex again, so a page
            // change made while waiting is used.
            currentFeed.ArticlesUpdated -= DownloadCompleted;

            ComicArticle article = currentFeed.GetArticle(currentIndex);
            if (article == null)
            {
                Spinner.Visibility = Visibility.Visible;
                webBrowser1.Visibility = Visibility.Collapsed;

                //Wait for Article Lists to be updated
                currentFeed.ArticlesUpdated += new EventHandler(DownloadCompleted);
                return;
            }

            UpdateBrowserWithArticle(article);
        }

        private void UpdateBrowserWithArticle(ComicArticle article)
        {
            webBrowser1.Visibility = Visibility.Visible;
            Spinner.Visibility = Visibility.Collapsed;
            DescriptionTextBlock.Text = string.Empty;
            PageTitle.Text = string.Empty;
            
            PageTitle.Text = article.title;
            DescriptionTextBlock.Text = article.description;
            // Base points the browser at the strip's folder in isolated storage, so the relative
            // content.html and the image file it names are both loaded from there.
            webBrowser1.Base = article.htmlFilePath;
            webBrowser1.Navigate(new Uri("content.html", UriKind.Relative));
        }

        private void NextButton_Click(object sender, EventArgs e)
        {
            currentIndex++;
            currentIndex %= MAX;
            DisplayFeed();
        }

        private void PreviousButton_Click(object sender, EventArgs e)
        {
            currentIndex--;
            if (currentIndex < 0)
            {
                // Stepping back from 0 gives -1, which wraps to the last position; for example,
                // MAX 7 gives 6.
                currentIndex = MAX - 1;
            }

            DisplayFeed();
        }
    }
}
