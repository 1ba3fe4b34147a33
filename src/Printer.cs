/*
 * Reads the state of print queues and prints plain text jobs through System.Drawing. NextPrinter
 * copies the name, description and status flags of a PrintQueue into its own members once, at
 * construction, so later changes to the queue are not seen. NextPrintJob holds the printer,
 * copies, paper source name, orientation and text of a job, and Newtonsoft.Json builds it through
 * its marked constructor. ProcessoDiStampa turns a job into a PrintDocument with CreaDocumento,
 * then ThreadProc splits its text into pages that fit the margins.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Printing;
using System.ServiceModel;
using System.ServiceModel.Web;
using Newtonsoft.Json;
using PdfiumViewer;

namespace NextHostSrv {
	#region CLASSE COMUNE --- NextPrinter -------------------------
	public class NextPrinter {

		/// <summary>
		/// The setter is protected, unlike the others, so a subclass can change this value;
		/// description is a public field and can be changed by anyone.
		/// </summary>
		public int averagePagesPerMinute {get; protected set;}
		public string comment {get; private set;}
		public string description;
		public string name {get; private set;}

		#region --- QueueStatus Properties ---
        public bool hasPaperProblem {get; private set;}

        public bool hasToner {get; private set;}

        public bool isBidiEnabled {get; private set;}
		
        public bool isBusy {get; private set;}

        public bool isDirect {get; private set;}

        public bool isDoorOpened {get; private set;}

        public bool isHidden {get; private set;}

        public bool isInError {get; private set;}

        public bool isInitializing {get; private set;}

        public bool isIOActive {get; private set;}

        public bool isManualFeedRequired {get; private set;}

        public bool isNotAvailable {get; private set;}

        public bool isOffline {get; private set;}

        public bool isOutOfMemory {get; private set;}

        public bool isOutOfPaper {get; private set;}

        public bool isOutputBinFull {get; private set;}

        public bool isPaperJammed {get; private set;}

        public bool isPaused {get; private set;}

        public bool isPendingDeletion {get; private set;}

        public bool isPowerSaveOn {get; private set;}

        public bool isPrinting {get; private set;}

        public bool isProcessing {get; private set;}

        public bool isPublished {get; private set;}

        public bool isQueued {get; private set;}

        public bool isRawOnlyEnabled {get; private set;}

        public bool isServerUnknown {get; private set;}

        public bool isShared {get; private set;}

        public bool isTonerLow {get; private set;}

        public bool isWaiting {get; private set;}

        public bool isWarmingUp {get; private set;}

        public bool needUserIntervention {get; private set;}

        public int numberOfJobs {get; private set;}
		#endregion

		/// <summary>
		/// Each value is what the PrintQueue object holds at this moment, so the queue should be
		/// refreshed before this call if its state may be old.
		/// </summary>
		public NextPrinter(PrintQueue queue){
			averagePagesPerMinute = queue.AveragePagesPerMinute;
            comment = queue.Comment;
            name = queue.Name;
            description = queue.Description;

            hasPaperProblem = queue.HasPaperProblem;
            hasToner = queue.HasToner;
            isBidiEnabled = queue.IsBidiEnabled;
            isBusy = queue.IsBusy;
            isDirect = queue.IsDirect;
            isDoorOpened = queue.IsDoorOpened;
            isHidden = queue.IsHidden;
            isInError = queue.IsInError;
            isInitializing = queue.IsInitializing;
            isIOActive = queue.IsIOActive;
            isManualFeedRequired = queue.IsManualFeedRequired;
            isNotAvailable = queue.IsNotAvailable;
            isOffline = queue.IsOffline;
            isOutOfMemory = queue.IsOutOfMemory;
            isOutOfPaper = queue.IsOutOfPaper;
            isOutputBinFull = queue.IsOutputBinFull;
            isPaperJammed = queue.IsPaperJammed;
            isPaused = queue.IsPaused;
            isPendingDeletion = queue.IsPendingDeletion;
            isPowerSaveOn = queue.IsPowerSaveOn;
            isPrinting = queue.IsPrinting;
            isProcessing = queue.IsProcessing;
            isPublished = queue.IsPublished;
            isQueued = queue.IsQueued;
            isRawOnlyEnabled = queue.IsRawOnlyEnabled;
            isServerUnknown = queue.IsServerUnknown;
            isShared = queue.IsShared;
            isTonerLow = queue.IsTonerLow;
            isWaiting = queue.IsWaiting;
            isWarmingUp = queue.IsWarmingUp;
            needUserIntervention = queue.NeedUserIntervention;
            numberOfJobs = queue.NumberOfJobs;
        }
	}
	#endregion

	#region --- CLASSE COMUNE --- NextPrintInfo ------------------------
	public class NextPrintInfo {
		public NextPrinter nextPrinter;

		public string spoolDir {get;set;}
		public string name {get;set;}

		#region --- COSTRUTTORI ---
		/// <summary>
		/// Both constructors are private, so instances can only be created inside this class;
		/// spoolDir and name stay null until they are set.
		/// </summary>
		private NextPrintInfo(){
			nextPrinter = Stampa.GetDefaultQueue();
		}

		private NextPrintInfo(string printerName){
			nextPrinter = Stampa.GetPrintQueue(printerName);
		}
		#endregion
	}
	#endregion

	#region --- Informazioni sulla stampa ---
	public class NextPrintJob {

		public short Copies {get; set;} = 1;
		public string PrinterName {get; set;}
		public string Drawer {get; set;}
		public string Orientation {get; set;}
		public string Testo {get; set;}
		
		/// <summary>
		/// JsonConstructor makes Newtonsoft.Json create jobs through this constructor, matching
		/// JSON keys to parameter names; because Copies is assigned here, the copies argument
		/// always replaces the initializer value of 1.
		/// </summary>
		[JsonConstructor]
		public NextPrintJob(string printerName, short copies, string drawer, string orientation, string testo) {
			PrinterName = printerName;
			Copies = copies;
			Drawer = drawer;
			Orientation = orientation;
			Testo = testo;
		}
	}

	#region --- Processo Helper per la stampa ---
	/// <summary>
	/// Holds one job and the text to print; the text comes from the constructor argument, not from
	/// the job's Testo.
	/// </summary>
	public class ProcessoDiStampa {
		NextPrintJob _job;
		string _doc;

		public ProcessoDiStampa(NextPrintJob job, string doc) {
			_doc = doc;
			_job = job;
		}

		/// <summary>
		/// Stampa il testo in nero, con un carattere a spaziatura fissa, dentro i margini della
		/// pagina e su tutte le pagine che servono.
		/// </summary>
		public void ThreadProc() {
			PrintDocument prnt = CreaDocumento(_job);
			// The handler below captures resto and shortens it after each page, so every page
			// starts where the previous one stopped.
			string resto = _doc;
			Font carattere = new Font(FontFamily.GenericMonospace, 10);
			prnt.PrintPage += (s, e) => {
				// In punti (1/72 di pollice, i margini sono in 1/100) MeasureString conta le stesse
				// righe che DrawString disegna; nell'unità Display di Mono ne conta di più.
				e.Graphics.PageUnit = GraphicsUnit.Point;
				// MarginBounds is in hundredths of an inch and a point is 1/72 inch, so each value
				// is multiplied by 0.72: a one-inch margin of 100 becomes 72 points, and a width
				// of 650 becomes 468 points.
				RectangleF margini = new RectangleF(e.MarginBounds.X * 0.72f, e.MarginBounds.Y * 0.72f, e.MarginBounds.Width * 0.72f, e.MarginBounds.Height * 0.72f);
				int caratteri, righe;
				// Using GenericTypographic both here and in DrawString keeps the measured fit and
				// the drawn layout the same; caratteri is how many leading characters fit inside
				// the box.
				e.Graphics.MeasureString(resto, carattere, margini.Size, StringFormat.GenericTypographic, out caratteri, out righe);
				e.Graphics.DrawString(resto.Substring(0, caratteri), carattere, Brushes.Black, margini, StringFormat.GenericTypographic);
				resto = resto.Substring(caratteri);
				// If the text is empty on entry, nothing is drawn but one page is still printed.
				e.HasMorePages = resto.Length > 0;
			};
			// Print runs the whole job on the calling thread, raising PrintPage once per page
			// until HasMorePages is false.
			prnt.Print();
		}

		/// <summary>
		/// Documento per la stampante del lavoro, con le sue copie, il cassetto il cui SourceName è
		/// Drawer e l'orientamento orizzontale se richiesto.
		/// </summary>
		public static PrintDocument CreaDocumento(NextPrintJob job) {
			PrintDocument prnt = new PrintDocument();
			// If no installed printer has this name, the settings are invalid and Print throws an
			// InvalidPrinterException.
			prnt.PrinterSettings.PrinterName = job.PrinterName;
			prnt.PrinterSettings.Copies = job.Copies;
			// Drawer is compared exactly with every SourceName; when none matches, the printer's
			// default source is kept, and when several match, the last one wins.
			foreach (PaperSource cassetto in prnt.PrinterSettings.PaperSources) {
				if (cassetto.SourceName == job.Drawer)
					prnt.DefaultPageSettings.PaperSource = cassetto;
			}
			// Only the exact lowercase string orizzontale selects landscape; any other value, null
			// included, gives portrait.
			prnt.DefaultPageSettings.Landscape = job.Orientation == "orizzontale";
			// StandardPrintController prints without the progress dialog that PrintDocument shows
			// by default.
			prnt.PrintController = new StandardPrintController();
			return prnt;
		}
	}
	#endregion
	#endregion

}
