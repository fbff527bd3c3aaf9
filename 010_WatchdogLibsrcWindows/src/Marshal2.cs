using System;
using System.Runtime.InteropServices;

namespace WatchdogLib.src.Windows
{
    /// <summary>
    /// Marshal.GetActiveObject, which .NET Core dropped: the running COM object registered for a
    /// ProgID.
    /// </summary>
    public static class Marshal2
    {
        [DllImport("ole32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
        private static extern void CLSIDFromProgIDEx(string progId, out Guid clsid);

        [DllImport("oleaut32.dll", PreserveSig = false, EntryPoint = "GetActiveObject")]
        private static extern void GetActiveObjectNative(ref Guid rclsid, IntPtr reserved, [MarshalAs(UnmanagedType.IUnknown)] out object ppunk);

        /// <summary>
        /// Throws a COMException when the ProgID is unknown or no such object is running.
        /// </summary>
        public static object GetActiveObject(string progId)
        {
            CLSIDFromProgIDEx(progId, out Guid clsid);
            GetActiveObjectNative(ref clsid, IntPtr.Zero, out object active_object);
            return active_object;
        }
    }
}
