using System;
using System.IO.IsolatedStorage;
using System.Net;
using System.Windows.Controls;
using System.Windows;

namespace ComicsReader.Types
{
    public class ContentDownloader
    {
        #region Events

        private EventHandler stringDownloadCompleted;
        private EventHandler streamDownloadCompleted;

        public event EventHandler StringDownloadCompleted
        {
            add { stringDownloadCompleted += value; }
            remove { stringDownloadCompleted -= value; }
        }

        public event EventHandler StreamDownloadCompleted
        {
            add { streamDownloadCompleted += value; }
            remove { streamDownloadCompleted -= value; }
        }

        #endregion
        //! Begins an asynchronous downloads string loading
        /*!
          \param url URL of the file being loaded
        */
        public void DownloadString(string url)
        {
            // A new WebClient is created per call, so overlapping downloads share no client.
            // Completion goes through the virtual handler, so an override decides whether the
            // event is raised at all.
            WebClient webClient = new WebClient();
            webClient.DownloadStringCompleted += new DownloadStringCompletedEventHandler(webclient_DownloadStringCompleted);
            webClient.DownloadStringAsync(new Uri(url));
        }

        //! Triggered when DownloadString is completed
        /*!
          \param sender sender object
          \param e event argument
        */
        public virtual void webclient_DownloadStringCompleted(object sender, System.Net.DownloadStringCompletedEventArgs e)
        {
            // On error the arguments carry a null payload plus the Error. e.Result is only read
            // when there is no error, because reading it after a failure throws.
            if (stringDownloadCompleted != null)
            { stringDownloadCompleted(this, e.Error != null ? new StringDownloadedEventArgs(null) { Error = e.Error } : new StringDownloadedEventArgs(e.Result)); }
        }   //! Closes webclient_DownloadStringCompleted

        //! Begins an asynchronous download of a stream
        /*!
          \param url URL of the file being loaded
        */
        public void DownloadStream(string url)
        {
            WebClient webClient = new WebClient();
            webClient.OpenReadCompleted += new OpenReadCompletedEventHandler(webclient_OpenReadCompleted);
            webClient.OpenReadAsync(new Uri(url));
        }

        //! Triggered when DownloadStream is completed
        /*!
          \param sender sender object
          \param e event argument
        */
        public virtual void webclient_OpenReadCompleted(object sender, System.Net.OpenReadCompletedEventArgs e)
        {
            // The stream is passed on without being read or disposed here, so it belongs to the
            // event's handler.
            if (streamDownloadCompleted != null)
            { streamDownloadCompleted(this, e.Error != null ? new StreamDownloadedEventArgs(null) { Error = e.Error } : new StreamDownloadedEventArgs(e.Result)); }
        }   //! Closes webclient_OpenReadCompleted
    }   //! ContentDownloader
}   //! ComicsReader.Types
