/*
 * Downloads the body of a URL with an HTTP GET into a byte array, in a blocking form and an
 * awaitable form that differ only in how they wait for the response.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace NextHostSrv
{
    class Http
    {
        /// <summary>
        /// Blocks the calling thread until the whole body is read; an error status reaches the
        /// caller as a WebException thrown by GetResponse.
        /// </summary>
        public byte[] getBlobSync(string url, AsyncCallback callback)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            MemoryStream content = new MemoryStream();
            req.Method = "GET";
            using (WebResponse res = req.GetResponse())
            using (Stream resStream = res.GetResponseStream())
                resStream.CopyTo(content);
            return content.ToArray();
        }

        public async Task<byte[]> getBlobAsync(string url, AsyncCallback callback)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            MemoryStream content = new MemoryStream();
            req.Method = "GET";
            // The response and its stream are both disposed before the buffered bytes are copied
            // out of the MemoryStream.
            using (WebResponse res = await req.GetResponseAsync())
            using (Stream resStream = res.GetResponseStream())
                await resStream.CopyToAsync(content);
            return content.ToArray();
        }
    }
}
