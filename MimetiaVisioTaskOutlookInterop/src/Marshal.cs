using System;
using System.Runtime.InteropServices;

namespace Mimetia.VisioTask.OutlookInterop
{
	/// <summary>
	/// Marshal.GetActiveObject left .NET with .NET 5. This gives OutlookWrapper the same call, made
	/// the way the framework made it: the ProgID's CLSID from ole32, then oleaut32's
	/// GetActiveObject on the running object table. A failure HRESULT (MK_E_UNAVAILABLE when
	/// nothing is registered as running) comes back as a COMException with that ErrorCode.
	/// Declared in this namespace, it is found before System.Runtime.InteropServices.Marshal.
	/// </summary>
	internal static class Marshal
	{
		[DllImport("ole32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
		private static extern void CLSIDFromProgID(string progId, out Guid clsid);

		[DllImport("oleaut32.dll", PreserveSig = false)]
		private static extern void GetActiveObject(ref Guid clsid, IntPtr reserved, [MarshalAs(UnmanagedType.IUnknown)] out object activeObject);

		public static object GetActiveObject(string progId)
		{
			Guid clsid;
			object activeObject;

			CLSIDFromProgID(progId, out clsid);
			GetActiveObject(ref clsid, IntPtr.Zero, out activeObject);
			return activeObject;
		}
	}
}
