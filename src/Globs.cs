using System;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;
using System.IO;

namespace NextHostSrv
{
    public static class Globs
    {
        /// <summary>
        /// Ends with a backslash, so a file name can be appended directly to form a path.
        /// </summary>
        public static string AppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Pellario\\Next\\";

        /// <summary>
        /// Scrive un testo su file di log
        /// </summary>
        /// <param name="nomeFile">file di log</param>
        /// <param name="log">testo scritto nel file</param>
        /// <param name="withdate">se vero antepone data e ora al testo</param>
        public static void writetolog(string nomeFile, string log, bool withdate)
        {
            // A bare file name gives an empty directory; creating it throws, and the line is
            // dropped without error.
            string logPath = Path.GetDirectoryName(nomeFile);
            // Controlla se la cartella di log esiste, altrimenti la crea
            if (!Directory.Exists(logPath))
            {
                try
                {
                    Directory.CreateDirectory(logPath);
                }
                catch (Exception)
                {
                    return;
                }
            }

            // Creo il file di log
            StreamWriter f = new StreamWriter(nomeFile, true);
            try
            {
                // The slashes become the current culture's date separator; hours are 24-hour with
                // milliseconds, followed by one space.
                if (withdate==true) f.Write(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff") + " " + log + "\r\n");
                else f.Write(log + "\r\n");
            }
            finally
            {
                f.Close();
                f.Dispose();
            }
        }
    }
}
