// Stand-in for UnityEngine.WWW and WWWForm: real HTTP with HttpClient. Hosts named in Engine.HostMap go to the mapped
// loopback address; any other host that is not loopback is not reached (the request fails as on a machine without network).
// A file:// address reads the local file, as Unity does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : YieldInstruction, IDisposable
    {
        static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseProxy = false }) { Timeout = TimeSpan.FromSeconds(30) };
        readonly Task task;
        readonly int startFrame;
        byte[] body = new byte[0];
        string failure;

        public string url { get; private set; }

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
        WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            startFrame = Time.frameCount;
            string target = Target(url);
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) task = Task.Run(() => Read(url.Substring(7)));
            else if (target == null) { failure = "Cannot resolve destination host"; task = Task.CompletedTask; }
            else task = Task.Run(() => Send(target, postData, headers));
        }

        /// <summary>The address to send to: a mapped host becomes "http://" + its mapping (path and query kept); loopback stays;
        /// null for any other host.</summary>
        static string Target(string url)
        {
            int scheme = url.IndexOf("://", StringComparison.Ordinal);
            if (scheme < 0) return url;
            int end = url.IndexOfAny(new[] { '/', '?', '#' }, scheme + 3);
            if (end < 0) end = url.Length;
            string host = url.Substring(scheme + 3, end - scheme - 3);
            host = host.Substring(host.LastIndexOf('@') + 1);
            if (host.LastIndexOf(':') > host.LastIndexOf(']')) host = host.Substring(0, host.LastIndexOf(':'));
            if (Engine.HostMap.TryGetValue(host, out string mapped)) return "http://" + mapped + url.Substring(end);
            return host == "127.0.0.1" || host == "[::1]" || host.Equals("localhost", StringComparison.OrdinalIgnoreCase) ? url : null;
        }

        void Read(string path)
        {
            try { body = File.ReadAllBytes(path); }
            catch (Exception) { failure = "Couldn't open file " + path; }
        }

        async Task Send(string target, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, target);
                if (postData != null)
                {
                    request.Content = new ByteArrayContent(postData);
                    foreach (var h in headers ?? new Dictionary<string, string>())
                        if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value)) request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
                using (HttpResponseMessage response = await client.SendAsync(request))
                {
                    body = await response.Content.ReadAsByteArrayAsync();
                    if (!response.IsSuccessStatusCode) failure = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (TaskCanceledException) { failure = "Request timeout"; }
            catch (HttpRequestException) { failure = "Cannot connect to destination host"; }
            catch (Exception e) { failure = e.Message; }
        }

        /// <summary>A request is done from the frame after the one it was made in (the answer is waited for then), so a game
        /// run takes the same frames whatever the server's speed.</summary>
        public bool isDone
        {
            get
            {
                if (Time.frameCount == startFrame) return false;
                task.Wait();
                return true;
            }
        }
        internal override bool KeepWaiting { get { return !isDone; } }
        public float progress { get { return isDone ? 1f : 0f; } }
        /// <summary>Null on success; "404 Not Found" and the like on an HTTP error status; a message when the host can't be reached.</summary>
        public string error { get { return isDone ? failure : null; } }
        byte[] bytes { get { return isDone ? body : new byte[0]; } }
        public string text
        {
            get
            {
                byte[] b = bytes;
                int bom = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(b, bom, b.Length - bom);
            }
        }
        /// <summary>A new texture read from the bytes by Texture2D.LoadImage (a blank 8x8 one when they are not an image).</summary>
        public Texture2D texture { get { var t = new Texture2D(2, 2); t.LoadImage(bytes); return t; } }
        public Texture2D textureNonReadable { get { return texture; } }
        AssetBundle bundle;
        /// <summary>An empty placeholder bundle (the art is missing) when the download succeeded, else null; the same one each time.</summary>
        public AssetBundle assetBundle { get { return isDone && failure == null ? bundle ?? (bundle = AssetBundle.Placeholder(url, body)) : null; } }
        public void Dispose() { }

        public static string EscapeURL(string s) { return Uri.EscapeDataString(s).Replace("%20", "+"); }
        /// <summary>Nothing is cached here: a normal download.</summary>
        public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }
    }

    public class WWWForm
    {
        class Field { public string name, fileName, mimeType; public byte[] value; }
        readonly List<Field> fields = new List<Field>();
        readonly string boundary = Guid.NewGuid().ToString("N");

        public void AddField(string fieldName, string value) { fields.Add(new Field { name = fieldName, value = Encoding.UTF8.GetBytes(value ?? "") }); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            fields.Add(new Field { name = fieldName, value = contents, fileName = fileName ?? fieldName + ".dat", mimeType = mimeType ?? "application/octet-stream" });
        }

        bool Binary { get { return fields.Any(f => f.fileName != null); } }
        /// <summary>multipart/form-data when binary data was added, else application/x-www-form-urlencoded (as Unity).</summary>
        public Dictionary<string, string> headers
        {
            get { return new Dictionary<string, string> { ["Content-Type"] = Binary ? "multipart/form-data; boundary=\"" + boundary + "\"" : "application/x-www-form-urlencoded" }; }
        }
        public byte[] data
        {
            get
            {
                if (!Binary) return Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => WWW.EscapeURL(f.name) + "=" + WWW.EscapeURL(Encoding.UTF8.GetString(f.value)))));
                var stream = new MemoryStream();
                Action<string> write = s => { byte[] b = Encoding.UTF8.GetBytes(s); stream.Write(b, 0, b.Length); };
                foreach (Field f in fields)
                {
                    write("--" + boundary + "\r\n");
                    write(f.fileName == null ? "Content-Type: text/plain; charset=\"utf-8\"\r\nContent-Disposition: form-data; name=\"" + f.name + "\"\r\n\r\n"
                        : "Content-Type: " + f.mimeType + "\r\nContent-Disposition: form-data; name=\"" + f.name + "\"; filename=\"" + f.fileName + "\"\r\n\r\n");
                    stream.Write(f.value, 0, f.value.Length);
                    write("\r\n");
                }
                write("--" + boundary + "--\r\n");
                return stream.ToArray();
            }
        }
    }
}
