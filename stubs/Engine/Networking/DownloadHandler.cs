// Stand-in for UnityEngine.Networking's download handlers (the engine is not available here):
// DownloadHandler with text/data, DownloadHandlerBuffer, DownloadHandlerTexture (decoded through the
// engine stand-in's ImageConversion) and DownloadHandlerAudioClip (decoded through AudioClip.Decode),
// with UnityWebRequestTexture and UnityWebRequestMultimedia that make such requests. Decoding runs in
// the frame loop when the body is in (a streamed audio clip's also while it comes). Only the members
// that the app calls.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        private byte[] bytes;

        public byte[] data => bytes;

        public string text => bytes == null || bytes.Length == 0 ? "" : Encoding.UTF8.GetString(bytes);

        public string error { get; internal set; }

        internal void Receive(byte[] body) => bytes = body;

        /// <summary>Turns the received bytes into the handler's content; an error text when that fails.</summary>
        internal virtual string Process(string url) => null;

        internal static T GetCheckedDownloader<T>(UnityWebRequest www) where T : DownloadHandler
        {
            if (www == null)
            {
                throw new NullReferenceException("Cannot get content from a null UnityWebRequest object");
            }
            if (!www.isDone)
            {
                throw new InvalidOperationException("Cannot get content from an unfinished UnityWebRequest object");
            }
            if (www.result == UnityWebRequest.Result.ProtocolError)
            {
                throw new InvalidOperationException(www.error);
            }
            return (T)www.downloadHandler;
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        public Texture2D texture { get; private set; }

        public static Texture2D GetContent(UnityWebRequest www) => GetCheckedDownloader<DownloadHandlerTexture>(www).texture;

        internal override string Process(string url)
        {
            var decoded = new Texture2D(2, 2);
            bool ok;
            try
            {
                ok = ImageConversion.LoadImage(decoded, data);
            }
            catch (Exception)
            {
                ok = false;
            }
            if (!ok)
            {
                return "Failed to decode texture";
            }
            texture = decoded;
            return null;
        }
    }

    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        private AudioClip clip;

        internal UnityWebRequest request;

        public bool streamAudio { get; set; }

        /// <summary>The clip; with streamAudio also while the download runs, made from what has come so far
        /// (null until that can be decoded) and filled with the whole body when the download ends.</summary>
        public AudioClip audioClip
        {
            get
            {
                if (clip == null && streamAudio && !request.isDone)
                {
                    clip = AudioClip.Decode(request.ReceivedSoFar(), FileName(request.url));
                }
                return clip;
            }
        }

        public static AudioClip GetContent(UnityWebRequest www) => GetCheckedDownloader<DownloadHandlerAudioClip>(www).audioClip;

        internal override string Process(string url)
        {
            AudioClip decoded;
            try
            {
                decoded = AudioClip.Decode(data, FileName(url));
            }
            catch (Exception)
            {
                decoded = null;
            }
            if (decoded == null)
            {
                return "Failed to decode audio clip";
            }
            if (clip != null)
            {
                clip.data = decoded.data;
            }
            clip ??= decoded;
            return null;
        }

        /// <summary>The file name of the URL with its extension, which names the clip and hints its format.</summary>
        private static string FileName(string url)
        {
            string path = Uri.TryCreate(url, UriKind.Absolute, out Uri uri) ? uri.AbsolutePath : url.Split('?')[0];
            return Path.GetFileName(Uri.UnescapeDataString(path));
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => UnityWebRequest.Create(uri, new DownloadHandlerTexture());
    }

    public static class UnityWebRequestMultimedia
    {
        /// <summary>The clip's format is found from its bytes; the type is not needed for that.</summary>
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType)
        {
            var handler = new DownloadHandlerAudioClip();
            return handler.request = UnityWebRequest.Create(uri, handler);
        }
    }
}
