/*
 * Fetches a URL with HttpWebRequest and turns the UTF-8 body into an object with
 * JavaScriptSerializer. Instance reads use the stored service path, optionally followed by "?" and
 * a caller-built query string, while the static overloads take a full URL, optionally with Basic
 * credentials.
 */
using System;
using System.Text;
using System.Web.Script.Serialization;
using System.IO;

namespace common
{
    class JsonService<T>
    {
        private string servicePath;

        public JsonService(string servicePath)
        {
            this.servicePath = servicePath;
        }

        public T Read()
        {
            return Read<T>(servicePath);
        }

        /// <summary>
        /// GET is appended as is, so the caller must encode it.
        /// </summary>
        public T Read(string GET)
        {
            return Read<T>(servicePath + "?" + GET);
        }

        public static E Read<E>(string url, string username, string password)
        {
            System.Net.HttpWebRequest wr = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
            System.Net.CredentialCache cc = new System.Net.CredentialCache();
            // The credential cache only answers a challenge; the explicit header below sends the
            // credentials with the first request too. ASCIIEncoding turns non-ASCII characters
            // into '?', so such user names or passwords are sent altered.
            cc.Add(new Uri(url), "Basic", new System.Net.NetworkCredential(username, password));
            wr.Credentials = cc;
            wr.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(new ASCIIEncoding().GetBytes(username + ":" + password)));
            return Read<E>(wr);
        }

        public static E Read<E>(string url)
        {
            System.Net.HttpWebRequest wr = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
            return Read<E>(wr);
        }

        public static E Read<E>(System.Net.HttpWebRequest wr)
        {
            // Non-success HTTP status codes throw WebException here. The response is disposed
            // even when reading it fails.
            string json;
            using (System.Net.HttpWebResponse resp = (System.Net.HttpWebResponse)wr.GetResponse())
            {
                Stream respStream = resp.GetResponseStream();
                // The body is always decoded as UTF-8, whatever charset the response declares.
                StreamReader streamReader = new StreamReader(respStream, System.Text.Encoding.GetEncoding("utf-8"));
                json = streamReader.ReadToEnd();
                streamReader.Close();
            }

            JavaScriptSerializer js = new JavaScriptSerializer();
            E deserialized = js.Deserialize<E>(json);
            return deserialized;
        }
    }
}
