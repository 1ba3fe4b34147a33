/*
 * Declares the COM interop types needed to call the WIA common dialog's ShowAcquireImage from
 * managed code, as embedded interop types identified by GUID.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace WIA
{
	/// <summary>
	/// ComImport with TypeIdentifier makes this local declaration count as the COM interface with
	/// the same GUID, so its GUID, DispId and signature must match that type.
	/// </summary>
	[Guid("B4760F13-D9F3-4DF8-94B5-D225F86EE9A1")]
	[TypeIdentifier]
	[ComImport]
	public interface ICommonDialog
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(2)]
		[return: MarshalAs(UnmanagedType.Interface)]
		ImageFile ShowAcquireImage([In] WiaDeviceType DeviceType = WiaDeviceType.UnspecifiedDeviceType, [In] WiaImageIntent Intent = WiaImageIntent.UnspecifiedIntent, [In] WiaImageBias Bias = WiaImageBias.MaximizeQuality, [In][MarshalAs(UnmanagedType.BStr)] string FormatID = "{00000000-0000-0000-0000-000000000000}", [In] bool AlwaysSelectDevice = false, [In] bool UseCommonUI = true, [In] bool CancelError = false);
	}

	[Guid("E1FCB780-C848-4076-9637-7609156F47A2")]
	[TypeIdentifier("94a0e92d-43c0-494e-ac29-fd45948a5221", "WIA.WiaDeviceType")]
	public enum WiaDeviceType
	{
		UnspecifiedDeviceType,
		ScannerDeviceType,
		CameraDeviceType,
		VideoDeviceType
	}

	[Guid("19E509B8-519E-48DE-90DC-D732144F7B9A")]
	[TypeIdentifier("94a0e92d-43c0-494e-ac29-fd45948a5221", "WIA.WiaImageBias")]
	public enum WiaImageBias
	{
		MinimizeSize = 65536,
		MaximizeQuality = 131072
	}

	[Guid("6165F914-C665-442C-B90B-D73DE216BE77")]
	[TypeIdentifier("94a0e92d-43c0-494e-ac29-fd45948a5221", "WIA.WiaImageIntent")]
	public enum WiaImageIntent
	{
		UnspecifiedIntent,
		ColorIntent,
		GrayscaleIntent,
		/// <summary>
		/// Set to 4 explicitly instead of the next value, 3; enum values are passed to COM as they
		/// are, so none may be renumbered.
		/// </summary>
		TextIntent = 4
	}

}
