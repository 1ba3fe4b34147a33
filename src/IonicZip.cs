using Ionic.Zip;
using Ionic.Zlib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NextHostSrv
{
    public static class IonicZip
    {
        public static string AppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Pellario\\Next\\";

        /// <summary>
        /// comprime la lista di file in un file di nome "dest" e parola chiave "passwd"
        /// </summary>
        /// <param name="source">lista file da comprimere</param>
        /// <param name="sourcePath">folder della lista file sorgente</param>
        /// <param name="dest">file di destinazione di tipo zip</param>
        /// <param name="passwd">password di accesso in lettura del file zip</param>
        /// <exception cref="ArgumentNullException"></exception>
        public static void CompressFile(List<string> source, string sourcePath, string dest, string passwd) // dest .zip
        {
            // The process-wide current directory is saved here and restored before leaving, on
            // errors too, so the entries below can be added by bare file name.
            string oldCurrent = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(sourcePath); // sporca la gestione del thread

            ZipFile zipFile = new ZipFile();

            try
            {

                if (source == null || source.Count == 0)
                    throw new System.ArgumentNullException("source", "Lista di file vuota");

                if (string.IsNullOrWhiteSpace(dest))
                    throw new System.ArgumentNullException("dest", "Campo dest vuoto");

                // Set before any AddFile, because DotNetZip applies the archive password to
                // entries as they are added; entries added earlier would stay unencrypted.
                if (!string.IsNullOrWhiteSpace(passwd))
                    zipFile.Password = passwd;

                // Zip64 extensions are written only when sizes or entry counts exceed the classic
                // zip limits.
                zipFile.UseZip64WhenSaving = Zip64Option.AsNecessary;
            }
            catch (Exception ex)
            {
                // Every validation error leaves as a plain Exception with the original message
                // appended, so callers cannot catch ArgumentNullException.
                Directory.SetCurrentDirectory(oldCurrent);
                throw new Exception("Errore durante l'aggiunta del file all'archivio. " + ex.Message);
            }

            // aggiunta files
            foreach (string item in source)
            {
                try
                {
                    // Only the file name part of each item is used. It is resolved against
                    // sourcePath and stored at the archive root, so two items with the same file
                    // name fail here.
                    zipFile.AddFile(Path.GetFileName(item));
                }
                catch (Exception ex)
                {
                    Directory.SetCurrentDirectory(oldCurrent);
                    throw new Exception("Impossibile aggiungere il file all'archivio. " + ex.Message);
                }
            }

            // save
            try
            {
                zipFile.Save(dest);
            }
            catch (Exception ex)
            {
                throw new Exception("Impossibile creare il file compresso. " + ex.Message);
            }
            finally
            {
                Directory.SetCurrentDirectory(oldCurrent);
            }
        }

        /// <summary>
        /// comprime il file di nome "source" in un nuovo file di nome "dest" e parola chiave "passwd"
        /// </summary>
        /// <param name="source">file da comprimere</param>
        /// <param name="dest">file di destinazione di tipo zip</param>
        /// <param name="passwd">password di accesso in lettura del file zip</param>
        /// <exception cref="ArgumentNullException"></exception>
        public static void CompressFile(string source, string dest, string passwd) // dest .zip
        {
            ZipFile zipFile = new ZipFile();
            try
            {
                if (string.IsNullOrWhiteSpace(source))
                    throw new System.ArgumentNullException("source", "Lista di file vuota");
                if (string.IsNullOrWhiteSpace(dest))
                    throw new System.ArgumentNullException("dest", "Campo dest vuoto");
                if (!string.IsNullOrWhiteSpace(passwd))
                    zipFile.Password = passwd;

                // Set before AddFile, since entries take the archive's compression settings when
                // they are added. Readers limited to Deflate cannot open BZip2 entries.
                zipFile.CompressionLevel = Ionic.Zlib.CompressionLevel.BestCompression;
                zipFile.CompressionMethod = Ionic.Zip.CompressionMethod.BZip2; // or .Deflate
            }
            catch (Exception ex)
            {
                throw new Exception("Errore durante l'aggiunta del file all'archivio. " + ex.Message);
            }
            // aggiunta file
            try
            {
                // The empty archive folder stores the entry at the root, without its source path.
                zipFile.AddFile(source, String.Empty); // file - folder in zip
            }
            catch (Exception ex)
            {
                throw new Exception("Impossibile aggiungere il file all'archivio. " + ex.Message);
            }
            // save
            try
            {
                // Only BadStateException is rewrapped; I/O errors from Save reach the caller
                // unchanged.
                zipFile.Save(dest);
            }
            catch (BadStateException ex)
            {
                throw new Exception("Impossibile creare il file compresso. " + ex.Message);
            }
        }

        /// <summary>
        /// Adds one entry named descr to dest, creating the archive if absent or appending to it if
        /// present. A password is required here, unlike the other methods, and it applies to the
        /// new entry only.
        /// </summary>
        public static void CompressStreamContent(Stream source, string descr, string dest, string passwd)
        {
            ZipFile zipFile = new ZipFile();

            try
            {
                // Length throws on non-seekable streams; that error is wrapped like the checks
                // below.
                if (source == null || source.Length == 0)
                    throw new ArgumentNullException("source", "Stream nullo o vuoto");
                if (string.IsNullOrWhiteSpace(passwd))
                    throw new ArgumentNullException("passwd", "Campo password vuoto");
                if (string.IsNullOrWhiteSpace(dest))
                    throw new ArgumentNullException("dest", "Campo dest vuoto");

                if (File.Exists(dest))
                    zipFile = ZipFile.Read(dest);
                zipFile.Password = passwd;
            }
            catch (Exception ex)
            {
                throw new Exception("Errore durante l'aggiunta del file all'archivio. " + ex.Message);
            }

            // aggiunta file
            try
            {
                // DotNetZip reads the stream during Save, not here, starting at its current
                // position, so it must stay open until Save returns. A descr already present in
                // the archive throws.
                zipFile.AddEntry(descr, source);
            }
            catch (Exception ex)
            {
                throw new Exception("Impossibile aggiungere il file all'archivio. " + ex.Message);
            }

            // save
            try
            {
                zipFile.Save(dest);
            }
            catch (BadStateException ex)
            {
                throw new Exception("Impossibile creare il file compresso. " + ex.Message);
            }
        }

        /// <summary>
        /// decomprime il file di nome "sourceFile con chiave di accesso "passwd" nella cartella di nome "destPath"
        /// </summary>
        /// <param name="sourceFile">file da decomprimere</param>
        /// <param name="destPath">cartella di destinazione</param>
        /// <param name="passwd">parola chiave di accesso</param>
        /// <returns>lista di file decompresso</returns>
        /// <exception cref="Exception"></exception>
        public static List<string> DecompressFile(string sourceFile, string destPath, string passwd) // .zip
        {
            try
            {
                List<string> outList = new List<string>();
                //1. Creo uno stream da un file esiste
                // A missing or corrupt file throws here and is wrapped with the decompression
                // message.
                // The archive is closed on leaving, so its file is not held open.
                using (ZipFile zipFile = ZipFile.Read(sourceFile))
                {
                    //2. Estraggo  i file se ha un password la setto
                    if (!string.IsNullOrWhiteSpace(passwd))
                        zipFile.Password = passwd;
                    // Estraggo tutti i file
                    for (int i = 0; i < zipFile.Entries.Count; i++)
                    {
                        // Names are as stored in the archive, with forward slashes and any folder
                        // part; folder entries are listed too.
                        outList.Add(zipFile.Entries.ElementAt(i).FileName);
                        // Folder parts of entry names become subfolders of destPath; existing files
                        // are replaced without notice.
                        zipFile.Entries.ElementAt(i).Extract(destPath, ExtractExistingFileAction.OverwriteSilently);
                    }
                }
                return outList;
            }
            catch (Exception ex)
            {
                throw new Exception("Errore durante la decompressione del file: " + ex.Message);
            }
        }

        /// <summary>
        /// estrae il file di nome "fileToExtract" dal file compresso di nome "sourcefile" con password di accesso "passwd" nella cartella di nome "destPath
        /// </summary>
        /// <param name="sourcefile">file zip compresso</param>
        /// <param name="fileToExtract">file da estrarre dallo zip</param>
        /// <param name="destPath">folder di estrazione</param>
        /// <param name="passwd">password di accesso al file zip</param>
        /// <returns>vero se il file è stato trovato ed estratto</returns>
        public static bool ExtractSingleFile(string sourcefile, string fileToExtract, string destPath, string passwd) // .zip
        {
            try
            {
                using (ZipFile zipFile = ZipFile.Read(sourcefile))
                {
                    zipFile.Password = passwd;
                    foreach (ZipEntry entry in zipFile)
                    {
                        // The name must be the entry's whole name as stored in the archive, with
                        // forward slashes and any folder part.
                        if (entry.FileName == fileToExtract)
                        {
                            entry.Extract(destPath, ExtractExistingFileAction.OverwriteSilently);
                            return true;
                        }
                    }
                    return false;
                }
            }
            catch (Exception e)
            {
                throw new Exception("Errore durante la decompressione del file: " + e.Message);
            }
        }
    }
}
