/*
 * Tests two helpers against the local server that PhoneTests sets up: ContentDownloader, whose
 * completion events are bridged into TaskCompletionSource tasks so the test thread can wait on
 * them, and IsolatedStorageHelper.GetAllDirectories over a set of newly created folders. Each test
 * first calls PhoneTests.Fresh, which recopies the served files and sets a new PHONE_STORE path.
 * That first call also runs PhoneTests' static initializers, which start the server and set
 * http_proxy before any download begins.
 */
using System.IO;
using System.IO.IsolatedStorage;
using System.Threading.Tasks;
using ComicsReader.Types;
using Xunit;

namespace ComicsReader.Tests
{
    public class HelperTests
    {
        /// <summary>
        /// Both downloads are started before either is awaited, and each result is compared with
        /// the file the server was given to serve.
        /// </summary>
        [Fact]
        public void ContentDownloaderRaisesEachEventWithWhatWasServed()
        {
            PhoneTests.Fresh();
            ContentDownloader downloader = new ContentDownloader();
            TaskCompletionSource<string> text = new TaskCompletionSource<string>();
            TaskCompletionSource<byte[]> bytes = new TaskCompletionSource<byte[]>();
            downloader.StringDownloadCompleted += (sender, e) => text.SetResult(((StringDownloadedEventArgs)e).DownloadedContent);
            downloader.StreamDownloadCompleted += (sender, e) =>
            {
                // Copying the stream into an array inside the handler lets the test thread compare
                // plain bytes once the task completes.
                MemoryStream read = new MemoryStream();
                ((StreamDownloadedEventArgs)e).DownloadedStream.CopyTo(read);
                bytes.SetResult(read.ToArray());
            };

            downloader.DownloadString("http://xkcd.com/rss.xml");
            downloader.DownloadStream("http://imgs.xkcd.com/comics/error_bars.png");

            // WaitAll returns false on timeout rather than throwing, so this assert turns a hang
            // into a failure after 20 seconds.
            Assert.True(Task.WaitAll(new Task[] { text.Task, bytes.Task }, 20000));
            Assert.Equal(File.ReadAllText(Path.Combine(PhoneTests.Sites, "xkcd.com", "rss.xml")), text.Task.Result);
            Assert.Equal(File.ReadAllBytes(Path.Combine(PhoneTests.Sites, "imgs.xkcd.com", "comics", "error_bars.png")), bytes.Task.Result);
        }

        [Fact]
        public void ContentDownloaderHandsOnTheErrorOfADownloadThatFails()
        {
            PhoneTests.Fresh();
            ContentDownloader downloader = new ContentDownloader();
            TaskCompletionSource<StringDownloadedEventArgs> text = new TaskCompletionSource<StringDownloadedEventArgs>();
            TaskCompletionSource<StreamDownloadedEventArgs> bytes = new TaskCompletionSource<StreamDownloadedEventArgs>();
            downloader.StringDownloadCompleted += (sender, e) => text.SetResult((StringDownloadedEventArgs)e);
            downloader.StreamDownloadCompleted += (sender, e) => bytes.SetResult((StreamDownloadedEventArgs)e);

            downloader.DownloadString("http://xkcd.com/none.xml");
            downloader.DownloadStream("http://imgs.xkcd.com/comics/none.png");

            Assert.True(Task.WaitAll(new Task[] { text.Task, bytes.Task }, 20000));
            // A missing path is expected to surface as an error whose message contains the 404
            // status, with the content left null rather than empty.
            Assert.Contains("404", text.Task.Result.Error.Message);
            Assert.Null(text.Task.Result.DownloadedContent);
            Assert.Contains("404", bytes.Task.Result.Error.Message);
            Assert.Null(bytes.Task.Result.DownloadedStream);
        }

        [Fact]
        public void GetAllDirectoriesListsEveryFolderUnderThePatternWithItsPath()
        {
            PhoneTests.Fresh();
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                store.CreateDirectory("Top/a/b/c");
                store.CreateDirectory("Top/a/d");
                store.CreateDirectory("Top/e");
                store.CreateDirectory("Other");

                // Paths are expected relative to the pattern's folder, joined with '/', covering
                // every nesting level in this exact order, each parent before its children; Other
                // lies outside the pattern and must not appear.
                Assert.Equal(new[] { "a", "a/b", "a/b/c", "a/d", "e" }, IsolatedStorageHelper.GetAllDirectories("Top/*", store));
            }
        }
    }
}
