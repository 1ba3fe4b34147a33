using System;
using System.Linq;
using WIA;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace NextHostSrv
{
    internal static class Scanner
    {
        /// <summary>
        /// Compared as strings against ImageFile.FormatID, so the exact text, including upper case
        /// and braces, matters.
        /// </summary>
        private abstract class EnvFormatID
        {
            public const string wiaFormatBMP = "{B96B3CAB-0728-11D3-9D7B-0000F81EF32E}";
            public const string wiaFormatGIF = "{B96B3CB0-0728-11D3-9D7B-0000F81EF32E}";
            public const string wiaFormatJPEG = "{B96B3CAE-0728-11D3-9D7B-0000F81EF32E}";
            public const string wiaFormatPNG = "{B96B3CAF-0728-11D3-9D7B-0000F81EF32E}";
            public const string wiaFormatTIFF = "{B96B3CB1-0728-11D3-9D7B-0000F81EF32E}";
        }
        /// <summary>
        /// Private nested types: callers outside Scanner can catch these only as
        /// ApplicationException or Exception.
        /// </summary>
        private class ScannerException : ApplicationException
        {
            public ScannerException() { }
            public ScannerException(string message) : base(message) { }
            public ScannerException(string message, System.Exception innerException) : base(message, innerException) { }

        }
        private class ScannerNotFoundException : ScannerException
        {
            public ScannerNotFoundException() : base("Errore: scanner non trovato. Controllare se lo scanner è connesso") { }
        }
        /// <summary>
        /// Converte un'immagine BMP in formato PNG
        /// </summary>
        /// <param name="bmpImageFile">The source BMP ImageFile</param>
        /// <returns>PNG Image as a byte[]</returns>
        public static byte[] ConvertBmpToPngImageFile(WIA.ImageFile bmpImageFile)
        {
            // convert WIA.ImageFile to byte[]
            byte[] rawBmpImageData = bmpImageFile.FileData.get_BinaryData();
            // convert WIA.ImageFile to System.Drawing.Bitmap
            using (var ms = new MemoryStream(rawBmpImageData))
            using (var rawBmp = new System.Drawing.Bitmap(ms))
            {
                // convert System.Drawing.Bitmap to byte[] (in PNG format)
                using (var pngStream = new MemoryStream())
                {
                    //converti in PNG
                    rawBmp.Save(pngStream, ImageFormat.Png);
                    // GDI+ decodes any format it supports, not only BMP. The source stream stays
                    // open as long as the Bitmap, which reads from it.
                    return pngStream.ToArray();
                }
            }
        }
        /// <summary>
        /// Web Service Scan Method
        /// </summary>
        /// <returns>PNG Image as a byte[], or null if the user cancels</returns>
        public static byte[] Scan()
        {
            try
            {
                // The dialog blocks until acquisition ends. PNG is requested, but the device may
                // return another format, handled below. The flags: no forced device choice, the
                // device's own UI, no error on cancel: a cancelled dialog returns null.
                var ws = new CommonDialog();
                //Finestra di dialogo per la scansione
                var bmpImageFile = ws.ShowAcquireImage(WiaDeviceType.ScannerDeviceType, WiaImageIntent.UnspecifiedIntent, WiaImageBias.MinimizeSize, EnvFormatID.wiaFormatPNG, false, false, false);
                if (bmpImageFile == null)
                    return null;

                // Ordinal comparison; any other format, or the PNG GUID in different case, goes
                // through conversion.
                if (bmpImageFile.FormatID != EnvFormatID.wiaFormatPNG)
                    return ConvertBmpToPngImageFile(bmpImageFile);
                else
                    return bmpImageFile.FileData.get_BinaryData();
            }
            catch (COMException ex)
            {
                // This HRESULT alone becomes ScannerNotFoundException. Other COM errors keep the
                // original as inner exception, and non-COM exceptions pass through unwrapped.
                if (ex.ErrorCode == -2145320939)
                {
                    throw new ScannerNotFoundException();
                }
                else
                {
                    throw new ScannerException("COM Exception", ex);
                }
            }
        }
    }
}
