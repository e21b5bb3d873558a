// Stand-in for the phone's isolated storage: the app's store is a folder on this machine
// ($PHONE_STORE, else PhoneStore in the user's local application data), kept between starts.
// Both '\' and '/' separate, as on the phone; names are listed in ordinal order.
using System;
using System.IO;
using System.Linq;

namespace System.IO.IsolatedStorage
{
    public class IsolatedStorageFile : IDisposable
    {
        private readonly string root;

        private IsolatedStorageFile(string root)
        {
            this.root = root;
            Directory.CreateDirectory(root);
        }

        public static IsolatedStorageFile GetUserStoreForApplication()
        {
            return new IsolatedStorageFile(Environment.GetEnvironmentVariable("PHONE_STORE")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PhoneStore"));
        }

        private string FullPath(string path)
        {
            return Path.Combine(root, path.Replace('\\', '/').TrimStart('/'));
        }

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(FullPath(path));
        }

        public void CreateDirectory(string dir)
        {
            Directory.CreateDirectory(FullPath(dir));
        }

        // Refuses a folder that isn't empty, as on the phone.
        public void DeleteDirectory(string dir)
        {
            Directory.Delete(FullPath(dir));
        }

        public string[] GetDirectoryNames(string searchPattern)
        {
            return Names(searchPattern, Directory.GetDirectories);
        }

        public string[] GetFileNames(string searchPattern)
        {
            return Names(searchPattern, Directory.GetFiles);
        }

        // The names in the pattern's folder that fit it, in ordinal order.
        private string[] Names(string searchPattern, Func<string, string, string[]> list)
        {
            string pattern = FullPath(searchPattern);
            string dir = Path.GetDirectoryName(pattern);
            if (!Directory.Exists(dir))
            {
                return new string[0];
            }
            return list(dir, Path.GetFileName(pattern))
                .Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal).ToArray();
        }

        public void DeleteFile(string file)
        {
            File.Delete(FullPath(file));
        }

        public IsolatedStorageFileStream OpenFile(string path, FileMode mode)
        {
            return new IsolatedStorageFileStream(FullPath(path), mode);
        }

        public void Dispose()
        {
        }
    }

    public class IsolatedStorageFileStream : FileStream
    {
        internal IsolatedStorageFileStream(string path, FileMode mode)
            : base(path, mode, FileAccess.ReadWrite)
        {
        }
    }
}

namespace System.Net
{
    // Stand-in for Silverlight's System.Net.HttpUtility: hands on to WebUtility.
    public static class HttpUtility
    {
        public static string HtmlDecode(string html)
        {
            return WebUtility.HtmlDecode(html);
        }

        public static string HtmlEncode(string html)
        {
            return WebUtility.HtmlEncode(html);
        }
    }
}
