// Sostituto di PrintQueue, PrintTicket e PrintCapabilities di System.Printing (assente in Mono):
// nome, descrizione, commento (posizione), stato, condivisione e lavori vengono da CUPS, il resto
// vale false o 0.
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace System.Printing
{
    public class PrintTicket
    {
    }

    public class PrintCapabilities
    {
    }

    public class PrintQueue
    {
        public string Name { get; private set; }
        public string Description { get; private set; }
        public string Comment { get; private set; }
        public bool IsPaused { get; private set; }
        public bool IsPrinting { get; private set; }
        public bool IsBusy { get; private set; }
        public bool IsShared { get; private set; }
        public int NumberOfJobs { get; private set; }
        internal bool predefinita;

        public int AveragePagesPerMinute { get; }
        public bool HasPaperProblem { get; }
        public bool HasToner { get; }
        public bool IsBidiEnabled { get; }
        public bool IsDirect { get; }
        public bool IsDoorOpened { get; }
        public bool IsHidden { get; }
        public bool IsInError { get; }
        public bool IsInitializing { get; }
        public bool IsIOActive { get; }
        public bool IsManualFeedRequired { get; }
        public bool IsNotAvailable { get; }
        public bool IsOffline { get; }
        public bool IsOutOfMemory { get; }
        public bool IsOutOfPaper { get; }
        public bool IsOutputBinFull { get; }
        public bool IsPaperJammed { get; }
        public bool IsPendingDeletion { get; }
        public bool IsPowerSaveOn { get; }
        public bool IsProcessing { get; }
        public bool IsPublished { get; }
        public bool IsQueued { get; }
        public bool IsRawOnlyEnabled { get; }
        public bool IsServerUnknown { get; }
        public bool IsTonerLow { get; }
        public bool IsWaiting { get; }
        public bool IsWarmingUp { get; }
        public bool NeedUserIntervention { get; }

        /// <summary>
        /// A new, empty PrintTicket on every read, carrying no settings, unlike System.Printing,
        /// whose default ticket holds the queue's page and media settings.
        /// </summary>
        public PrintTicket DefaultPrintTicket
        {
            get { return new PrintTicket(); }
        }

        /// <summary>
        /// An empty object, whereas the System.Printing method reports what the device supports.
        /// </summary>
        public PrintCapabilities GetPrintCapabilities()
        {
            return new PrintCapabilities();
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct cups_dest_t
        {
            public IntPtr name, instance;
            public int is_default, num_options;
            public IntPtr options;
        }

        [DllImport("libcups.so.2")]
        private static extern int cupsGetDests(out IntPtr dests);

        [DllImport("libcups.so.2")]
        private static extern void cupsFreeDests(int num_dests, IntPtr dests);

        [DllImport("libcups.so.2")]
        private static extern IntPtr cupsGetOption(string name, int num_options, IntPtr options);

        [DllImport("libcups.so.2")]
        private static extern int cupsGetJobs(out IntPtr jobs, string name, int myjobs, int whichjobs);

        [DllImport("libcups.so.2")]
        private static extern void cupsFreeJobs(int num_jobs, IntPtr jobs);

        /// <summary>
        /// Le destinazioni di CUPS, senza le istanze definite con lpoptions.
        /// </summary>
        internal static List<PrintQueue> CodeCups()
        {
            List<PrintQueue> code = new List<PrintQueue>();
            IntPtr dests;
            int n = cupsGetDests(out dests);
            for (int i = 0; i < n; i++)
            {
                cups_dest_t d = (cups_dest_t)Marshal.PtrToStructure(dests + i * Marshal.SizeOf(typeof(cups_dest_t)), typeof(cups_dest_t));
                if (d.instance == IntPtr.Zero)
                    code.Add(new PrintQueue(d));
            }
            cupsFreeDests(n, dests);
            return code;
        }

        private PrintQueue(cups_dest_t d)
        {
            Func<string, string> opzione = nome => Marshal.PtrToStringAnsi(cupsGetOption(nome, d.num_options, d.options)) ?? "";
            Name = Marshal.PtrToStringAnsi(d.name);
            predefinita = d.is_default != 0;
            Description = opzione("printer-info");
            Comment = opzione("printer-location");
            // printer-state: 3 inattiva, 4 in stampa, 5 ferma
            IsPaused = opzione("printer-state") == "5";
            // Both flags come from the same CUPS state 4, while System.Printing reports them as
            // separate statuses.
            IsPrinting = IsBusy = opzione("printer-state") == "4";
            IsShared = opzione("printer-is-shared") == "true";
            IntPtr lavori;
            NumberOfJobs = cupsGetJobs(out lavori, Name, 0, 0);
            if (NumberOfJobs > 0)
                cupsFreeJobs(NumberOfJobs, lavori);
            else
                NumberOfJobs = 0;
        }
    }
}
