using System;
using System.IO;
using PhoneHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ComicsReader.Tests
{
    public class PhoneTests
    {
        // Starts the app as PhoneHost does, on an empty store.
        internal static Phone Start()
        {
            string store = Path.Combine(Path.GetTempPath(), "ComicsReaderTests", Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("PHONE_STORE", store);
            return new Phone(typeof(App).Assembly.Location);
        }

        [Fact]
        public void StartShowsATileForEachComic()
        {
            using (Phone phone = Start())
            {
                string screen = phone.Show();

                Assert.StartsWith("== MainPage", screen);
                Assert.Contains("[btnComicDilbert]\n  image Resources/one.jpg\n  DILBERT\n  0\n", screen);
                Assert.Contains("[btnComicXkcd]\n  image Resources/two.jpg\n  xkcd\n  0\n", screen);
                Assert.Contains("[btnComicPhdComics]\n  image Resources/three.jpg\n  PhD Comics\n  0", screen);
                Assert.DoesNotContain("(missing)", screen);
            }
        }
    }
}
