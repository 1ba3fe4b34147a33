// Sostituto dello scanner WIA (dispositivo assente qui): la "scansione" legge l'immagine indicata
// dalla variabile d'ambiente SCANNER_IMAGE e la restituisce in formato BMP, dopo che l'utente la
// conferma nella finestra del dispositivo ("Acquisizione dallo scanner").
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace WIA
{
	public class CommonDialog : ICommonDialog
	{
		private const string wiaFormatBMP = "{B96B3CAB-0728-11D3-9D7B-0000F81EF32E}";

		/// <summary>
		/// Senza immagine da leggere solleva l'errore WIA di dispositivo assente (0x80210015). Se
		/// l'utente annulla restituisce null, come WIA con CancelError falso (l'unico valore usato).
		/// </summary>
		public ImageFile ShowAcquireImage(WiaDeviceType DeviceType = WiaDeviceType.UnspecifiedDeviceType, WiaImageIntent Intent = WiaImageIntent.UnspecifiedIntent, WiaImageBias Bias = WiaImageBias.MaximizeQuality, string FormatID = "{00000000-0000-0000-0000-000000000000}", bool AlwaysSelectDevice = false, bool UseCommonUI = true, bool CancelError = false)
		{
			string immagine = Environment.GetEnvironmentVariable("SCANNER_IMAGE");
			if (string.IsNullOrEmpty(immagine) || !File.Exists(immagine))
				throw new COMException("Nessun dispositivo WIA", -2145320939);
			if (MessageBox.Show("Acquisire " + immagine + "?", "Acquisizione dallo scanner", MessageBoxButtons.OKCancel) != DialogResult.OK)
				return null;
			using (Bitmap bmp = new Bitmap(immagine))
			using (MemoryStream ms = new MemoryStream())
			{
				bmp.Save(ms, ImageFormat.Bmp);
				return new ImageFile { FormatID = wiaFormatBMP, FileData = new Vector(ms.ToArray()) };
			}
		}
	}

	public class ImageFile
	{
		public string FormatID { get; set; }
		public Vector FileData { get; set; }
	}

	public class Vector
	{
		private byte[] dati;

		public Vector(byte[] dati)
		{
			this.dati = dati;
		}

		public byte[] get_BinaryData()
		{
			return dati;
		}
	}
}
