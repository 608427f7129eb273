// Stand-in for UnityEngine (Unity 4.6 API): WWW and WWWForm, real HTTP (HttpClient, on a background task) and file:// reads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        static readonly HttpClient client = new HttpClient();

        // Written by the background task; done is set last, so the rest is complete once isDone reads true.
        volatile bool done;
        volatile string failure;
        volatile float uploaded;
        byte[] data;
        Dictionary<string, string> headers = new Dictionary<string, string>();

        public WWW(string url)
            : this(url, null, null)
        {
        }

        public WWW(string url, WWWForm form)
            : this(url, form.data, form.headers)
        {
        }

        /// <summary>GET when postData is null, otherwise POST.</summary>
        public WWW(string url, byte[] postData, Hashtable headers)
        {
            Task.Run(() => Fetch(url, postData, headers));
        }

        public bool isDone
        {
            get { return done; }
        }

        /// <summary>Null on success; the status ("404 Not Found") or the failure's message otherwise.</summary>
        public string error
        {
            get { return failure; }
        }

        public float uploadProgress
        {
            get { return uploaded; }
        }

        public byte[] bytes
        {
            get { return done && data != null ? data : new byte[0]; }
        }

        public string text
        {
            get { return new StreamReader(new MemoryStream(bytes), Encoding.UTF8, true).ReadToEnd(); }
        }

        /// <summary>Header names in upper case, with the status line as "STATUS", as Unity gives them.</summary>
        public Dictionary<string, string> responseHeaders
        {
            get { return done ? headers : new Dictionary<string, string>(); }
        }

        /// <summary>There are no asset bundles on the host.</summary>
        public AssetBundle assetBundle
        {
            get { return null; }
        }

        /// <summary>Downloads as a plain WWW; nothing is cached and no bundle comes of it.</summary>
        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            return new WWW(url);
        }

        /// <summary>
        /// Empty body: the texture is left as it was, whereas Unity decodes the downloaded PNG or
        /// JPG into it and resizes it to the image.
        /// </summary>
        public void LoadImageIntoTexture(Texture2D tex)
        {
        }

        /// <summary>
        /// Does nothing, so the background request keeps running and its fields keep filling in;
        /// Unity's Dispose aborts a download still in progress and frees it.
        /// </summary>
        public void Dispose()
        {
        }

        async Task Fetch(string url, byte[] postData, Hashtable requestHeaders)
        {
            try
            {
                Uri uri = new Uri(url);
                if (uri.IsFile)
                {
                    uploaded = 1f;
                    if (File.Exists(uri.LocalPath))
                        data = File.ReadAllBytes(uri.LocalPath);
                    else
                        failure = "Couldn't open file " + uri.LocalPath;
                    return;
                }
                using (HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, uri))
                {
                    if (postData != null)
                        request.Content = new ByteArrayContent(postData);
                    if (requestHeaders != null)
                    {
                        foreach (DictionaryEntry header in requestHeaders)
                        {
                            string name = header.Key.ToString();
                            string value = header.Value == null ? "" : header.Value.ToString();
                            if (!request.Headers.TryAddWithoutValidation(name, value) && request.Content != null)
                                request.Content.Headers.TryAddWithoutValidation(name, value);
                        }
                    }
                    using (HttpResponseMessage response = await client.SendAsync(request))
                    {
                        uploaded = 1f;
                        string status = (int) response.StatusCode + " " + response.ReasonPhrase;
                        headers["STATUS"] = "HTTP/" + response.Version + " " + status;
                        foreach (KeyValuePair<string, IEnumerable<string>> header in response.Headers)
                            headers[header.Key.ToUpperInvariant()] = string.Join(", ", header.Value);
                        foreach (KeyValuePair<string, IEnumerable<string>> header in response.Content.Headers)
                            headers[header.Key.ToUpperInvariant()] = string.Join(", ", header.Value);
                        data = await response.Content.ReadAsByteArrayAsync();
                        if (!response.IsSuccessStatusCode)
                            failure = status;
                    }
                }
            }
            catch (Exception e)
            {
                while (e.InnerException != null)
                    e = e.InnerException;
                failure = string.IsNullOrEmpty(e.Message) ? e.GetType().Name : e.Message;
            }
            finally
            {
                done = true;
            }
        }

        /// <summary>Unity's URL escaping: a space becomes "+", reserved and non-ASCII bytes become %xx (UTF-8).</summary>
        public static string EscapeURL(string s)
        {
            if (s == null)
                return null;
            const string forbidden = "@&;:<>=?\"'/\\!#%+$,{}|^[]`";
            StringBuilder result = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(s))
            {
                if (b == ' ')
                    result.Append('+');
                else if (b < 32 || b > 126 || forbidden.IndexOf((char) b) >= 0)
                    result.Append('%').Append(b.ToString("x2"));
                else
                    result.Append((char) b);
            }
            return result.ToString();
        }

        public static string UnEscapeURL(string s)
        {
            return WebUtility.UrlDecode(s);
        }
    }

    public sealed class WWWForm
    {
        readonly StringBuilder fields = new StringBuilder();

        public void AddField(string fieldName, string value)
        {
            if (fields.Length > 0)
                fields.Append('&');
            fields.Append(WWW.EscapeURL(fieldName)).Append('=').Append(WWW.EscapeURL(value));
        }

        internal byte[] data
        {
            get { return Encoding.UTF8.GetBytes(fields.ToString()); }
        }

        internal Hashtable headers
        {
            get
            {
                Hashtable result = new Hashtable();
                result["Content-Type"] = "application/x-www-form-urlencoded";
                return result;
            }
        }
    }
}
