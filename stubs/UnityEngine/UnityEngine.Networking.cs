// Stand-in for Unity's UnityEngine.Networking (Unity is the host and is not rebuilt here): a real
// HTTP GET whose body goes to the DownloadHandlerFile's file.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError
        }

        private static readonly HttpClient client = new HttpClient();
        private Task sending;

        public string url;
        public DownloadHandler downloadHandler;
        public float downloadProgress { get; private set; }
        public Result result { get; private set; }
        public bool isDone => sending != null && sending.IsCompleted;

        public UnityWebRequest(string url) => this.url = url;

        /// <summary>
        /// Unity's Get attaches a DownloadHandlerBuffer, but this stub leaves downloadHandler null,
        /// so a caller must set a DownloadHandlerFile.
        /// </summary>
        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri);

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            sending = Task.Run(Send);
            return new UnityWebRequestAsyncOperation(this);
        }

        private async Task Send()
        {
            try
            {
                using var response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
                if (!response.IsSuccessStatusCode)
                {
                    result = Result.ProtocolError;
                    return;
                }

                var length = response.Content.Headers.ContentLength;
                await using var body = await response.Content.ReadAsStreamAsync();
                // Only a DownloadHandlerFile can take the body here. Any other handler, or none,
                // throws, and the catch reports ConnectionError.
                await using var file = File.Create(((DownloadHandlerFile)downloadHandler).path);
                var buffer = new byte[81920];
                long received = 0;
                for (int read; (read = await body.ReadAsync(buffer)) > 0; )
                {
                    await file.WriteAsync(buffer.AsMemory(0, read));
                    received += read;
                    if (length > 0)
                        downloadProgress = (float)received / length.Value;
                }

                downloadProgress = 1f;
                result = Result.Success;
            }
            catch (Exception)
            {
                result = Result.ConnectionError;
            }
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) : base(() => request.isDone)
        {
        }
    }

    public class DownloadHandler
    {
    }

    public class DownloadHandlerFile : DownloadHandler
    {
        internal readonly string path;

        public DownloadHandlerFile(string path) => this.path = path;
    }
}
