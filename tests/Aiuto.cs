using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NextHostSrv.Tests
{
    /// <summary>
    /// Il servizio avviato una volta nel processo dei test come fa Program, con il ciclo dei
    /// messaggi di Application.Run su un thread suo.
    /// </summary>
    public class Servizio
    {
        public Servizio()
        {
            HostServer.CreateHost();
            HostServer.Start();
            var pronto = new ManualResetEvent(false);
            new Thread(() => { Application.Idle += (s, e) => pronto.Set(); Application.Run(); }) { IsBackground = true }.Start();
            pronto.WaitOne();
        }
    }

    [CollectionDefinition("servizio")]
    public class CollezioneServizio : ICollectionFixture<Servizio>
    {
    }

    public static class Aiuto
    {
        public const string URL = "http://localhost:8410/hw/";
        public static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(150) };
        public static readonly string CartellaPdf = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");

        public static HttpResponseMessage Post(string uri, object corpo = null)
        {
            var contenuto = new StringContent(JsonConvert.SerializeObject(corpo ?? new { }), Encoding.UTF8, "application/json");
            return Client.PostAsync(URL + uri, contenuto).Result;
        }

        /// <summary>
        /// Le operazioni rispondono con una stringa JSON che contiene a sua volta JSON.
        /// </summary>
        public static string Testo(HttpResponseMessage risposta)
        {
            return JsonConvert.DeserializeObject<string>(risposta.Content.ReadAsStringAsync().Result);
        }

        public static string Esegui(string comando)
        {
            var p = Process.Start(new ProcessStartInfo("bash", "-c \"" + comando.Replace("\"", "\\\"") + "\"") { RedirectStandardOutput = true, UseShellExecute = false });
            string uscita = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return uscita;
        }

        /// <summary>
        /// Risponde con xdotool alla finestra di dialogo che ha questo titolo: un clic nel campo del
        /// nome, il testo cancellato, il percorso, un clic su Apri/Salva (in basso a destra). Con il
        /// mouse il fuoco va sempre al campo; se la finestra non era pronta e resta aperta, riprova
        /// sulla più nuova (quella di una richiesta precedente può essere ancora visibile).
        /// </summary>
        public static void Rispondi(string titolo, string percorso)
        {
            Esegui("for i in 1 2 3 4 5 6; do W=$(timeout 90 xdotool search --sync --onlyvisible --name '" + titolo + "' | sort -n | tail -1); sleep 1; " +
                "eval $(xdotool getwindowgeometry --shell $W); xdotool mousemove --window $W 240 $((HEIGHT-50)) click 1 sleep 0.3 key End key --repeat 80 BackSpace && " +
                "xdotool type --delay 20 '" + percorso + "'; xdotool mousemove --window $W $((WIDTH-42)) $((HEIGHT-50)) click 1; sleep 2; " +
                "xdotool search --onlyvisible --name '" + titolo + "' >/dev/null || break; done");
        }

        /// <summary>
        /// Preme con il mouse il pulsante (OK, Cancel) della finestra di messaggio con questo titolo:
        /// i pulsanti sono finestre figlie con il loro nome.
        /// </summary>
        public static void Premi(string titolo, string pulsante)
        {
            Esegui("timeout 90 xdotool search --sync --onlyvisible --name '" + titolo + "' >/dev/null; for i in 1 2 3 4 5 6; do sleep 1; " +
                "xdotool mousemove --window $(xdotool search --onlyvisible --name '^" + pulsante + "$' | head -1) 40 11 click 1; sleep 1; " +
                "xdotool search --onlyvisible --name '" + titolo + "' >/dev/null || break; done");
        }

        public static void SvuotaStampe()
        {
            Directory.CreateDirectory(CartellaPdf);
            foreach (string f in Directory.GetFiles(CartellaPdf))
                File.Delete(f);
        }

        /// <summary>
        /// Il testo del PDF prodotto da cups-pdf, pagine separate da \f.
        /// </summary>
        public static string Stampato()
        {
            for (int i = 0; i < 120; i++)
            {
                Thread.Sleep(500);
                string pdf = Directory.GetFiles(CartellaPdf, "*.pdf").FirstOrDefault();
                string jobs = Esegui("lpstat -o");
                if (pdf != null && jobs.Trim() == "")
                {
                    Thread.Sleep(1000);
                    return Esegui("pdftotext '" + pdf + "' -");
                }
            }
            throw new TimeoutException("nessun PDF stampato");
        }

        public static string Temporanea(string nome)
        {
            string cartella = Path.Combine(Path.GetTempPath(), "nexthost-test");
            Directory.CreateDirectory(cartella);
            return Path.Combine(cartella, nome);
        }
    }
}
