/*
 * Builds the three comic feeds, binds each one to its tile button and starts their syncs once the
 * page has loaded. A tile click hands the chosen feed to the comic page and then navigates there.
 * The feeds sit in static fields so other code can reach them through MainPage, and each
 * construction of the page replaces them with new objects.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using ComicsReader.Types;

namespace ComicsReader
{
    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// These are static but reassigned in the constructor, so whichever MainPage instance was
        /// built last owns the live feed objects.
        /// </summary>
        public static XkcdComicFeed xkcd;
        public static DilbertFeed dilbert;
        public static PhdComicsFeed phdComics;
       

        public MainPage()
        {
            InitializeComponent();
            SupportedOrientations = SupportedPageOrientation.Portrait | SupportedPageOrientation.Landscape;

            //initializing the comics objects
            dilbert = new DilbertFeed() { ComicTitle = "DILBERT", ImageSource = new Uri(@"Resources\one.jpg", UriKind.Relative), NotificationCount = "0" };
            xkcd = new XkcdComicFeed() { ComicTitle = "xkcd", ImageSource = new Uri(@"Resources\two.jpg", UriKind.Relative), NotificationCount = "0" };
            phdComics = new PhdComicsFeed() { ComicTitle = "PhD Comics", ImageSource = new Uri(@"Resources\three.jpg", UriKind.Relative), NotificationCount = "0" };            
           
            // DataContext lets each button's bindings read the title, image and count of its own
            // feed.
            btnComicDilbert.DataContext = dilbert;
            btnComicXkcd.DataContext = xkcd;
            btnComicPhdComics.DataContext = phdComics;


            //sync the data
          
            this.Loaded += new RoutedEventHandler(MainPage_Loaded);
        }

        /// <summary>
        /// The sync waits for Loaded so the page is built and bound before the feeds start work.
        /// </summary>
        void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            xkcd.SyncLatestArticles();
            dilbert.SyncLatestArticles();
            phdComics.SyncLatestArticles();
        }

        private void btnComicDilbert_Click(object sender, RoutedEventArgs e)
        {
            // The root visual is the application frame, which outlives the page change, so its Tag
            // carries the feed object across navigation while the query string names it.
            FrameworkElement element = Application.Current.RootVisual as FrameworkElement;
            element.Tag = MainPage.dilbert;
            this.NavigationService.Navigate(new Uri("/ComicPage.xaml?comics=dilbert", UriKind.Relative));            
        }

        private void btnComicXkcd_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement element = Application.Current.RootVisual as FrameworkElement;
            element.Tag = MainPage.xkcd;
            this.NavigationService.Navigate(new Uri("/ComicPage.xaml?comics=xkcd", UriKind.Relative));            
        }

        private void btnComicPhdComics_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement element = Application.Current.RootVisual as FrameworkElement;
            element.Tag = MainPage.phdComics;
            this.NavigationService.Navigate(new Uri("/ComicPage.xaml?comics=phdcomics", UriKind.Relative));            
        }
    }
}
