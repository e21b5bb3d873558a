/*
 * Plain holder for one stored strip; every field starts empty rather than null.
 */
namespace ComicsReader.Types
{
    public class ComicArticle
    {
        public string htmlFilePath = string.Empty;
        public string html = string.Empty;
        public string title = string.Empty;
        public string description = string.Empty;
        public string publishDate = string.Empty;
    }
}
