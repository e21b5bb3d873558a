/*
 * Drives the whole app end to end through PhoneHost's Phone, which is given the app assembly and
 * answers text commands with a textual screen, against ComicSites, a local server started once per
 * run that serves a copy of the sites folder through http_proxy. Start recopies the served files,
 * optionally deletes some so a download fails, and gives each test a new PHONE_STORE folder. Tests
 * then poll that folder until the sync has written the expected strip folders. Parallel test runs
 * are disabled because all tests share the process environment variables, the one server, the
 * sites copy and MainPage's static feeds.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ComicsReader.Types;
using PhoneHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ComicsReader.Tests
{
    public class PhoneTests
    {
        /// <summary>
        /// A per-run temp folder, unique by GUID, that holds the served copy and every store.
        /// </summary>
        private static readonly string Work = Path.Combine(Path.GetTempPath(), "ComicsReaderTests", Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Internal so HelperTests can compare downloads with the exact files being served.
        /// </summary>
        internal static readonly string Sites = Path.Combine(Work, "sites");

        // One ComicSites for the run, as .NET reads http_proxy once.
        private static readonly ComicSites.ComicSites Server = Serve();

        /// <summary>
        /// The port the server actually uses is read back from Port after construction and put into
        /// the proxy URL.
        /// </summary>
        private static ComicSites.ComicSites Serve()
        {
            ComicSites.ComicSites server = new ComicSites.ComicSites(Sites, 0);
            // Requests that use the default proxy go through this address, so the hosts named in
            // feed URLs are answered from the local copy.
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + server.Port);
            return server;
        }

        // Starts the app as PhoneHost does, on an empty store, with ComicSites serving a fresh copy of sites/.
        internal static Phone Start(params string[] missing)
        {
            Fresh();
            foreach (string file in missing)
            {
                // Paths are relative to sites/, with the host name as the first folder; a deleted
                // file becomes a failed download for the app.
                File.Delete(Path.Combine(Sites, file));
            }
            return new Phone(typeof(App).Assembly.Location);
        }

        internal static void Fresh()
        {
            // The old copy is removed first because tests edit served feeds in place, and
            // File.Copy would throw on a file that already exists.
            if (Directory.Exists(Sites))
            {
                Directory.Delete(Sites, true);
            }
            // The master copy sits in the test output folder; relative paths are kept so each host
            // stays a top-level folder.
            string served = Path.Combine(AppContext.BaseDirectory, "sites");
            foreach (string file in Directory.GetFiles(served, "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(Sites, Path.GetRelativePath(served, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            // A new GUID-named store on every call gives each test an empty store without deleting
            // the previous one.
            Environment.SetEnvironmentVariable("PHONE_STORE", Path.Combine(Work, "store" + Guid.NewGuid().ToString("N")));
        }

        // The strip folders of a comic in the store that hold their content.html.
        internal static string[] Stored(string comic)
        {
            string folder = Path.Combine(Environment.GetEnvironmentVariable("PHONE_STORE"), comic);
            // A strip folder without content.html is not yet counted as stored, and a comic with
            // no folder yields an empty array, so a wait for zero strips succeeds.
            return Directory.Exists(folder)
                ? Directory.GetDirectories(folder).Where(strip => File.Exists(Path.Combine(strip, "content.html"))).ToArray()
                : new string[0];
        }

        // Waits for the sync to store each comic's strips, then for the UI thread to finish writing.
        internal static void WaitForStrips(Phone phone, int dilbert, int xkcd, int phdComics)
        {
            // Counts must match exactly, so a sync that stores too many strips also times out.
            WaitFor(() => Stored("DILBERT").Length == dilbert && Stored("xkcd").Length == xkcd && Stored("phdcomics").Length == phdComics);
            phone.Show();
        }

        internal static void WaitFor(Func<bool> condition)
        {
            // Polls every 20 ms for up to 20 seconds, then asserts once more, so a condition met
            // right at the deadline still passes.
            DateTime end = DateTime.Now.AddSeconds(20);
            while (!condition() && DateTime.Now < end)
            {
                System.Threading.Thread.Sleep(20);
            }
            Assert.True(condition());
        }

        [Fact]
        public void StartShowsATileForEachComic()
        {
            using (Phone phone = Start())
            {
                string screen = phone.Show();

                Assert.StartsWith("== MainPage", screen);
                // The newlines and two-space indents belong to the expected screen text, so any
                // change in how Phone renders a tile breaks these checks.
                Assert.Contains("[btnComicDilbert]\n  image Resources/one.jpg\n  DILBERT\n  0\n", screen);
                Assert.Contains("[btnComicXkcd]\n  image Resources/two.jpg\n  xkcd\n  0\n", screen);
                Assert.Contains("[btnComicPhdComics]\n  image Resources/three.jpg\n  PhD Comics\n  0", screen);
                Assert.DoesNotContain("(missing)", screen);
            }
        }

        [Fact]
        public void SyncStoresTheNewestStripsOfEachComicUpToItsLimit()
        {
            using (Phone phone = Start())
            {
                WaitForStrips(phone, 3, 4, 3);

                // Folder names are the item's pubDate text with commas, colons and the minus sign
                // each turned into an underscore; the ordinal sort keeps the expected order
                // independent of culture.
                Assert.Equal(new[] { "Fri_ 11 Dec 2026 05_00_00 GMT", "Sat_ 12 Dec 2026 05_00_00 GMT", "Thu_ 10 Dec 2026 05_00_00 GMT" },
                    Stored("DILBERT").Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal));
                AssertImages("DILBERT", "dilbert.com/dyn/str_strip");
                AssertImages("xkcd", "imgs.xkcd.com/comics");
                AssertImages("phdcomics", "www.phdcomics.com/comics/archive");

                // The first feed's items carry a title and a description, the second only titles,
                // and the third neither, which leaves just the bar.
                AssertArticles(MainPage.xkcd,
                    "Orbital Laundry|Sock drift is a three-body problem.", "Recursive Lunch|The sandwich contains a smaller sandwich.",
                    "Unit Conversion|One fortnight equals most of a deadline.", "Error Bars|The error bars have error bars.");
                AssertArticles(MainPage.phdComics, "Thesis Weather|", "Office Hours|", "Data Backup|");
                AssertArticles(MainPage.dilbert, "|", "|", "|");
                // For the feed without titles, each of its three stored pages must show the strip
                // image at a fixed 1000 by 700 size.
                Assert.All(Enumerable.Range(0, 3),
                    i => Assert.Contains(".strip.gif\" border=\"0\" width=1000 height=700 />", MainPage.dilbert.GetArticle(i).html));
            }
        }

        // Each strip folder holds the image that the sites serve under its name.
        private static void AssertImages(string comic, string imageFolder)
        {
            foreach (string strip in Stored(comic))
            {
                // Single requires exactly one file besides content.html in each strip folder.
                string image = Directory.GetFiles(strip).Single(file => Path.GetFileName(file) != "content.html");
                // The image's file name maps back to its served path under imageFolder, so its
                // bytes must equal the original's.
                Assert.Equal(File.ReadAllBytes(Path.Combine(Sites, imageFolder, Path.GetFileName(image))), File.ReadAllBytes(image));
                // content.html must refer to the image by its bare file name.
                Assert.Contains("src=\"" + Path.GetFileName(image) + "\"", File.ReadAllText(Path.Combine(strip, "content.html")));
            }
        }

        // GetArticle reads back every stored strip, each "title|description" once, and no more.
        private static void AssertArticles(ComicFeed feed, params string[] expected)
        {
            // Articles are fetched by index 0 to n-1 and compared after sorting, so the order
            // GetArticle returns them in does not matter.
            string[] articles = Enumerable.Range(0, expected.Length).Select(i => feed.GetArticle(i))
                .Select(article => article.title + "|" + article.description).ToArray();
            Assert.Equal(expected.OrderBy(a => a), articles.OrderBy(a => a));
            // The index just past the last expected strip must return null, which catches extra
            // stored articles.
            Assert.Null(feed.GetArticle(expected.Length));
        }

        [Fact]
        public void TappingATileShowsTheComicsFirstStoredStrip()
        {
            using (Phone phone = Start())
            {
                WaitForStrips(phone, 3, 4, 3);

                // The page opens on index 0, and its title, html and description must appear as
                // consecutive screen lines.
                string screen = phone.Command("tap btnComicXkcd");

                ComicArticle first = MainPage.xkcd.GetArticle(0);
                Assert.StartsWith("== ComicPage\n" + first.title + "\nbrowser: " + first.html + "\n" + first.description + "\n", screen);
                Assert.DoesNotContain("(Spinner)", screen);
            }
        }

        [Fact]
        public void TappingATileBeforeItsSyncShowsTheSpinnerUntilAStripIsStored()
        {
            using (Phone phone = Start())
            {
                // No wait for strips here, so the tap is expected to land before the sync has
                // stored any strip of this comic.
                string screen = phone.Command("tap btnComicPhdComics");
                Assert.Contains("(Spinner)", screen);
                Assert.DoesNotContain("browser:", screen);

                // The page drops its spinner by itself once a strip is stored, with no further
                // tap.
                WaitFor(() => !phone.Show().Contains("(Spinner)"));

                // The browser html is expected to carry a title element and a relative src naming
                // one of the comic's gif images.
                Assert.Matches("browser: <html><title>[^<]+</title>.*src=\"phd\\d+s.gif\"", phone.Show());
            }
        }

        [Fact]
        public void NextAndPreviousStepThroughTheStripsAndWrapAtTheLimit()
        {
            using (Phone phone = Start())
            {
                WaitForStrips(phone, 3, 4, 3);
                phone.Command("tap btnComicXkcd");

                // With four stored strips, next visits 1, 2 and 3 and then wraps to 0 through i %
                // 4; the following previous wraps from 0 to 3, then steps down to 2.
                for (int i = 1; i <= 4; i++)
                {
                    Assert.Contains("browser: " + MainPage.xkcd.GetArticle(i % 4).html, phone.Command("tap next"));
                }
                Assert.Contains("browser: " + MainPage.xkcd.GetArticle(3).html, phone.Command("tap previous"));
                Assert.Contains("browser: " + MainPage.xkcd.GetArticle(2).html, phone.Command("tap previous"));
            }
        }

        [Fact]
        public void BackReturnsToTheMainPageAndThereClosesTheApp()
        {
            using (Phone phone = Start())
            {
                phone.Command("tap btnComicDilbert");

                // Back on the comic page returns to the main page; a second back, on the main
                // page, ends the app, which Command reports with a fixed message.
                Assert.StartsWith("== MainPage\n[btnComicDilbert]", phone.Command("back"));
                Assert.Equal("The app has closed.", phone.Command("back"));
            }
        }

        [Fact]
        public void AFeedThatCantBeReadStoresNothingAndTheComicKeepsItsSpinner()
        {
            // Deleting the first feed makes its download fail while the other two comics still
            // sync, and no store folder is created for the failed one.
            using (Phone phone = Start("xkcd.com/rss.xml"))
            {
                WaitForStrips(phone, 3, 0, 3);

                string screen = phone.Command("tap btnComicXkcd");

                Assert.False(Directory.Exists(Path.Combine(Environment.GetEnvironmentVariable("PHONE_STORE"), "xkcd")));
                Assert.Contains("(Spinner)", screen);
                // Ended stays null, so the failed feed did not end the app.
                Assert.Null(phone.Ended);
            }
        }

        [Fact]
        public void SyncAgainRemovesTheFoldersOfStripsThatLeftTheFeed()
        {
            using (Phone phone = Start())
            {
                WaitForStrips(phone, 3, 4, 3);
                string feed = Path.Combine(Sites, "xkcd.com", "rss.xml");
                // The feed is edited on disk while the app runs: one item is removed and a copy of
                // it with a newer pubDate is inserted as the first item.
                XElement rss = XElement.Load(feed);
                XElement dropped = rss.Descendants("item").Single(item => (string)item.Element("title") == "Recursive Lunch");
                XElement added = new XElement(dropped);
                added.Element("pubDate").Value = "Sat, 12 Dec 2026 05:00:00 -0000";
                dropped.Remove();
                rss.Element("channel").Element("item").AddBeforeSelf(added);
                rss.Save(feed);
                string phdFeed = Path.Combine(Sites, "www.phdcomics.com", "gradfeed.php");
                XElement phd = XElement.Load(phdFeed);
                // One item is also dropped from the other feed, so its strip folder should be
                // removed by the next sync.
                phd.Descendants("item").Single(item => ((string)item.Element("title")).Contains("Data Backup")).Remove();
                phd.Save(phdFeed);

                // Opening a comic and going back is expected to start another sync, which the wait
                // below depends on.
                phone.Command("tap btnComicXkcd");
                phone.Command("back");
                string xkcd = Path.Combine(Environment.GetEnvironmentVariable("PHONE_STORE"), "xkcd");
                WaitFor(() => Stored("xkcd").Select(Path.GetFileName).Contains("Sat_ 12 Dec 2026 05_00_00 _0000")
                    && Stored("phdcomics").Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal).SequenceEqual(new[] { "12_04_2026", "12_09_2026" }));
                phone.Show();

                // GetDirectories is used rather than Stored so that a leftover folder of the
                // removed item fails the check whether or not it still holds content.html; four
                // folders remain, the moved item's new folder replacing its old one.
                Assert.Equal(new[] { "Fri_ 04 Dec 2026 05_00_00 _0000", "Fri_ 11 Dec 2026 05_00_00 _0000", "Mon_ 07 Dec 2026 05_00_00 _0000", "Sat_ 12 Dec 2026 05_00_00 _0000" },
                    Directory.GetDirectories(xkcd).Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal));
            }
        }
    }
}
