/*
 * Creates a COM object by its class ID, first through the licensed creation path with a runtime
 * license key, falling back to plain activation when that path fails. GetLicensedObject asks ole32
 * for the class's IClassFactory2 factory, calls CreateInstanceLic with the key and returns the
 * resulting IUnknown object; the nested interface and enum only declare that interop call.
 */
using System;
using System.Runtime.InteropServices;

namespace Obnevio.ImportAgent.Library
{
	public sealed class LicensedCOMBuilder
	{
		#region Externaldeclarations
		//Method to create COM object with a runtime license key

		public static Guid IID_IUnknown = new Guid("{00000000-0000-0000-C000-000000000046}");
		public static Guid IID_IBPProcessEx = new Guid("B5B079BA-B0A8-49A1-8A1A-76214BF037A6");
		public static Guid IID_IClassFactory = new Guid("{00000001-0000-0000-C000-000000000046}");

		public static object GetLicensedObject(Guid requestedobject)
		{
			Guid basefactory = typeof(LicensedCOMBuilder.IClassFactory2).GUID;
			object returnobject;
			string key = "<COM_LICENSE_KEY>";

			System.Runtime.InteropServices.RegistrationServices regsvcs = new RegistrationServices();

			try
			{
				// CLSCTX_ALL is 0x1|0x4|0x10|0x2 = 0x17, allowing in-process, local and remote
				// servers and in-process handlers. Because PreserveSig is false, a failing HRESULT
				// is thrown as an exception, and a null factory makes the next call throw; both
				// reach the fallback.
				IClassFactory2 factory = CoGetClassObject(requestedobject, CLSCTX.CLSCTX_ALL, (IntPtr)0, basefactory) as IClassFactory2;
				// IID_IUnknown is passed by ref, which needs a variable rather than a value, so
				// the IID is held in a field.
				factory.CreateInstanceLic(null, null, ref IID_IUnknown, key, out returnobject);
			}
			catch (Exception ex)
			{
				// Creates the object without any license key, through the type registered for the
				// CLSID.
				return Activator.CreateInstance(System.Type.GetTypeFromCLSID(requestedobject));
			}

			return returnobject;
		}

		[DllImport("ole32.dll", ExactSpelling = true, CharSet = CharSet.Unicode, PreserveSig = false)]
		[return: MarshalAs(UnmanagedType.Interface)]
		private static extern object CoGetClassObject(
			[In, MarshalAs(UnmanagedType.LPStruct)] Guid rclsid,
			CLSCTX dwClsContext,
			IntPtr pServerInfo,
			[In, MarshalAs(UnmanagedType.LPStruct)] Guid riid);

		/// <summary>
		/// Methods must stay in this order, since COM calls by vtable slot and IClassFactory2
		/// begins with the IClassFactory methods CreateInstance and LockServer.
		/// </summary>
		[ComImport]
		[Guid("B196B28F-BAB4-101A-B69C-00AA00341D07")]
		[System.Runtime.InteropServices.InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		private interface IClassFactory2
		{
			void CreateInstance([In, MarshalAs(UnmanagedType.Interface)] object unused, [In] ref Guid refiid, [Out, MarshalAs(UnmanagedType.LPArray)] object[] ppunk);
			void LockServer(int fLock);
			void GetLicInfo([Out] IntPtr licInfo);

			void RequestLicKey([In, MarshalAs(UnmanagedType.U4)] int dwReserved,
				[Out, MarshalAs(UnmanagedType.LPArray)] string[] pBstrKey);

			void CreateInstanceLic([In, MarshalAs(UnmanagedType.Interface)] object pUnkOuter,
				[In, MarshalAs(UnmanagedType.Interface)] object pUnkReserved,
				[In] ref Guid riid,
				[In, MarshalAs(UnmanagedType.BStr)] string bstrKey,
				[MarshalAs(UnmanagedType.Interface)] out object ppVal);
		}

		/// <summary>
		/// Values follow the Win32 CLSCTX flags, combined bitwise in the composite members at the
		/// end.
		/// </summary>
		private enum CLSCTX : uint
		{
			CLSCTX_INPROC_SERVER = 1,
			CLSCTX_INPROC_HANDLER = 2,
			CLSCTX_LOCAL_SERVER = 4,
			CLSCTX_INPROC_SERVER16 = 8,
			CLSCTX_REMOTE_SERVER = 0x10,
			CLSCTX_INPROC_HANDLER16 = 0x20,
			CLSCTX_RESERVED1 = 0x40,
			CLSCTX_RESERVED2 = 0x80,
			CLSCTX_RESERVED3 = 0x100,
			CLSCTX_RESERVED4 = 0x200,
			CLSCTX_NO_CODE_DOWNLOAD = 0x400,
			CLSCTX_RESERVED5 = 0x800,
			CLSCTX_NO_CUSTOM_MARSHAL = 0x1000,
			CLSCTX_ENABLE_CODE_DOWNLOAD = 0x2000,
			CLSCTX_NO_FAILURE_LOG = 0x4000,
			CLSCTX_DISABLE_AAA = 0x8000,
			CLSCTX_ENABLE_AAA = 0x10000,
			CLSCTX_FROM_DEFAULT_CONTEXT = 0x20000,
			CLSCTX_INPROC = CLSCTX_INPROC_HANDLER | CLSCTX_INPROC_SERVER,
			CLSCTX_SERVER = CLSCTX_INPROC_SERVER | CLSCTX_LOCAL_SERVER | CLSCTX_REMOTE_SERVER,
			CLSCTX_ALL = CLSCTX_SERVER | CLSCTX_INPROC_HANDLER
		}
	}
	#endregion
}
