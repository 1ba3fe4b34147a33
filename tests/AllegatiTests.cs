/*
 * End-to-end HTTP tests of the attachment and scanner operations, run against the service that the
 * shared servizio fixture starts in this same process. A request that opens a dialog is sent first
 * and left pending. Rispondi or Premi then answers the dialog through xdotool, and only after that
 * is the response awaited. Because the service shares this process, setting SCANNER_IMAGE here
 * changes what the scanner returns.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Ionic.Zip;
using Xunit;
using static NextHostSrv.Tests.Aiuto;

namespace NextHostSrv.Tests
{
    [Collection("servizio")]
    public class AllegatiTests
    {
        private const string ALLEGA = "Selezionare il file da allegare alla registrazione";

        /// <summary>
        /// The request must already be in flight before Rispondi runs, because the service shows
        /// the dialog only while it handles the request; reading Result first would block until the
        /// client's 150-second timeout.
        /// </summary>
        private static HttpResponseMessage ConDialogo(Func<Task<HttpResponseMessage>> richiesta, string titolo, string percorso)
        {
            var risposta = richiesta();
            Rispondi(titolo, percorso);
            return risposta.Result;
        }

        /// <summary>
        /// Un file nuovo per ogni prova: il servizio tiene aperto quello che ha inviato.
        /// </summary>
        private static string Allegato(string nome)
        {
            string file = Temporanea(nome);
            File.WriteAllText(file, "contenuto dell'allegato");
            return file;
        }

        [Fact]
        public void ScannerDaImmagineOppure500()
        {
            string immagine = Temporanea("scansione.png");
            using (var bmp = new Bitmap(40, 30))
                bmp.Save(immagine, ImageFormat.Png);
            // The service reads this in the same process. The scan gives BMP data, yet the
            // response is expected to be an image/png of the same 40×30 size.
            Environment.SetEnvironmentVariable("SCANNER_IMAGE", immagine);
            var richiesta = Client.GetAsync(URL + "scanner");
            Premi("Acquisizione dallo scanner", "OK");
            var risposta = richiesta.Result;
            Assert.Equal("image/png", risposta.Content.Headers.ContentType.MediaType);
            using (var png = new Bitmap(risposta.Content.ReadAsStreamAsync().Result))
                Assert.Equal(new Size(40, 30), png.Size);

            // annullata dall'utente: nessun errore
            richiesta = Client.GetAsync(URL + "scanner");
            Premi("Acquisizione dallo scanner", "Cancel");
            Assert.Equal(HttpStatusCode.OK, richiesta.Result.StatusCode);

            // With no image there is no scanner device, and the test expects that error to come
            // back as HTTP 500.
            Environment.SetEnvironmentVariable("SCANNER_IMAGE", null);
            Assert.Equal(HttpStatusCode.InternalServerError, Client.GetAsync(URL + "scanner").Result.StatusCode);
        }

        [Fact]
        public void ScaricaIlFileScelto()
        {
            var risposta = ConDialogo(() => Client.PostAsync(URL + "allegati/scarica", new StringContent("")), "Selezionare il file da scaricare", Allegato("scaricato.txt"));
            Assert.Equal("contenuto dell'allegato", risposta.Content.ReadAsStringAsync().Result);
            Assert.Equal("text/plain", risposta.Content.Headers.ContentType.MediaType);
        }

        [Fact]
        public void AllegaIlFileScelto()
        {
            var risposta = ConDialogo(() => Client.GetAsync(URL + "allega/file"), ALLEGA, Allegato("allegato.txt"));
            Assert.Equal("contenuto dell'allegato", risposta.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void AllegaZipNonGliEseguibili()
        {
            var risposta = ConDialogo(() => Client.GetAsync(URL + "allega/zip"), ALLEGA, Allegato("zippato.txt"));
            using (var zip = ZipFile.Read(risposta.Content.ReadAsStreamAsync().Result))
            using (var letto = new MemoryStream())
            {
                zip["zippato.txt"].Extract(letto);
                Assert.Equal("contenuto dell'allegato", System.Text.Encoding.UTF8.GetString(letto.ToArray()));
            }

            string eseguibile = Temporanea("programma.exe");
            // The test expects the service to refuse this .exe file with 400 instead of zipping
            // it.
            File.WriteAllText(eseguibile, "MZ");
            Assert.Equal(HttpStatusCode.BadRequest, ConDialogo(() => Client.GetAsync(URL + "allega/zip"), ALLEGA, eseguibile).StatusCode);
        }

        [Fact]
        public void SalvaLAllegatoCaricato()
        {
            // Deleted first, so that the byte check cannot pass on a file left by an earlier run.
            string destinazione = Temporanea("salvato.pdf");
            File.Delete(destinazione);
            // The bytes include 0 and 255, which would not survive a round trip through UTF-8
            // text, so the exact comparison below shows that the base64 payload is written as raw
            // bytes.
            var modulo = new MultipartFormDataContent {
                { new StringContent("salvato.pdf"), "fileName" },
                { new StringContent("PDF"), "fileType" },
                { new StringContent("data:application/pdf;base64," + Convert.ToBase64String(new byte[] { 37, 80, 68, 70, 0, 255 })), "file" } };
            // The dot matches any character in xdotool's regex search; a quote at that spot would
            // break the single-quoted bash string that Rispondi builds.
            var risposta = ConDialogo(() => Client.PostAsync(URL + "allegati/salva", modulo), "Salva l.allegato su disco", destinazione);
            Assert.Equal("\"OK\"", Testo(risposta));
            Assert.Equal(new byte[] { 37, 80, 68, 70, 0, 255 }, File.ReadAllBytes(destinazione));
        }
    }
}
