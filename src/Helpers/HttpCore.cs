/*
 * Builds one synchronous HttpWebRequest from the URL and Method properties, so set both, and Raw
 * for POST, before calling Get. Only POST writes Raw as the request body; other verbs send headers
 * only.
 */
using System.IO;
using System.Net;
using Valmedex.Corelib.Enums;

namespace Valmedex.Corelib.Helpers
{
    /// <summary>
    /// Sends one JSON request to URL with a bearer token from ValmedexLegacyConfig and returns the
    /// response body as text.
    /// </summary>
    internal class HttpCore
    {
        public string URL { get; set;}
        public HttpMethodType Method { get; set;}        
        public string Raw{ get; set;}

        public HttpCore(string URL)
        {
            this.URL = URL;
        }
        public HttpCore()
        {            
        }
        public string Get()
        {            
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(URL);
            httpWebRequest.ContentType = "application/json";
            // The enum member's name becomes the HTTP verb, so HttpMethodType.POST sends "POST".
            httpWebRequest.Method = this.Method.ToString(); 
            httpWebRequest.Headers.Add("Authorization", "Bearer " + ValmedexLegacyConfig.Require(ValmedexLegacyConfig.Current.PayPingToken, nameof(ValmedexLegacyConfig.Current.PayPingToken)));
            if (this.Method == HttpMethodType.POST)
            {
                using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    streamWriter.Write(Raw);
                    streamWriter.Flush();
                    streamWriter.Close();
                }
            } 

            // GetResponse blocks the caller. The body is returned as text without checking the
            // status code.
            var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
            using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
            {
                return streamReader.ReadToEnd();
            }
        }
    }
}
