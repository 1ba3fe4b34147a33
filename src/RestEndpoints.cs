/*
 * Runs a local REST service that lists the printers and print queues on this machine, prints text
 * jobs, form layouts and PDFs, scans images, lets the person at the machine pick or save files
 * through Windows Forms dialogs, and stores JSON configuration files. Nearly every endpoint does
 * its work inside try/catch and reports failures through sendErrorToClient, which sets the JSON
 * content type and the HTTP status on the current WCF response before returning the serialized
 * message. The static Stampa class holds one LocalPrintServer, created in its static constructor,
 * and answers queue, printer, tray and paper-size lookups; its DoStampa starts a new thread for
 * each job. Configuration reads and writes go to the Config folder under Globs.AppDataPath, and
 * IsInsideFolder keeps the resolved file path inside that folder.
 */
using System;
using System.ServiceModel.Web;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Printing;
using System.Drawing.Imaging;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PdfiumViewer;

using Color = System.Drawing.Color;
using Bitmap = System.Drawing.Bitmap;

using Region = System.Drawing.Region;
using System.Drawing.Drawing2D;
using System.Printing;

namespace NextHostSrv
{
    public class RestEndpoints : IRestEndpoints
    {
        #region Printer API

        /// <summary>
        /// Black brush shared by every preparaDpcmField call on this instance, so all form fields
        /// print in black.
        /// </summary>
        private Brush defaultBrush = new SolidBrush(Color.Black);

        /// <summary>
        /// Single-entry OpenFileDialog filter listing the extensions offered by ScaricaFile,
        /// AllegaDaFileZip and AllegaDaFile.
        /// </summary>
        private const string FILTROFILES = "Tutti i file |*.doc;*.docx;*.xls;*.xlsx;*.ppt;*pptx;*.odt;*.ods;*.odp;*.pdf;*.txt;*.jpg;*.jpeg;*.bmp;*.tiff;*.png;*.htm;*.html;*.xml";
        /// <summary>
        /// Save filters that SalvaAllegato picks from the client's fileType; FILTROALL is its
        /// fallback for any other type.
        /// </summary>
        private const string FILTROPDF = "File PDF (*.pdf)|*.pdf|Tutti i file (*.*)|*.*";
        private const string FILTROPNG = "File PNG (*.png)|*.png|Tutti i file (*.*)|*.*";
        private const string FILTROJPG = "File JPG (*.jpg)|*.jpg;*.jpeg|Tutti i file (*.*)|*.*";
        private const string FILTROALL = "Tutti i file (*.*)|*.*";

        /// <summary>
        /// Binds the ANSI entry point OpenPrinterA; hPrinter receives the spooler handle that the
        /// other winspool calls take and that ClosePrinter releases.
        /// </summary>
        [DllImport("winspool.drv", EntryPoint = "OpenPrinterA", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool OpenPrinter([MarshalAs(UnmanagedType.LPStr)] string szPrinter, out IntPtr hPrinter, IntPtr pd);

        [DllImport("winspool.drv", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool ClosePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", EntryPoint = "StartDocPrinterA", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool StartDocPrinter(IntPtr hPrinter, Int32 level,[In, MarshalAs(UnmanagedType.LPStruct)] DOCINFOA di);

        [DllImport("winspool.drv", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool EndDocPrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool StartPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool EndPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool WritePrinter(IntPtr hPrinter, IntPtr pBytes, Int32 dwCount, out Int32 dwWritten);

        /// <summary>
        /// Sequential layout that mirrors the Win32 DOC_INFO_1 structure StartDocPrinter expects at
        /// level 1, with each field marshalled as an ANSI string pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class DOCINFOA
        {
            [MarshalAs(UnmanagedType.LPStr)]
            public string pDocName;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pOutputFile;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pDataType;
        }

        /// <summary>
        /// size is in/out: it passes the buffer capacity in characters and returns the length the
        /// call wrote or needs.
        /// </summary>
        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool
           GetDefaultPrinter(StringBuilder pszBuffer, ref int size);

        #endregion

        #region List of Printers
        /// <summary>
        /// 
        /// Returns a list of short information about available printers on this host.
        /// 
        /// </summary>
        /// <returns></returns>

        public string GetElencoCodeDiStampaBreve()
        {
            try
            {
                // Queue names come back sorted from Stampa and are sent as a JSON array of
                // strings.
                List<string> l = Stampa.ElencoCodeDiStampaBreve();
                return JsonConvert.SerializeObject(l);
            }
            catch (Exception e)
            {
                // The message text returned by sendErrorToClient is discarded here; only the 500
                // status and JSON content type it sets reach the response, and the method returns
                // null.
                sendErrorToClient(e.Message, HttpStatusCode.InternalServerError);
                return null;
            }
        }

        /// <summary>
        /// 
        /// Returns a list of complete information about printer codes
        /// 
        /// </summary>
        /// <returns></returns>
        public string GetElencoCodeDiStampaEsteso()
        {
            try
            {
                // One NextPrinter is built from each queue on the local print server, in
                // enumeration order with no sorting.
                List<NextPrinter> info = Stampa.ElencoCodeDiStampaEsteso();
                return JsonConvert.SerializeObject(info);
            }
            catch (Exception e)
            {
                sendErrorToClient(e.Message, HttpStatusCode.InternalServerError);
                return null;
            }
        }

        /// <summary>
        /// 
        /// Returns a list of short information about available printers on this host.
        /// 
        /// </summary>
        /// <returns></returns>

        public string GetElencoStampantiBreve()
        {
            try
            {
                // Names come from PrinterSettings.InstalledPrinters rather than from the print
                // server, and they are not sorted.
                return JsonConvert.SerializeObject( Stampa.ElencoStampantiBreve());
            }
            catch (Exception e)
            {
                sendErrorToClient(e.Message, HttpStatusCode.InternalServerError);
                return null;
            }
        }

        /// <summary>
        /// 
        /// Returns a list of complete information about available printers on this host.
        /// 
        /// </summary>
        /// <returns></returns>
        public string GetElencoStampantiEsteso()
        {
            try
            {
                // Each entry opens a PrinterSettings for the printer, so the driver is queried for
                // default flag, validity, colour, duplex and copy limit.
                return JsonConvert.SerializeObject(Stampa.ElencoStampantiEsteso());
            }
            catch(Exception e)
            {
                sendErrorToClient(e.Message, HttpStatusCode.InternalServerError);
                return null;
            }
        }
        

        /// <summary>
        /// 
        /// Returns a json containing info about the requested printer
        /// 
        /// </summary>
        /// <param name="nomeStampante"></param>
        /// <returns></returns>
        
        public string GetStampante(string nomeStampante)
        {
           
            try
            {
                // Any exception, including one from a printer name that has no queue, is reported
                // as 404 with the message as the body.
                return JsonConvert.SerializeObject(Stampa.GetPrintQueue(nomeStampante));
            } 
            catch(Exception e)
            {
                return sendErrorToClient(e.Message, HttpStatusCode.NotFound);
            }
        }

        public string GetStampanteDefault()
        {
            try
            {
                // Uses the static default-queue lookup of LocalPrintServer, not the shared server
                // instance in Stampa.
                NextPrinter printer = Stampa.GetDefaultQueue();
                return JsonConvert.SerializeObject(printer);
            } 
            catch(Exception e)
            {
                return sendErrorToClient(e.Message, HttpStatusCode.NotFound);
            }
        }


        public string GetPaperSources(string nomeStampante)
        {
            try
            {
                // Json.NET serializes each PaperSource through its public properties, such as its
                // name and kind.
                List<PaperSource> sources = Stampa.GetPaperSources(nomeStampante);
                return JsonConvert.SerializeObject(sources);
            }
            catch (Exception e)
            {
                return sendErrorToClient(e.Message, HttpStatusCode.NotFound);
            }

        }

        public string GetPaperSizes(string nomeStampante)
        {
            try
            {
                List<PaperSize> PaperSizes = Stampa.GetPaperSizes(nomeStampante);
                return JsonConvert.SerializeObject(PaperSizes);
            }
            catch (Exception e)
            {
                return sendErrorToClient(e.Message, HttpStatusCode.NotFound);
            }

        }
        #endregion
        #region Scanner API

        public Stream AllegaDaScanner()
        {
            try
            {
                byte[] bytes = Scanner.Scan();
                // If the user cancels, null is returned with no error status, as for the file
                // dialogs.
                if (bytes == null)
                    return null;
                // The scanned bytes are wrapped unchanged and always labelled image/png.
                MemoryStream stream = new MemoryStream(bytes);
                WebOperationContext.Current.OutgoingResponse.ContentType = "image/png";
                return stream;
            } catch (Exception e)
            {
                sendErrorToClient(e.Message, System.Net.HttpStatusCode.InternalServerError);
                return null;
            }

        }
        #endregion

        #region Print API
        /// <summary>
        /// header holds the JSON job description and testo the content handed to the print process.
        /// </summary>
        public string DoStampa(string header, string testo)
        {
            try
            {
                /* parse the job parameter to obtain all information needed to send the job to the selected printer */
                NextPrintJob job = JsonConvert.DeserializeObject<NextPrintJob>(header);
                // Stampa.DoStampa only starts a worker thread and returns, so the "ok" below means
                // the job was handed off, not that it printed; errors raised inside that thread
                // never reach this catch.
                Stampa.DoStampa(job, testo);
                // The body is the JSON-encoded string, so the client receives the quoted text "ok"
                // with a text/plain content type.
                WebOperationContext.Current.OutgoingResponse.ContentType = "text/plain";
                return JsonConvert.SerializeObject("ok");
            }
            catch(Exception e)
            {
                return sendErrorToClient(e.Message, System.Net.HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// The body is multipart form data; each setting is read by its part name and the PDF
        /// arrives base64-encoded in the "file" part.
        /// </summary>
        public string DoStampaPdf(Stream input)
        {
            try
            {

                MultipartParser p = new MultipartParser(input);
                List<MyContent> cl = p.MyContents;
                string jobName = cl.Find(x => x.PropertyName == "jobName").StringData;
                string printerName = cl.Find(x => x.PropertyName == "printerName").StringData;
                string tray = cl.Find(x => x.PropertyName == "tray").StringData;
                string orientation = cl.Find(x => x.PropertyName == "orientation").StringData;
                string paperSize =  cl.Find(x => x.PropertyName == "paperSize").StringData;
                string pdfBase64 = cl.Find(x => x.PropertyName == "file").StringData;

                // Drops a data-URL prefix: "data:application/pdf;base64,XYZ" becomes "XYZ"; with
                // no comma, IndexOf gives -1, the start index is 0 and the whole string is kept.
                pdfBase64 = pdfBase64.Substring(pdfBase64.IndexOf(",") + 1);

                // Invalid base64 throws a FormatException, which ends in the 500 reply.
                byte[] pdfBytes = Convert.FromBase64String(pdfBase64);

                // A failing queue lookup for printerName ends the request in the catch before the
                // PDF is loaded.
                NextPrinter printer = Stampa.GetPrintQueue(printerName);

                // The nested using blocks keep the stream open for as long as the Pdfium document
                // and its PrintDocument are in use, and dispose them in reverse order.
                using (MemoryStream ms = new MemoryStream())
                {
                    ms.Write(pdfBytes, 0, pdfBytes.Length);

                    using (PdfiumViewer.PdfDocument doc = PdfiumViewer.PdfDocument.Load(ms))
                    using (PrintDocument printDocument = doc.CreatePrintDocument())
                    {


                        // Landscape is chosen only for "verticale" with "A5"; "orizzontale" with
                        // "A5" prints portrait on "A4". Example: ("verticale","A5") gives
                        // landscape A5, ("orizzontale","A5") gives portrait A4, and any other pair
                        // prints portrait with paperSize unchanged.
                        bool isLandscape = orientation == "verticale" && paperSize == "A5";
                        if(orientation == "orizzontale" && paperSize == "A5")
                        {
                            paperSize = "A4";
                        }

                        // The printer name is set before the size and tray lists are read, because
                        // those collections describe the currently selected printer.
                        printDocument.PrinterSettings.PrinterName = printerName;
                        printDocument.PrinterSettings.DefaultPageSettings.Landscape = isLandscape;
                        printDocument.DefaultPageSettings.Landscape = isLandscape;


                        var paperSizes = printDocument.PrinterSettings.PaperSizes;
                        var paperSources = printDocument.PrinterSettings.PaperSources;

                        // Names must match exactly; with no match the printer's default size
                        // stays, and with several matches the last one wins because the loop does
                        // not break.
                        foreach (PaperSize ps in paperSizes)
                        {
                            if (ps.PaperName == paperSize)
                            {
                                printDocument.DefaultPageSettings.PaperSize = ps;
                            }
                        }

                        // Trays follow the same rule: exact SourceName match, last match wins,
                        // printer default if none matches.
                        foreach (PaperSource ps in paperSources)
                        {
                            if (ps.SourceName == tray)
                            {
                                printDocument.DefaultPageSettings.PaperSource = ps;
                            }
                        }

                        // StandardPrintController prints without the progress dialog that
                        // PrintDocument shows by default.
                        printDocument.PrintController = new StandardPrintController();

                        // Printing runs synchronously on the request thread, so "OK" is returned
                        // only after every page has been sent to the spooler.
                        printDocument.Print();

                        return JsonConvert.SerializeObject("OK");
                    }
                }
            }
            catch (Exception e)
            {
                return sendErrorToClient(e.Message, System.Net.HttpStatusCode.InternalServerError);
            }

        }

        /// <summary>
        /// header describes the job and testo is a JSON array of fields, each with its text, font
        /// and position on the page.
        /// </summary>
        public string DoStampaDpcm(string header, string testo)
        {

            try
            {
                /* parse the job parameter to obtain all information needed to send the job to the selected printer */
                NextPrintJob job = JsonConvert.DeserializeObject<NextPrintJob>(header);
                /* una pagina con i campi del modulo, ognuno nella sua posizione */
                List<CampoModulo> campi = JsonConvert.DeserializeObject<List<CampoModulo>>(testo);
                // The PrintDocument comes from ProcessoDiStampa for this job; this method only
                // adds the drawing of the fields.
                PrintDocument modulo = ProcessoDiStampa.CreaDocumento(job);
                // The handler never sets HasMorePages, so the layout prints as a single page with
                // every field drawn on it.
                modulo.PrintPage += (s, e) => campi.ForEach(campo => preparaDpcmField(e.Graphics, campo));
                // Unlike DoStampa, this print runs on the request thread, so drawing errors such
                // as an unknown font name reach the catch below.
                modulo.Print();

                WebOperationContext.Current.OutgoingResponse.ContentType = "text/plain";

                return JsonConvert.SerializeObject("ok");
            }
            catch (Exception e)
            {
                return sendErrorToClient(e.Message, System.Net.HttpStatusCode.InternalServerError);
            }
        }
        #endregion

        public string GetSysFonts()
        {
            try
            {
                // Collects the family name of every installed font; the list is sorted with the
                // default culture-aware string comparison.
                System.Drawing.Text.InstalledFontCollection fonts = new System.Drawing.Text.InstalledFontCollection();
                List<string> ls = new List<string>();

                foreach (FontFamily f in fonts.Families)
                {
                    ls.Add(f.Name);
                }

                ls.Sort();
                return JsonConvert.SerializeObject(ls);
            }catch(Exception e)
            {
                return sendErrorToClient(e.Message, HttpStatusCode.InternalServerError);
            }
        }


        #region Allegati Fisici
        /// <summary>
        /// Shows a file picker on the host machine and streams the chosen file back; on cancel it
        /// returns null without changing the status.
        /// </summary>
        public Stream ScaricaFile()
        {
            try
            {
                OpenFileDialog dlg = new OpenFileDialog
                {
                    CheckFileExists = true,
                    Filter = FILTROFILES,
                    Title = "Selezionare il file da scaricare"
                };
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    string fileName = dlg.FileName;
                    string fileN = dlg.SafeFileName;
                    // The extension is passed without its dot: "Report.PDF" gives "PDF", which
                    // maps to application/pdf.
                    string extens = Path.GetExtension(fileN).TrimStart('.');
                    // Headers must be set before the stream is returned, because WCF writes the
                    // response only after the method ends.
                    WebOperationContext.Current.OutgoingResponse.ContentType = FileExtensionToMime(extens);
                    WebOperationContext.Current.OutgoingResponse.Headers.Add("Content-disposition",
                        "attachment; filename=\"" + dlg.SafeFileName + "\"");

                    return File.OpenRead(fileName);
                }

                return null;
            }
            catch (Exception e)
            {
                sendErrorToClient(e.Message, HttpStatusCode.InternalServerError);
                return null;
            }

        }

        /// <summary>
        /// Receives a base64 file in multipart form data and lets the person at the host choose
        /// where to save it.
        /// </summary>
        public string SalvaAllegato(Stream input)
        {
            try
            {
                MultipartParser p = new MultipartParser(input);
                List<MyContent> cl = p.MyContents;
                string fileName = cl.Find(x => x.PropertyName == "fileName").StringData;
                string fileType = cl.Find(x => x.PropertyName == "fileType").StringData;
                string file = cl.Find(x => x.PropertyName == "file").StringData;

                // Same data-URL stripping as in DoStampaPdf: only the text after the first comma
                // is decoded.
                file = file.Substring(file.IndexOf(",") + 1);

                byte[] fileContent = Convert.FromBase64String(file);

                string extension = FILTROALL;

                // The match is case-sensitive, so "jpg" or "pdf" falls back to FILTROALL.
                switch (fileType)
                {
                    case "JPG":
                    case "JPEG":
                        extension = FILTROJPG;
                        break;
                    case "PNG":
                        extension = FILTROPNG;
                        break;
                    case "PDF":
                        extension = FILTROPDF;
                        break;

                }

                SaveFileDialog dlg = new SaveFileDialog
                {
                    Filter = extension,
                    FileName = fileName,
                    OverwritePrompt = true,
                    Title = "Salva l'allegato su disco (con nome)"
                };
                // A cancelled dialog writes nothing but still returns "OK".
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    Stream str;
                    // SaveFileDialog.OpenFile opens the chosen file for writing and truncates any
                    // existing content.
                    if ((str = dlg.OpenFile()) != null)
                    {
                        str.Write(fileContent, 0, fileContent.Length);
                        str.Close();
                    }
                }

                return JsonConvert.SerializeObject("OK");
            }catch(Exception e)
            {
                return sendErrorToClient(e.Message, HttpStatusCode.InternalServerError);
            }
        }


        /// <summary>
        /// Lets the user pick a file on the host, refuses executables, compresses the file into a
        /// fixed zip in the temp folder and streams that archive back.
        /// </summary>
        public Stream AllegaDaFileZip()
        {
            try
            {
                OpenFileDialog dlg = new OpenFileDialog
                {
                    CheckFileExists = true,
                    Filter = FILTROFILES,
                    Title = "Selezionare il file da allegare alla registrazione"
                };
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    /* Do not attach exe, bat and sys files */
                    string extension = Path.GetExtension(dlg.FileName).TrimStart('.');
                    // The check is case-insensitive: "setup.Exe" gives "EXE" and the request ends
                    // with 400 and no file.
                    switch (extension.ToUpper())
                    {
                        case "EXE":
                            sendErrorToClient("Impossibile associare un file eseguibile a un dato registrato in cartella!", System.Net.HttpStatusCode.BadRequest);
                            return null;
                        case "BAT":
                            sendErrorToClient("Impossibile associare un file BAT a un dato registrato in cartella!", System.Net.HttpStatusCode.BadRequest);
                            return null;
                        case "SYS":
                            sendErrorToClient("Impossibile associare un file SYS a un dato registrato in cartella!", System.Net.HttpStatusCode.BadRequest);
                            return null;
                        default:
                            break;
                    }
                    
                    // Creation failures are reported with the folder path in the message and a 500
                    // status.
                    if(!Directory.Exists(Globs.AppDataPath + "temp" ))
                    {
                        try
                        {
                            Directory.CreateDirectory(Globs.AppDataPath + "temp");
                        } 
                        catch(Exception e)
                        {
                            sendErrorToClient("Attenzione. Impossibile creare la cartella " + Globs.AppDataPath + "temp" +  "<br>Errore: " + e.Message, System.Net.HttpStatusCode.InternalServerError);
                            return null;
                        }
                    }

                    // Every call reuses the same archive name, so each request replaces the
                    // previous archive.
                    string OutFileName = Globs.AppDataPath + "\\temp\\allegato.zip";

                    /* Compress the file into allegato.zip in the temp folder */
                    try
                    {
                        // The old archive is removed first so compression writes a new file and
                        // does not add to earlier content.
                        if(File.Exists(OutFileName))
                            File.Delete(OutFileName);

                        IonicZip.CompressFile(dlg.FileName, OutFileName, String.Empty);
 
                    } catch(Exception e)
                    {
                        sendErrorToClient("Impossibile comprimere l'allegato per memorizzarlo nell'archivio:\nErrore: " + e.Message, System.Net.HttpStatusCode.InternalServerError);
                        return null;
                    }
                    // The download keeps the original file name and the MIME type of the original
                    // extension, although the body is the zip archive.
                    WebOperationContext.Current.OutgoingResponse.Headers.Add("Content-Disposition", 
                        "attachment; filename=\"" + Path.GetFileName(dlg.FileName) + "\"");
                    WebOperationContext.Current.OutgoingResponse.ContentType = FileExtensionToMime(extension);
                    
                    return File.OpenRead(OutFileName);

                }
                return null;
            }
            catch (Exception e)
            {
                sendErrorToClient(e.Message, HttpStatusCode.InternalServerError);
                return null;
            }
        }


        /// <summary>
        /// Same flow as AllegaDaFileZip without the extension block and without compression: the
        /// chosen file is streamed as it is.
        /// </summary>
        public Stream AllegaDaFile()
        {
            try
            {
                OpenFileDialog dlg = new OpenFileDialog
                {
                    CheckFileExists = true,
                    Filter = FILTROFILES,
                    Title = "Selezionare il file da allegare alla registrazione"
                };
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    /* retrieve extension and content type from the file name */
                    string extens = Path.GetExtension(dlg.FileName).TrimStart('.');
                    WebOperationContext.Current.OutgoingResponse.Headers.Add("Content-Disposition",
                        "attachment; filename=\"" + Path.GetFileName(dlg.FileName) + "\"");
                    WebOperationContext.Current.OutgoingResponse.ContentType = FileExtensionToMime(extens);

                    return File.OpenRead(dlg.FileName);
                }
                return null;
            }
            catch (Exception e)
            {
                sendErrorToClient(e.Message, HttpStatusCode.InternalServerError);
                return null;
            }
        }

        #endregion

        /// <summary>
        /// Saves the config text as fileName.cfg under the Config folder; a null config is answered
        /// with 500.
        /// </summary>
        public string SalvaConfigurazione(string fileName, string config)
        {
            try
            {
                string settingspath = Globs.AppDataPath + "/Config/";
                if (config != null)
                {
                    // Parsing only checks that the text is valid JSON, since Json.NET throws on
                    // malformed input; the original string, not the parsed object, is what gets
                    // written.
                    object cfgObj = JsonConvert.DeserializeObject(config);
                    try
                    {
                        string cfgFile = settingspath + fileName + ".cfg";

                        // Rejects names that leave the Config folder: "../x" resolves to a path
                        // outside it and yields 400.
                        if (!IsInsideFolder(settingspath, cfgFile))
                        {
                            return sendErrorToClient("Impossibile salvare la configurazione " + fileName + ".cfg. Dati non validi",
                                HttpStatusCode.BadRequest);
                        }

                        if (!Directory.Exists(settingspath))
                        {
                            Directory.CreateDirectory(settingspath);
                        }
                        // Any existing file with this name is overwritten.
                        File.WriteAllText(cfgFile, config);
                        WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.OK;
                        // Success is an empty body with status 200.
                        return "";
                    } catch(Exception e)
                    {
                        string s = "Impossibile salvare la configurazione " + fileName + ".cfg<br>" + e.Message;
                        return sendErrorToClient(s, HttpStatusCode.InternalServerError);
                    }

                } else
                {
                    return sendErrorToClient("Impossibile salvare la configurazione. Dati non validi", 
                        HttpStatusCode.InternalServerError);
                }
            } catch(Exception e)
            {
                return sendErrorToClient(e.Message, HttpStatusCode.InternalServerError);
            }
            

        }

        /// <summary>
        /// Returns the raw contents of fileName.cfg from the Config folder.
        /// </summary>
        public string CaricaConfigurazione(string fileName)
        {
            string settingspath = Globs.AppDataPath + "/Config/";
            string fn = settingspath + fileName + ".cfg";

            /* Se il file non può essere letto, ritorna una configurazione vuota */
            try
            {
                // A name that resolves outside the Config folder is answered with 404, the same as
                // a missing file.
                if (!IsInsideFolder(settingspath, fn))
                {
                    return sendErrorToClient("Il file di configurazione " + fileName + " non è stato trovato",
                        HttpStatusCode.NotFound);
                }

                string config = File.ReadAllText(fn);
                return config;
            }
            catch (IOException)
            {
                // IOException includes file-not-found and directory-not-found, so a missing file
                // yields the empty configuration "{}" rather than an error.
                return "{}";
            }
            catch(Exception e)
            {
                // Any other failure, for example an access error or an invalid path, is reported
                // as 404 with its message.
                return sendErrorToClient("Il file di configurazione " + fileName + " non è stato trovato<BR>" + e.Message, 
                    HttpStatusCode.NotFound);
            }
        }

        /// <summary>
        /// Resolves both paths to absolute form, which also folds "/" and ".." segments, then
        /// compares prefixes without regard to case.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            string root = Path.GetFullPath(baseFolder);
            // The trailing separator stops sibling folders from matching: root "C:\App\Config\" is
            // not a prefix of "C:\App\Config2\a.cfg".
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Sets the JSON content type and the HTTP status on the current response, then returns
        /// the message as JSON so callers can "return sendErrorToClient(...)". CRLF pairs are
        /// removed from the message first, so a multi-line exception text becomes a single line.
        /// </summary>
        private string sendErrorToClient(string message, System.Net.HttpStatusCode status)
        {
            OutgoingWebResponseContext response = WebOperationContext.Current.OutgoingResponse;
            response.ContentType = "application/json";
            response.StatusCode = status;
            return JsonConvert.SerializeObject(message.Replace("\r\n",""));

        }


        /// <summary>
        /// Maps an extension given without its leading dot to a MIME type, ignoring case; ".pdf" or
        /// an empty extension falls to application/octet-stream.
        /// </summary>
        private string FileExtensionToMime(String fileExtension)
        {
            string mime = "";

            switch(fileExtension.ToUpper())
            {
                case "CSV":
                    mime = "text/csv"; break;
                case "DOC":
                    mime = "application/msword"; break;

                case "DOCX":
                    mime = "application/vnd.openxmlformats-officedocument.wordprocessingml.document"; break;
                case "HTM":
                case "HTML":
                    mime = "text/html"; break;
                case "JPG":
                case "JPEG":
                    mime = "image/jpeg"; break;
                case "ODP":
                    mime = "application/vnd.oasis.opendocument.presentation"; break;
                case "ODS":
                    mime = "application/vnd.oasis.opendocument.spreadsheet"; break;
                case "ODT":
                    mime = "application/vnd.oasis.opendocument.text"; break;
                case "PDF":
                    mime = "application/pdf"; break;
                case "PNG":
                    mime = "image/png"; break;
                case "PPT":
                    mime = "application/vnd.ms-powerpoint"; break;
                case "PPTX":
                    mime = "application/vnd.openxmlformats-officedocument.presentationml.presentation"; break;
                case "TIFF":
                    mime = "image/tiff"; break;
                case "TXT":
                    mime = "text/plain"; break;
                case "XLS":
                    mime = "application/vnd.ms-excel"; break;
                case "XLSX":
                    mime = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet"; break;
                case "ZIP":
                    mime = "application/zip"; break;
                default:
                    mime = "application/octet-stream"; break;
            }

            return mime;

        }

        /// <summary>
        /// Builds a point-sized font from a family name and a style string.
        /// </summary>
        private Font CreateFont(string name, int dim, string stile)
        {

            // Json.NET-supplied names go straight to FontFamily, which throws ArgumentException
            // for a family that is not installed.
            var fontS = new FontFamily(name);

            // Each flag only checks whether the capital letter occurs anywhere: "BI" gives bold
            // and italic, while lowercase "b" is ignored.
            bool isBold      = stile.LastIndexOf('B') >= 0;
            bool isItalic    = stile.LastIndexOf('I') >= 0;
            bool isUnderline = stile.LastIndexOf('U') >= 0;
            bool isStrikeout = stile.LastIndexOf('S') >= 0;

            FontStyle stil = FontStyle.Regular;
            if (isBold) stil |= FontStyle.Bold;
            if (isItalic) stil |= FontStyle.Italic;
            if (isUnderline) stil |= FontStyle.Underline;
            if (isStrikeout) stil |= FontStyle.Strikeout;

            return new Font(
                      fontS,
                      dim,
                      stil,
                      GraphicsUnit.Point);
        }

        /// <summary>
        /// Draws one field's text at its x/y position in the page units of the printer Graphics, in
        /// the black default brush and the field's font.
        /// </summary>
        private void preparaDpcmField(Graphics gr, CampoModulo campo)
        {
           gr.DrawString(campo.testo, 
               CreateFont(campo.tipofont, campo.dimfont, campo.stilefont),
               defaultBrush, campo.posizionex, campo.posizioney);
        }
    }

    static class Stampa
    {
        /// <summary>
        /// Created once by the static constructor and shared by every queue lookup in this class.
        /// </summary>
        private static LocalPrintServer server;
        
        static Stampa()
        {
            server = new LocalPrintServer();
        }

        public static List<string> ElencoCodeDiStampaBreve()
        {
            var queueCollection = server.GetPrintQueues();
            List<string> printers = new List<string>();
            foreach (var pq in queueCollection)
            {
                printers.Add(pq.Name);
            }
            // Sorting uses the default culture-aware string comparison.
            printers.Sort();
            return printers;
        }

        public static List<NextPrinter> ElencoCodeDiStampaEsteso()
        {
            var queueCollection = server.GetPrintQueues();
            List<NextPrinter> printers = new List<NextPrinter>();
            foreach (var pq in queueCollection)
            {
                printers.Add(new NextPrinter(pq));
            }
            return printers;
        }

        public static List<Settings> ElencoStampantiBreve()
        {
            List<Settings> stampanti = new List<Settings>();
            // InstalledPrinters gives printer names only; no driver query is made per printer.
            foreach (string nome in PrinterSettings.InstalledPrinters)
            {
                stampanti.Add(new Settings { name = nome });
            }
            return stampanti;
        }

        public static List<Settings> ElencoStampantiEsteso()
        {
            List<Settings> stampanti = new List<Settings>();
            foreach (string nome in PrinterSettings.InstalledPrinters)
            {
                PrinterSettings ps = new PrinterSettings { PrinterName = nome };
                stampanti.Add(new Settings
                {
                    name = nome,
                    isDefault = ps.IsDefaultPrinter,
                    isValid = ps.IsValid,
                    supportsColor = ps.SupportsColor,
                    canDuplex = ps.CanDuplex,
                    maximumCopies = ps.MaximumCopies
                });
            }
            return stampanti;
        }

        public static NextPrinter GetDefaultQueue()
        {
            PrintQueue defaultQueue = LocalPrintServer.GetDefaultPrintQueue();

            return new NextPrinter(defaultQueue);

        }
        /// <summary>
        /// Fills the caller's object with the server's name and its default spool directory.
        /// </summary>
        public static void GetServerInfo(NextPrintInfo info)
        {
            info.spoolDir = server.DefaultSpoolDirectory;
            info.name = server.Name; 
        }

        public static NextPrinter GetPrintQueue(string printerName)
        {
            return new NextPrinter(server.GetPrintQueue(printerName));
        }

        /// <summary>
        /// Returns through out parameters the queue's default ticket and the capabilities the
        /// driver reports for it.
        /// </summary>
        public static void GetPrinterCapabilities(string printerName, out System.Printing.PrintTicket printTicket, out System.Printing.PrintCapabilities printCapabilities)
        {
            PrintQueue printQueue = server.GetPrintQueue(printerName);
            printTicket = printQueue.DefaultPrintTicket;
            printCapabilities = printQueue.GetPrintCapabilities();
           
        }

        public static List<PaperSource> GetPaperSources(string printerName)
        {
            List<PaperSource> res = new List<PaperSource>();
            // A PrintDocument is created only to reach the PrinterSettings of the named printer
            // and its list of trays.
            PrintDocument doc = new PrintDocument();
            doc.PrinterSettings.PrinterName = printerName;
            foreach (PaperSource source in doc.PrinterSettings.PaperSources)
            {
                res.Add(source);
            }
            return res;
        }

        public static List<PaperSize> GetPaperSizes(string printerName)
        {
            List<PaperSize> res = new List<PaperSize>();
            PrintDocument doc = new PrintDocument();
            doc.PrinterSettings.PrinterName = printerName;

            // The sizes are copied into a plain list so they can be serialized to JSON.
            foreach(PaperSize size in doc.PrinterSettings.PaperSizes)
            {
                res.Add(size);
            }
            return res;
        }

        /// <summary>
        /// Starts one foreground thread per job and returns at once; the thread runs
        /// ProcessoDiStampa.ThreadProc, and its exceptions do not reach the caller.
        /// </summary>
        public static void DoStampa(NextPrintJob job, string buffer)
        {
            ProcessoDiStampa processo = new ProcessoDiStampa(job, buffer);
            Thread wt = new Thread(new ThreadStart(processo.ThreadProc));
            wt.Start();
        }
    }
}
