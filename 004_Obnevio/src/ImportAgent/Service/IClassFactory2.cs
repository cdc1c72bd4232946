/*
 * Declares the COM licensing class factory interface for interop under its fixed IID, and the
 * license-information struct that GetLicInfo passes by reference.
 */
using System;
using System.Runtime.InteropServices;

namespace Obnevio.ImportAgent.Service
{
	[ComImport, Guid("B196B28F-BAB4-101A-B69C-00AA00341D07"),
		InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IClassFactory2
	{
		/// <summary>
		/// Keep this method order: an IUnknown-based interop interface maps methods to vtable slots
		/// by declaration order.
		/// </summary>
		[return: MarshalAs(UnmanagedType.Interface)]
		object CreateInstance([MarshalAs(UnmanagedType.IUnknown)] object unused, [MarshalAs(UnmanagedType.LPStruct)] Guid iid);
		void LockServer([MarshalAs(UnmanagedType.Bool)] bool fLock);

		void GetLicInfo(ref LicInfo pLicInfo);
		[return: MarshalAs(UnmanagedType.BStr)]
		string RequestLicKey(UInt32 reserved);
		[return: MarshalAs(UnmanagedType.Interface)]
		object CreateInstanceLic([MarshalAs(UnmanagedType.IUnknown)] object pUnkOuter, [MarshalAs(UnmanagedType.IUnknown)] object pUnkReserved, [MarshalAs(UnmanagedType.LPStruct)] Guid iid, [MarshalAs(UnmanagedType.BStr)] string bstrKey);
	}

	/// <summary>
	/// Fields stay in sequential layout, an int then two BOOLs marshalled as four-byte integers.
	/// </summary>
	public struct LicInfo
	{
		int cbLicInfo;
		[MarshalAs(UnmanagedType.Bool)]
		bool fRuntimeKeyAvail;
		[MarshalAs(UnmanagedType.Bool)]
		bool fLicVerified;
	}
}
