/*
 * Declares the WCF web contract whose URI templates cover print queues, printers, text and PDF
 * printing, fonts, attachments, a scanner and configuration files. Each operation is bound to one
 * URI template, most as POST through WebInvoke and three as GET through WebGet. A path segment in
 * braces, such as {nomeStampante} or {fileName}, fills the parameter of the same name. Operations
 * that take or return a Stream exchange raw bytes instead of serialized values.
 */
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;

namespace NextHostSrv
{
    /// <summary>
    /// Only methods marked OperationContract are exposed by the service; a method left without it
    /// stays on the interface but cannot be reached.
    /// </summary>
    [ServiceContract]
    public interface IRestEndpoints
    {
        #region --- API Endpoints ---
        /// <summary>
        /// Takes no arguments, so a POST here needs no body; the address comes only from
        /// UriTemplate, never from the method name.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "print/code/elenco")]
        string GetElencoCodeDiStampaBreve();

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "print/code/elencocompleto")]
        string GetElencoCodeDiStampaEsteso();

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "printers/elenco")]
        string GetElencoStampantiBreve();

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "printers/elencocompleto")]
        string GetElencoStampantiEsteso();

        /// <summary>
        /// The printer name is read from the last path segment and URL-decoded, so a name
        /// containing spaces must be percent-encoded by the caller.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "printers/nome/{nomeStampante}")]
        string GetStampante(string nomeStampante);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "printers/default")]
        string GetStampanteDefault();

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "printers/cassetti/{nomeStampante}")]
        string GetPaperSources(string nomeStampante);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "printers/formati/{nomeStampante}")]
        string GetPaperSizes(string nomeStampante);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "print/testo")]
        string DoStampa(string header, string testo);

        [OperationContract]
        [WebInvoke(Method = "POST", 
            BodyStyle = WebMessageBodyStyle.WrappedRequest , 
            UriTemplate = "print/pdf")]
        string DoStampaPdf(System.IO.Stream input);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "print/dpcm")]
        string DoStampaDpcm(string header, string testo);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "fonts/sistema")]
        string GetSysFonts();

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "allegati/scarica")]
        System.IO.Stream ScaricaFile();

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "allegati/salva", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        string SalvaAllegato(Stream input);

        /// <summary>
        /// WebGet makes this and the next two reachable by a plain GET, unlike the others, which
        /// use WebInvoke with POST.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "allega/zip")]
        Stream AllegaDaFileZip();

        [OperationContract]
        [WebGet(UriTemplate = "allega/file")]
        Stream AllegaDaFile();

        [OperationContract]
        [WebGet(UriTemplate = "scanner")]
        Stream AllegaDaScanner();

        /// <summary>
        /// With a wrapped JSON request, the body is a single object whose members fileName and
        /// config carry the two arguments, and the string result is sent back as JSON.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
           UriTemplate = "print/config/save",
           BodyStyle = WebMessageBodyStyle.WrappedRequest,
           RequestFormat = WebMessageFormat.Json,
           ResponseFormat = WebMessageFormat.Json
           )]
        string SalvaConfigurazione(string fileName, string config);

        /// <summary>
        /// No request or response format is set here, unlike the save operation, so both use the
        /// endpoint's default format.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "print/config/load/{fileName}")]
        string CaricaConfigurazione(string fileName);
        #endregion
    }
}
