/*
 * xUnit tests that drive the print service over HTTP through the shared Client, URL and Post
 * helpers, covering the CORS preflight, queue and printer listings, trays, paper sizes, fonts,
 * printing of PDF, plain text and positioned form fields, and saving and loading named
 * configurations. The class sits in the "servizio" collection, so xUnit runs it one test at a time
 * alongside the other classes in that collection. Each printing test first calls SvuotaStampe and
 * then checks what Stampato returns, so that call order keeps output from earlier jobs out of the
 * check.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using static NextHostSrv.Tests.Aiuto;

namespace NextHostSrv.Tests
{
    [Collection("servizio")]
    public class StampaTests
    {
        /// <summary>
        /// Job header for the text and form endpoints. It is serialized to a string here and then
        /// nested inside each request body as the header field, so it travels as JSON encoded
        /// within JSON.
        /// </summary>
        private static readonly string Lavoro = JsonConvert.SerializeObject(new { printerName = "Ufficio", copies = 1, drawer = "Cassette", orientation = "verticale" });

        [Fact]
        public void PreflightCorsRispondeConIPermessi()
        {
            // Sends a bare OPTIONS preflight. The last assertion checks that an ordinary POST also
            // carries the allow-origin header.
            var risposta = Client.SendAsync(new HttpRequestMessage(HttpMethod.Options, URL + "print/testo")).Result;
            Assert.Equal(HttpStatusCode.OK, risposta.StatusCode);
            Assert.Equal("*", risposta.Headers.GetValues("Access-Control-Allow-Origin").Single());
            Assert.Contains("PUT", risposta.Headers.GetValues("Access-Control-Allow-Methods").Single());
            Assert.Equal("*", Post("print/code/elenco").Headers.GetValues("Access-Control-Allow-Origin").Single());
        }

        [Fact]
        public void CodeDiStampaBreviEComplete()
        {
            // Assert.Equal on a sequence compares element by element, so the short queue list must
            // come back in exactly this order.
            Assert.Equal(new[] { "PDF", "Ufficio" }, JArray.Parse(Testo(Post("print/code/elenco"))).Select(n => (string)n));
            var complete = JArray.Parse(Testo(Post("print/code/elencocompleto")));
            Assert.Equal("Stampante ufficio", (string)complete.Single(c => (string)c["name"] == "Ufficio")["description"]);
        }

        [Fact]
        public void StampantePerNomeOppure404()
        {
            var ufficio = JObject.Parse(Testo(Post("printers/nome/Ufficio")));
            Assert.Equal("Stampante ufficio", (string)ufficio["description"]);
            var assente = Post("printers/nome/Nessuna");
            // A missing printer gives 404, and the body must name the printer that was asked for.
            Assert.Equal(HttpStatusCode.NotFound, assente.StatusCode);
            Assert.Contains("Nessuna", Testo(assente));
        }

        [Fact]
        public void StampantePredefinita()
        {
            Assert.Equal("PDF", (string)JObject.Parse(Testo(Post("printers/default")))["name"]);
        }

        [Fact]
        public void CassettiEFormatiDiUfficio()
        {
            var cassetti = JArray.Parse(Testo(Post("printers/cassetti/Ufficio")));
            // Tray and paper entries use PascalCase keys (SourceName, PaperName), unlike the
            // camelCase printer fields.
            Assert.Contains("Cassette", cassetti.Select(c => (string)c["SourceName"]));
            var formati = JArray.Parse(Testo(Post("printers/formati/Ufficio")));
            Assert.Contains("A4", formati.Select(f => (string)f["PaperName"]));
        }

        [Fact]
        public void StampantiBreviEComplete()
        {
            var brevi = JArray.Parse(Testo(Post("printers/elenco")));
            // Names are sorted before comparing, so the order of this list is not tested. The next
            // line checks that the short form leaves out isDefault.
            Assert.Equal(new[] { "PDF", "Ufficio" }, brevi.Select(s => (string)s["name"]).OrderBy(n => n));
            Assert.Null(brevi[0]["isDefault"]);
            var complete = JArray.Parse(Testo(Post("printers/elencocompleto")));
            Assert.True((bool)complete.Single(s => (string)s["name"] == "PDF")["isDefault"]);
            Assert.False((bool)complete.Single(s => (string)s["name"] == "Ufficio")["isDefault"]);
            Assert.True((bool)complete.Single(s => (string)s["name"] == "Ufficio")["isValid"]);
        }

        [Fact]
        public void FontDiSistema()
        {
            Assert.Contains("DejaVu Sans", JArray.Parse(Testo(Post("fonts/sistema"))).Select(f => (string)f));
        }

        [Fact]
        public void StampaPdfSuUfficio()
        {
            string contenuto = "BT /F1 40 Tf 60 700 Td (PROVA PDF) Tj ET";
            string[] oggetti = {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
                "<< /Length " + contenuto.Length + " >>\nstream\n" + contenuto + "\nendstream",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>" };
            var pdf = new StringBuilder("%PDF-1.4\n");
            // Records each object's offset before appending it. ToList forces this at once, so the
            // offsets exist before xref reads pdf.Length; the first offset is 9, the length of
            // "%PDF-1.4\n". Character counts equal byte offsets because every character is ASCII.
            var posizioni = oggetti.Select((o, i) => { int p = pdf.Length; pdf.Append((i + 1) + " 0 obj\n" + o + "\nendobj\n"); return p; }).ToList();
            int xref = pdf.Length;
            // Six entries: the free entry 0 plus the five objects. D10 pads each offset, so 9
            // becomes "0000000009" and each entry is 20 bytes long.
            pdf.Append("xref\n0 6\n0000000000 65535 f \n" + string.Concat(posizioni.Select(p => p.ToString("D10") + " 00000 n \n")));
            pdf.Append("trailer\n<< /Size 6 /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");

            SvuotaStampe();
            var modulo = new MultipartFormDataContent();
            // Each pair splits on '=', so a value must not contain '='.
            foreach (var campo in new[] { "jobName=prova", "printerName=Ufficio", "tray=Cassette", "orientation=verticale", "paperSize=A4" })
                modulo.Add(new StringContent(campo.Split('=')[1]), campo.Split('=')[0]);
            // The PDF is sent as a base64 data URI in a text field, not as a binary file part.
            modulo.Add(new StringContent("data:application/pdf;base64," + Convert.ToBase64String(Encoding.ASCII.GetBytes(pdf.ToString()))), "file");
            var risposta = Client.PostAsync(URL + "print/pdf", modulo).Result;
            Assert.Equal("\"OK\"", Testo(risposta));

            // La pagina arriva alla stampante come immagine: il suo testo si legge con l'OCR
            Stampato();
            string pagina = Temporanea("pagina");
            // Rasterizes the first PDF found in CartellaPdf at 150 dpi to a single PNG without a
            // page suffix, then reads it back with tesseract, hiding its stderr.
            string letto = Esegui("pdftoppm -r 150 -png -singlefile \"$(ls " + CartellaPdf + "/*.pdf | head -1)\" " + pagina + " && tesseract " + pagina + ".png stdout 2>/dev/null");
            Assert.Contains("PROVA PDF", letto);
        }

        [Fact]
        public void StampaPdfSenzaFileRisponde500()
        {
            // The form has a printer but no file field.
            var modulo = new MultipartFormDataContent { { new StringContent("Ufficio"), "printerName" } };
            Assert.Equal(HttpStatusCode.InternalServerError, Client.PostAsync(URL + "print/pdf", modulo).Result.StatusCode);
        }

        [Fact]
        public void StampaTestoSuUfficioAncheSuPiuPagine()
        {
            SvuotaStampe();
            // This endpoint answers "ok" in lowercase, while print/pdf answers "OK".
            Assert.Equal("\"ok\"", Testo(Post("print/testo", new { header = Lavoro, testo = "Prima riga del testo\nSeconda riga" })));
            string stampato = Stampato();
            Assert.Contains("Prima riga del testo", stampato);
            Assert.Contains("Seconda riga", stampato);

            SvuotaStampe();
            string lungo = string.Join("\n", Enumerable.Range(1, 150).Select(i => "Riga numero " + i));
            Post("print/testo", new { header = Lavoro, testo = lungo });
            stampato = Stampato();
            // More than one form feed means the 150 lines ran past a page break. The next check
            // counts every line to show that none was lost at a break.
            Assert.True(stampato.Count(c => c == '\f') > 1);
            Assert.Equal(150, Regex.Matches(stampato, "Riga numero \\d+").Count);
        }

        [Fact]
        public void StampaModuloConDueCampiOppure500()
        {
            SvuotaStampe();
            var campi = new[] {
                new CampoModulo { testo = "Mario Rossi", tipofont = "DejaVu Sans", dimfont = 14, stilefont = "B", posizionex = 100, posizioney = 100 },
                new CampoModulo { testo = "Via Roma 1", tipofont = "DejaVu Sans", dimfont = 12, stilefont = "", posizionex = 100, posizioney = 300 } };
            // The fields are serialized into the testo string. Text that is not such a list gets
            // 500, as the last assertion checks.
            Assert.Equal("\"ok\"", Testo(Post("print/dpcm", new { header = Lavoro, testo = JsonConvert.SerializeObject(campi) })));
            string stampato = Stampato();
            Assert.Contains("Mario Rossi", stampato);
            Assert.Contains("Via Roma 1", stampato);

            Assert.Equal(HttpStatusCode.InternalServerError, Post("print/dpcm", new { header = Lavoro, testo = "non una lista" }).StatusCode);
        }

        [Fact]
        public void ConfigurazioneSalvataECaricata()
        {
            // A Guid in "N" format (32 hex digits) keeps the file name unique across runs.
            string nome = "prova" + Guid.NewGuid().ToString("N");
            var salva = Post("print/config/save", new { fileName = nome, config = "{\"cassetto\":\"Cassette\"}" });
            Assert.Equal(HttpStatusCode.OK, salva.StatusCode);
            Assert.Equal("{\"cassetto\":\"Cassette\"}", Testo(Post("print/config/load/" + nome)));

            // A name that climbs out of the folder with ".." gets 400, and a missing config gets
            // 500.
            Assert.Equal(HttpStatusCode.BadRequest, Post("print/config/save", new { fileName = "../fuori", config = "{}" }).StatusCode);
            Assert.Equal(HttpStatusCode.InternalServerError, Post("print/config/save", new { fileName = nome }).StatusCode);
            // Loading an unknown name returns "{}" rather than an error.
            Assert.Equal("{}", Testo(Post("print/config/load/sconosciuta" + nome)));
        }
    }
}
