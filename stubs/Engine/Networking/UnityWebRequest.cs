// Stand-in for UnityEngine.Networking.UnityWebRequest and UnityWebRequestAsyncOperation (the engine is
// not available here): real HTTP through one shared HttpClient, and file:// URLs read from disk. A sent
// request runs on a background task that reads the body in chunks, so downloadedBytes and
// downloadProgress advance while it streams; the status, the response headers and the body reach the
// scripts only through the frame loop, where isDone turns true and `completed` is raised. Only the
// members that the app calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError
        }

        private sealed class Outcome
        {
            public Result Result = Result.Success;
            public string Error;
            public byte[] Body = Array.Empty<byte>();
        }

        private static readonly HttpClient Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        private readonly List<KeyValuePair<string, string>> requestHeaders = new List<KeyValuePair<string, string>>();
        private WWWForm form;
        private Dictionary<string, string> responseHeaders;
        private CancellationTokenSource cancel;
        private UnityWebRequestAsyncOperation operation;
        private long received;
        private long total = -1;
        private readonly MemoryStream body = new MemoryStream();
        private volatile bool aborted;
        private bool sent;

        private UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public string url { get; set; }

        public string method { get; set; }

        /// <summary>Seconds the whole request may take; 0 means no limit.</summary>
        public int timeout { get; set; }

        public DownloadHandler downloadHandler { get; private set; }

        public Result result { get; private set; } = Result.InProgress;

        public string error { get; private set; }

        public long responseCode { get; private set; }

        public bool isDone { get; private set; }

        public ulong downloadedBytes => (ulong)Interlocked.Read(ref received);

        public float downloadProgress
        {
            get
            {
                if (isDone)
                {
                    return 1f;
                }
                long length = Interlocked.Read(ref total);
                return length > 0 ? Math.Min(1f, (float)Interlocked.Read(ref received) / length) : 0f;
            }
        }

        public static UnityWebRequest Get(string uri)
            => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };

        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, "HEAD");

        public static UnityWebRequest Post(string uri, WWWForm formData)
            => new UnityWebRequest(uri, "POST") { form = formData, downloadHandler = new DownloadHandlerBuffer() };

        internal static UnityWebRequest Create(string uri, DownloadHandler handler)
            => new UnityWebRequest(uri, "GET") { downloadHandler = handler };

        /// <summary>
        /// Unlike Unity, which throws when a header is set on a request that has already been sent
        /// or when the header name is null or empty, this stub has no checks and just adds the
        /// pair; headers added after SendWebRequest are ignored because the list is copied at send
        /// time.
        /// </summary>
        public void SetRequestHeader(string name, string value)
        {
            requestHeaders.Add(new KeyValuePair<string, string>(name, value));
        }

        /// <summary>A header of the response (any case), or null before the headers have come.</summary>
        public string GetResponseHeader(string name)
            => responseHeaders != null && responseHeaders.TryGetValue(name, out string value) ? value : null;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (sent)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent and its original operation cannot be changed.");
            }
            sent = true;
            operation = new UnityWebRequestAsyncOperation(this);
            cancel = new CancellationTokenSource();
            if (timeout > 0)
            {
                cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            }
            SynchronizationContext main = Host.MainContext;
            HttpContent content = form?.ToContent();
            var headers = requestHeaders.ToList();
            string target = url;
            string verb = method;
            bool keepBody = downloadHandler != null;
            CancellationToken token = cancel.Token;
            Host.IoStarted();
            Task.Run(async () =>
            {
                var outcome = new Outcome();
                try
                {
                    outcome.Body = IsFileUrl(target, out string path)
                        ? await ReadFileAsync(path, token)
                        : await FetchAsync(main, target, verb, headers, content, keepBody, outcome, token);
                }
                catch (Exception e)
                {
                    outcome.Result = Result.ConnectionError;
                    outcome.Error = token.IsCancellationRequested ? (aborted ? "Request aborted" : "Request timeout") : ErrorText(e);
                    outcome.Body = Array.Empty<byte>();
                }
                main.Post(_ => Finish(outcome), null);
                Host.IoEnded();
            });
            return operation;
        }

        public void Abort()
        {
            if (sent && !isDone && !aborted)
            {
                aborted = true;
                cancel.Cancel();
            }
        }

        /// <summary>
        /// This stub's Dispose only aborts a running request. Unity's Dispose also releases the
        /// native request and, by default, disposes its download and upload handlers.
        /// </summary>
        public void Dispose()
        {
            Abort();
        }

        private async Task<byte[]> FetchAsync(SynchronizationContext main, string target, string verb,
            List<KeyValuePair<string, string>> headers, HttpContent content, bool keepBody, Outcome outcome, CancellationToken token)
        {
            if (!Uri.TryCreate(target, UriKind.Absolute, out Uri uri))
            {
                uri = new Uri("http://" + target);
            }
            using var message = new HttpRequestMessage(new HttpMethod(verb), uri) { Content = content };
            foreach (KeyValuePair<string, string> header in headers)
            {
                if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value))
                {
                    message.Content ??= new ByteArrayContent(Array.Empty<byte>());
                    message.Content.Headers.Remove(header.Key);
                    message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            using HttpResponseMessage response = await Client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, token);
            long code = (long)response.StatusCode;
            var headerValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var header in response.Headers.Concat(response.Content.Headers))
            {
                headerValues[header.Key] = string.Join(", ", header.Value);
            }
            main.Post(_ =>
            {
                responseCode = code;
                responseHeaders = headerValues;
            }, null);
            if (code >= 400)
            {
                outcome.Result = Result.ProtocolError;
                outcome.Error = "HTTP/1.1 " + code + " " + response.ReasonPhrase;
            }
            if (verb == "HEAD")
            {
                return Array.Empty<byte>();
            }
            Interlocked.Exchange(ref total, response.Content.Headers.ContentLength ?? -1);
            using Stream stream = await response.Content.ReadAsStreamAsync(token);
            return await ReadBodyAsync(stream, keepBody, token);
        }

        private async Task<byte[]> ReadFileAsync(string path, CancellationToken token)
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException(path);
            }
            using FileStream stream = File.OpenRead(path);
            Interlocked.Exchange(ref total, stream.Length);
            return await ReadBodyAsync(stream, true, token);
        }

        private async Task<byte[]> ReadBodyAsync(Stream stream, bool keep, CancellationToken token)
        {
            var buffer = new byte[16 * 1024];
            int n;
            while ((n = await stream.ReadAsync(buffer, token)) > 0)
            {
                if (keep)
                {
                    lock (body)
                    {
                        body.Write(buffer, 0, n);
                    }
                }
                Interlocked.Add(ref received, n);
            }
            return ReceivedSoFar();
        }

        /// <summary>The body received so far, while the request runs (a streamed audio clip is made from it).</summary>
        internal byte[] ReceivedSoFar()
        {
            lock (body)
            {
                return body.ToArray();
            }
        }

        /// <summary>Runs in the frame loop: makes the outcome visible and raises completed.</summary>
        private void Finish(Outcome outcome)
        {
            if (outcome.Result != Result.ConnectionError && responseCode == 0)
            {
                responseCode = 200;
            }
            result = outcome.Result;
            error = outcome.Error;
            if (downloadHandler != null)
            {
                downloadHandler.Receive(outcome.Body);
                if (result == Result.Success)
                {
                    string failure = downloadHandler.Process(url);
                    if (failure != null)
                    {
                        result = Result.DataProcessingError;
                        error = "Data Processing Error, see Download Handler error";
                        downloadHandler.error = failure;
                    }
                }
            }
            isDone = true;
            operation.Complete();
        }

        private static bool IsFileUrl(string target, out string path)
        {
            path = null;
            if (target.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                path = Uri.UnescapeDataString(target.Substring("file://".Length));
                if (path.StartsWith("localhost/", StringComparison.OrdinalIgnoreCase))
                {
                    path = path.Substring("localhost".Length);
                }
                path = "/" + path.TrimStart('/');
                if (path.Length > 2 && path[2] == ':')
                {
                    path = path.Substring(1);
                }
                return true;
            }
            if (Uri.TryCreate(target, UriKind.Absolute, out Uri uri) && uri.IsFile)
            {
                path = uri.LocalPath;
                return true;
            }
            return false;
        }

        private static string ErrorText(Exception e)
        {
            switch (e)
            {
                case HttpRequestException h when h.HttpRequestError == HttpRequestError.NameResolutionError:
                    return "Cannot resolve destination host";
                case HttpRequestException h when h.HttpRequestError == HttpRequestError.SecureConnectionError:
                    return "Unable to complete SSL connection";
                case HttpRequestException h when h.HttpRequestError == HttpRequestError.ConnectionError:
                    return "Cannot connect to destination host";
                case FileNotFoundException _:
                    return "Cannot connect to destination host";
                case HttpRequestException _:
                case IOException _:
                    return "Failed to receive data";
                default:
                    return e.Message;
            }
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        private readonly UnityWebRequest request;

        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            this.request = request;
        }

        public override float progress => request.downloadProgress;
    }
}
