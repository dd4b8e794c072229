// Stand-in for UnityEngine.WWWForm (the engine is not available here): fields sent url-encoded, or as
// multipart/form-data once binary data was added. Only the members that the app calls.
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Unity's WWWForm hands the body out as its data bytes and the Content-Type in its headers;
    /// this stub has neither and builds the request content in ToContent instead.
    /// </summary>
    public class WWWForm
    {
        private readonly List<(string name, byte[] value, string fileName, string mimeType)> fields
            = new List<(string, byte[], string, string)>();
        private bool containsFiles;

        public void AddField(string fieldName, string value)
        {
            fields.Add((fieldName, Encoding.UTF8.GetBytes(value), null, null));
        }

        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());

        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            containsFiles = true;
            fields.Add((fieldName, contents, fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
        }

        /// <summary>The request body with its Content-Type.</summary>
        internal HttpContent ToContent()
        {
            if (containsFiles)
            {
                var multipart = new MultipartFormDataContent();
                foreach (var field in fields)
                {
                    var part = new ByteArrayContent(field.value);
                    var disposition = new ContentDispositionHeaderValue("form-data") { Name = Quote(field.name) };
                    if (field.fileName != null)
                    {
                        disposition.FileName = Quote(field.fileName);
                        part.Headers.ContentType = MediaTypeHeaderValue.Parse(field.mimeType);
                    }
                    else
                    {
                        part.Headers.ContentType = MediaTypeHeaderValue.Parse("text/plain; charset=utf-8");
                    }
                    part.Headers.ContentDisposition = disposition;
                    multipart.Add(part);
                }
                return multipart;
            }
            var body = new StringBuilder();
            foreach (var field in fields)
            {
                if (body.Length > 0)
                {
                    body.Append('&');
                }
                Encode(body, Encoding.UTF8.GetBytes(field.name));
                body.Append('=');
                Encode(body, field.value);
            }
            var content = new ByteArrayContent(Encoding.ASCII.GetBytes(body.ToString()));
            content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
            return content;
        }

        private static string Quote(string s) => "\"" + s.Replace("\"", "%22") + "\"";

        private static void Encode(StringBuilder into, byte[] bytes)
        {
            foreach (byte b in bytes)
            {
                char c = (char)b;
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.' || c == '~')
                {
                    into.Append(c);
                }
                else if (c == ' ')
                {
                    into.Append('+');
                }
                else
                {
                    into.Append('%').Append(b.ToString("X2"));
                }
            }
        }
    }
}
