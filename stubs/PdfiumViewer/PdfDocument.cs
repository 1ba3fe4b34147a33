// Sostituto di PdfiumViewer (non servito dal registro NuGet qui): carica il PDF con PDFium
// (bblanchon.PDFium.Linux) e lo stampa disegnando ogni pagina come immagine sulla pagina stampata.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Runtime.InteropServices;

namespace PdfiumViewer
{
    /// <summary>
    /// This stub offers only Load from a stream, CreatePrintDocument and Dispose, while
    /// PdfiumViewer's PdfDocument also exposes members such as PageCount and Render.
    /// </summary>
    public class PdfDocument : IDisposable
    {
        [DllImport("pdfium")]
        private static extern void FPDF_InitLibrary();

        [DllImport("pdfium")]
        private static extern IntPtr FPDF_LoadMemDocument(IntPtr data_buf, int size, string password);

        [DllImport("pdfium")]
        private static extern void FPDF_CloseDocument(IntPtr document);

        [DllImport("pdfium")]
        private static extern int FPDF_GetPageCount(IntPtr document);

        [DllImport("pdfium")]
        private static extern IntPtr FPDF_LoadPage(IntPtr document, int page_index);

        [DllImport("pdfium")]
        private static extern void FPDF_ClosePage(IntPtr page);

        [DllImport("pdfium")]
        private static extern IntPtr FPDFBitmap_CreateEx(int width, int height, int format, IntPtr first_scan, int stride);

        [DllImport("pdfium")]
        private static extern void FPDFBitmap_FillRect(IntPtr bitmap, int left, int top, int width, int height, uint color);

        [DllImport("pdfium")]
        private static extern void FPDFBitmap_Destroy(IntPtr bitmap);

        [DllImport("pdfium")]
        private static extern void FPDF_RenderPageBitmap(IntPtr bitmap, IntPtr page, int start_x, int start_y, int size_x, int size_y, int rotate, int flags);

        private const int FPDFBitmap_BGRA = 4;
        private const int FPDF_PRINTING = 0x800;
        private const int DPI = 200;

        private IntPtr documento;
        private GCHandle dati;

        static PdfDocument()
        {
            FPDF_InitLibrary();
        }

        public static PdfDocument Load(Stream stream)
        {
            PdfDocument doc = new PdfDocument();
            MemoryStream ms = new MemoryStream();
            stream.Position = 0;
            stream.CopyTo(ms);
            // PDFium legge i dati per tutta la vita del documento: restano fissati in memoria.
            byte[] dati = ms.ToArray();
            doc.dati = GCHandle.Alloc(dati, GCHandleType.Pinned);
            doc.documento = FPDF_LoadMemDocument(doc.dati.AddrOfPinnedObject(), dati.Length, null);
            if (doc.documento == IntPtr.Zero)
            {
                doc.dati.Free();
                throw new IOException("PDF non valido");
            }
            return doc;
        }

        /// <summary>
        /// Chiude il documento PDFium e libera i dati fissati in memoria.
        /// </summary>
        public void Dispose()
        {
            FPDF_CloseDocument(documento);
            dati.Free();
        }

        public PrintDocument CreatePrintDocument()
        {
            int pagina = 0;
            PrintDocument stampa = new PrintDocument();
            stampa.BeginPrint += (s, e) => pagina = 0;
            stampa.PrintPage += (s, e) =>
            {
                // Bounds in centesimi di pollice: l'immagine ha la risoluzione DPI
                Rectangle area = e.PageBounds;
                using (Bitmap bmp = new Bitmap(area.Width * DPI / 100, area.Height * DPI / 100, PixelFormat.Format32bppArgb))
                {
                    BitmapData bd = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadWrite, bmp.PixelFormat);
                    IntPtr bitmap = FPDFBitmap_CreateEx(bmp.Width, bmp.Height, FPDFBitmap_BGRA, bd.Scan0, bd.Stride);
                    FPDFBitmap_FillRect(bitmap, 0, 0, bmp.Width, bmp.Height, 0xFFFFFFFF);
                    IntPtr page = FPDF_LoadPage(documento, pagina);
                    FPDF_RenderPageBitmap(bitmap, page, 0, 0, bmp.Width, bmp.Height, 0, FPDF_PRINTING);
                    FPDF_ClosePage(page);
                    FPDFBitmap_Destroy(bitmap);
                    bmp.UnlockBits(bd);
                    e.Graphics.DrawImage(bmp, area);
                }
                e.HasMorePages = ++pagina < FPDF_GetPageCount(documento);
            };
            return stampa;
        }
    }
}
