/*
 * Carries everything one image download needs from its start to its callback, and is passed as the
 * async state of BeginGetResponse.
 */
using System.IO;
using System.Text;
using System.Net;

namespace ComicsReader.Types
{
    internal class RequestState
    {
        // This class stores the State of the request.
        const int BUFFER_SIZE = 1024; 
        public StringBuilder requestData;
        public byte[] _readbuf;
        public HttpWebRequest request;
        public HttpWebResponse response;
        public Stream streamResponse;
        public string fileName;
        public string publishDate;
        public string htmlContent;
        public string url;
        public string title;
        public RequestState()
        {
            // The constructor sizes the read buffer to BUFFER_SIZE bytes and leaves request and
            // streamResponse null until a caller sets them.
            _readbuf = new byte[BUFFER_SIZE];
            requestData = new StringBuilder("");
            request = null;
            streamResponse = null;
        }       
    }
}
