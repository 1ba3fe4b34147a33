using System.Windows.Forms;

namespace NextHostSrv
{
    static class Program
    {
        /// <summary>
        /// Avvia il servizio; Application.Run fornisce il ciclo dei messaggi alle finestre di dialogo.
        /// </summary>
        static void Main()
        {
            HostServer.CreateHost();
            HostServer.Start();
            Application.Run();
            HostServer.Stop();
        }
    }
}
