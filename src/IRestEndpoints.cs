using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;

namespace NextHostSrv
{
    [ServiceContract]
    public interface IRestEndpoints
    {
        #region --- API Endpoints ---
        [OperationContract]
        [WebInvoke]
        string GetElencoCodeDiStampaBreve();

        [OperationContract]
        [WebInvoke]
        string GetElencoCodeDiStampaEsteso();

        [OperationContract]
        [WebInvoke]
        string GetElencoStampantiBreve();

        [OperationContract]
        [WebInvoke]
        string GetElencoStampantiEsteso();

        [OperationContract]
        [WebInvoke]
        string GetStampante(string nomeStampante);

        [OperationContract]
        [WebInvoke]
        string GetStampanteDefault();

        [OperationContract]
        [WebInvoke]
        string GetPaperSources(string nomeStampante);

        [OperationContract]
        [WebInvoke]
        string GetPaperSizes(string nomeStampante);

        [OperationContract]
        [WebInvoke]
        string DoStampa(string header, string testo);

        /// <summary>
        /// A Stream parameter makes WCF pass the raw request body, so this must stay the only
        /// parameter.
        /// </summary>
        [OperationContract]
        [WebInvoke]
        string DoStampaPdf(System.IO.Stream input);

        [OperationContract]
        [WebInvoke]
        string DoStampaDpcm(string header, string testo);

        [OperationContract]
        [WebInvoke]
        string GetSysFonts();

        /// <summary>
        /// Returning Stream lets WCF send raw bytes without serialization.
        /// </summary>
        [OperationContract]
        [WebInvoke]
        System.IO.Stream ScaricaFile();

        /// <summary>
        /// The attachment arrives as the raw request body, so no other parameters can be bound from
        /// the body.
        /// </summary>
        [OperationContract]
        [WebInvoke]
        string SalvaAllegato(Stream input);

        /// <summary>
        /// Without WebGet or WebInvoke this operation is not exposed by the web HTTP behavior.
        /// </summary>
        [OperationContract]
        Stream AllegaDaFileZip();

        [OperationContract]
        Stream AllegaDaFile();

        /// <summary>
        /// WebGet makes this reachable by a plain GET, unlike the others, which use WebInvoke and
        /// default to POST.
        /// </summary>
        [OperationContract]
        [WebGet]
        Stream AllegaDaScanner();

        /// <summary>
        /// Two string parameters on a WebInvoke need a wrapped body style or query string binding
        /// to be accepted.
        /// </summary>
        [OperationContract]
        [WebInvoke]
        string SalvaConfigurazione(string fileName, string config);

        [OperationContract]
        [WebInvoke]
        string CaricaConfigurazione(string fileName);
        #endregion
    }
}
