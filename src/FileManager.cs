/*
 * Stores uploaded streams as files in the system temp folder and serves them back by name.
 * UploadFile copies the request stream into a new, randomly named temp file that keeps the
 * client's extension. It returns a JSON StreamUploadResult whose remoteFileName is the name that
 * DownloadFile later takes and joins again with the temp path.
 */
namespace NextHostSrv
{
    using System.IO;
    using System.Text;
    using Newtonsoft.Json;

    public class FileManager : IFileManager
    {
        /// <summary>
        /// FileName è il nome remoto restituito da UploadFile, nella cartella temporanea.
        /// </summary>
        public Stream DownloadFile(string FileName)
        {
            return File.OpenRead(Path.Combine(Path.GetTempPath(), FileName));
        }

        /// <summary>
        /// Copia lo stream in un nuovo file temporaneo con l'estensione di fileName; il risultato è
        /// lo StreamUploadResult in JSON.
        /// </summary>
        public Stream UploadFile(string fileName, Stream uploadStream)
        {
            StreamUploadResult risultato = new StreamUploadResult();
            using (FileStream file = createTempFile(Path.GetExtension(fileName)))
            {
                uploadStream.CopyTo(file);
                risultato.remoteFileName = Path.GetFileName(file.Name);
                risultato.length = file.Length;
            }
            // The file is already closed here, and the caller receives the UTF-8 JSON in a memory
            // stream.
            return new MemoryStream(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(risultato)));
        }

        private FileStream createTempFile(string extension)
        {
            string tempPath = Path.GetTempPath();
            string tempFile = Path.GetRandomFileName();
            // GetRandomFileName carries its own random extension, which is swapped for the
            // client's: for "scan.pdf" the name becomes the random part plus ".pdf".
            tempFile = Path.ChangeExtension(tempFile, extension);
            tempFile = Path.Combine(tempPath, tempFile);
            try
            {
                // FileMode.CreateNew throws instead of overwriting if the name already exists, and
                // that IOException is rethrown with its own message.
                FileStream stream = new FileStream(tempFile, FileMode.CreateNew);
                return stream;
            }
            catch (IOException e)
            {
                throw new IOException("Impossibile creare un file temporaneo", e);
            }
        }

        private void readFromStream(MemoryStream stream)
        {
            byte[] buffer = new byte[16384];
            int count = 0;
            while ((count = stream.Read(buffer, 0, buffer.Length)) != 0)
            {
            }
        }
    }
}
