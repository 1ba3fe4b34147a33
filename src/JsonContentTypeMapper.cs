/*
 * A WebContentTypeMapper that answers WebContentFormat.Default for any content type, so WCF's own
 * mapping decides the format of incoming bodies.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Web;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Runtime.Remoting.Messaging;
using System.Net.Mime;

namespace NextHostSrv
{
    public class JsonContentTypeMapper : WebContentTypeMapper
    {
        public override WebContentFormat GetMessageFormatForContentType(string contentType)
        {
            return WebContentFormat.Default;
        }
    }
}
