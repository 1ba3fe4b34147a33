namespace NextHostSrv
{
    using System.IO;

    public class FileManager : IFileManager
    {
        public Stream DownloadFile(string FileName)
        {
            return null;
        }

        public Stream UploadFile(string fileName, Stream uploadStream)
        {
            return null;
        }

        /// <summary>
        /// CreateNew fails instead of overwriting if the random name already exists; the caller
        /// owns and must dispose the returned stream. Example: "x3k9q2ab.tmp" with "png" becomes
        /// "x3k9q2ab.png" in the temp folder.
        /// </summary>
        private FileStream createTempFile(string extension)
        {
            string tempPath = Path.GetTempPath();
            string tempFile = Path.GetRandomFileName();
            tempFile = Path.ChangeExtension(tempFile, extension);
            tempFile = Path.Combine(tempPath, tempFile);
            try
            {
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
