// Sostituto dello spooler di stampa di Windows (System.Printing, assente in Mono): le code sono
// le stampanti di CUPS, lette con libcups.
using System.Collections.Generic;

namespace System.Printing
{
    public class LocalPrintServer
    {
        public string Name
        {
            get { return Environment.MachineName; }
        }

        public string DefaultSpoolDirectory
        {
            get { return "/var/spool/cups"; }
        }

        public List<PrintQueue> GetPrintQueues()
        {
            return PrintQueue.CodeCups();
        }

        /// <summary>
        /// Come lo spooler, un nome sconosciuto solleva un'eccezione.
        /// </summary>
        public PrintQueue GetPrintQueue(string printerName)
        {
            PrintQueue coda = PrintQueue.CodeCups().Find(q => string.Equals(q.Name, printerName, StringComparison.OrdinalIgnoreCase));
            if (coda == null)
                throw new ArgumentException("Coda di stampa " + printerName + " non trovata");
            return coda;
        }

        /// <summary>
        /// La coda predefinita di CUPS; senza predefinita solleva un'eccezione.
        /// </summary>
        public static PrintQueue GetDefaultPrintQueue()
        {
            PrintQueue coda = PrintQueue.CodeCups().Find(q => q.predefinita);
            if (coda == null)
                throw new InvalidOperationException("Nessuna coda di stampa predefinita");
            return coda;
        }
    }
}
