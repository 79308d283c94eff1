// Stands in for JimBobBennett.JimLib.Xamarin's RestConnection: the HTTP client the Plex library
// (stubs/JimBobBennett.RestAndRelaxForPlex) sends its requests through.
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace JimBobBennett.JimLib.Xamarin.Network
{
    public class RestConnection
    {
        /// <summary>
        /// GETs the url with the given headers and returns the body. Failures throw WebException.
        /// </summary>
        public async Task<string> GetAsync(string url, IDictionary<string, string> headers)
        {
            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                if (headers != null)
                {
                    foreach (KeyValuePair<string, string> header in headers)
                        client.Headers[header.Key] = header.Value;
                }
                return await client.DownloadStringTaskAsync(url).ConfigureAwait(false);
            }
        }
    }
}
