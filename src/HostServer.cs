/*
 * Builds and controls one WCF REST host for RestEndpoints at a fixed localhost address, kept in
 * static state. CreateHost must run before Start or Stop, since both use the host it stores. It
 * sets up an unsecured web binding with streamed transfer, JSON request and response defaults, the
 * CORS inspector, metadata over GET, and exception details in faults. Start opens the host, and
 * Stop closes it only while it is open.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Web;

namespace NextHostSrv
{
    public static class HostServer
    {
        #region private data

        private static string url = "http://localhost:8410/hw";
        private static Uri printBaseUri = new Uri(url);
        private static WebServiceHost _host;
        #endregion

        public static WebServiceHost Host
        {
            get { return _host; }
        }

        public static WebServiceHost CreateHost()
        {
            _host = new WebServiceHost(typeof(RestEndpoints), printBaseUri);
            //Creazione dell'EndPoint e settaggio delle property
            System.ServiceModel.WebHttpBinding binding = new System.ServiceModel.WebHttpBinding(System.ServiceModel.WebHttpSecurityMode.None);
            // One message may be up to about 2 GB; with streamed transfer the body is not
            // buffered whole.
            binding.MaxBufferPoolSize = int.MaxValue;
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.MaxBufferSize = int.MaxValue;
            binding.TransferMode = TransferMode.Streamed;
            // The endpoint address equals the base address, so the operations are served under /hw
            // on port 8410.
            ServiceEndpoint endPoint = _host.AddServiceEndpoint(typeof(IRestEndpoints), binding, printBaseUri);

            WebHttpBehavior webbehavior = new WrappedJsonBehavior();
            webbehavior.DefaultOutgoingResponseFormat = WebMessageFormat.Json;
            webbehavior.DefaultOutgoingRequestFormat = WebMessageFormat.Json; //aggiunta per json
            webbehavior.DefaultBodyStyle = WebMessageBodyStyle.WrappedRequest; // json
            webbehavior.FaultExceptionEnabled = true; // visualizza gli errori
            endPoint.Behaviors.Add(webbehavior);
            // CorsBehavior's inspector adds headers to replies from this endpoint, including the
            // answer to an OPTIONS preflight.
            endPoint.Behaviors.Add(new CorsBehavior());

            //visualizza la pagina con le info del webservice
            ServiceMetadataBehavior serviceMetadataBehavior = new ServiceMetadataBehavior();
            serviceMetadataBehavior.HttpGetEnabled = true;
            serviceMetadataBehavior.HttpsGetEnabled = true;
            _host.Description.Behaviors.Add(serviceMetadataBehavior);

            ServiceDebugBehavior debug = _host.Description.Behaviors.Find<ServiceDebugBehavior>();
            debug.IncludeExceptionDetailInFaults = true; // visualizza gli errori
            debug.HttpHelpPageEnabled = false;

            return _host;
        }

        public static void Start()
        {
            _host.Open();
        }

        public static void Stop()
        {
            // Checking for Opened makes Stop skip a host that was created but never started, or
            // that is already closed or faulted.
            if (_host.State == CommunicationState.Opened)
            {
                _host.Close();
            }
        }
    }
}
