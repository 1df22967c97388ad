using System;
using System.IO;
using System.Net;

namespace VeltaLin.Utils
{
    /// <summary>
    /// A plain HTTP GET: doRequest fetches a URL and keeps the response text for
    /// getResponseString.
    /// </summary>
    public class HttpClient
    {
        private string m_responseString;

        /// <summary>
        /// Returns the HTTP status code, or -1 when the request fails.
        /// </summary>
        public int doRequest(string url)
        {
            m_responseString = null;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    m_responseString = reader.ReadToEnd();
                    return (int)response.StatusCode;
                }
            }
            catch (Exception e)
            {
                common.Logger.Instance.write("request to " + url + " failed: " + e.Message);
                return -1;
            }
        }

        /// <summary>
        /// The text of the last response; null after a failed request.
        /// </summary>
        public string getResponseString()
        {
            return m_responseString;
        }
    }
}
