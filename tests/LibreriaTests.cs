/*
 * Tests that call the library classes directly, without HTTP: FileManager upload and download,
 * IonicZip archives with and without passwords, and the Globs log writer. Each test works in its
 * own new folders under the temporary directory, so leftovers from other tests or runs cannot
 * affect it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;
using static NextHostSrv.Tests.Aiuto;

namespace NextHostSrv.Tests
{
    [Collection("servizio")]
    public class LibreriaTests
    {
        private static string Cartella(string nome)
        {
            // The N format gives 32 hex digits with no dashes, so each call makes a new, empty
            // folder.
            string cartella = Temporanea(nome + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(cartella);
            return cartella;
        }

        [Fact]
        public void FileCaricatoEScaricatoPerNomeRemoto()
        {
            var manager = new FileManager();
            byte[] dati = Encoding.UTF8.GetBytes("dati caricati");
            // UploadFile answers with a stream of JSON, in which the remote name keeps the .png
            // extension and length counts the uploaded bytes.
            var esito = JObject.Parse(new StreamReader(manager.UploadFile("foto.png", new MemoryStream(dati))).ReadToEnd());
            Assert.EndsWith(".png", (string)esito["remoteFileName"]);
            Assert.Equal(dati.Length, (long)esito["length"]);
            using (var scaricato = new StreamReader(manager.DownloadFile((string)esito["remoteFileName"])))
                Assert.Equal("dati caricati", scaricato.ReadToEnd());
        }

        [Fact]
        public void ZipDiUnaListaConPassword()
        {
            string sorgente = Cartella("sorgente"), destinazione = Cartella("estratti");
            File.WriteAllText(Path.Combine(sorgente, "a.txt"), "primo");
            File.WriteAllText(Path.Combine(sorgente, "b.txt"), "secondo");
            string zip = Path.Combine(Cartella("zip"), "lista.zip");
            // Names are relative to sorgente. The second name goes through a folder that does not
            // exist, yet the test expects an entry b.txt holding the text of sorgente/b.txt.
            IonicZip.CompressFile(new List<string> { "a.txt", Path.Combine("altrove", "b.txt") }, sorgente, zip, "segreta");

            // Assert.Throws matches the exact type, so a wrong password must raise
            // System.Exception itself and not a subclass.
            Assert.Throws<Exception>(() => IonicZip.DecompressFile(zip, destinazione, "sbagliata"));
            Assert.Equal(new[] { "a.txt", "b.txt" }, IonicZip.DecompressFile(zip, destinazione, "segreta"));
            Assert.Equal("secondo", File.ReadAllText(Path.Combine(destinazione, "b.txt")));

            // Opening with FileShare.None checks that none of the calls above left the archive
            // open.
            File.Open(zip, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();

            string corrente = Directory.GetCurrentDirectory();
            // An empty list is refused, and the next check requires the current directory to be
            // unchanged even after that failure.
            var vuota = Assert.Throws<Exception>(() => IonicZip.CompressFile(new List<string>(), sorgente, zip, null));
            Assert.Contains("Lista di file vuota", vuota.Message);
            Assert.Equal(corrente, Directory.GetCurrentDirectory());
        }

        [Fact]
        public void ZipDiUnSoloFile()
        {
            string cartella = Cartella("singolo");
            string file = Path.Combine(cartella, "documento.txt");
            File.WriteAllText(file, "un solo file");
            string zip = Path.Combine(cartella, "singolo.zip");
            // The archive is written with an empty password and read back with null.
            IonicZip.CompressFile(file, zip, "");
            string destinazione = Cartella("estratto");
            Assert.Equal(new[] { "documento.txt" }, IonicZip.DecompressFile(zip, destinazione, null));
            Assert.Equal("un solo file", File.ReadAllText(Path.Combine(destinazione, "documento.txt")));
        }

        [Fact]
        public void ZipDaStreamEdEstrazioneDiUnFile()
        {
            string cartella = Cartella("stream");
            string zip = Path.Combine(cartella, "archivio.zip");
            IonicZip.CompressStreamContent(new MemoryStream(Encoding.UTF8.GetBytes("dallo stream")), "nota.txt", zip, "chiave");
            // The second call writes to the same archive, and nota.txt is still extracted below,
            // so adding a stream keeps the entries already there.
            IonicZip.CompressStreamContent(new MemoryStream(Encoding.UTF8.GetBytes("altro")), "altra.txt", zip, "chiave");

            string destinazione = Cartella("uno");
            Assert.True(IonicZip.ExtractSingleFile(zip, "nota.txt", destinazione, "chiave"));
            // Only the requested entry is written; altra.txt is not.
            Assert.Equal(new[] { Path.Combine(destinazione, "nota.txt") }, Directory.GetFiles(destinazione));
            Assert.Equal("dallo stream", File.ReadAllText(Path.Combine(destinazione, "nota.txt")));
            File.Open(zip, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
            // A missing entry gives false, not an exception.
            Assert.False(IonicZip.ExtractSingleFile(zip, "assente", destinazione, "chiave"));

            Assert.Throws<Exception>(() => IonicZip.CompressStreamContent(new MemoryStream(new byte[1]), "x", zip, ""));
        }

        [Fact]
        public void RigaDiLogConESenzaData()
        {
            // The nuova folder does not exist yet, so writetolog has to create it.
            string log = Path.Combine(Cartella("log"), "nuova", "servizio.log");
            Globs.writetolog(log, "con data", true);
            Globs.writetolog(log, "senza data", false);
            string[] righe = File.ReadAllLines(log);
            // The dots in the date match any separator character.
            Assert.Matches(@"^\d\d.\d\d.\d{4} \d\d:\d\d:\d\d\.\d{3} con data$", righe[0]);
            Assert.Equal("senza data", righe[1]);

            // un nome senza cartella: la riga è persa senza errore
            Globs.writetolog("solo_nome.log", "persa", false);
            Assert.False(File.Exists("solo_nome.log"));
        }
    }
}
