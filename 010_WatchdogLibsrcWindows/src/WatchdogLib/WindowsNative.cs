/*
 * Declares the native calls a user-mode debugger needs to attach to a process, take its debug
 * events, read its memory and modules, and suspend or resume it as a whole. A caller attaches with
 * DebugActiveProcess and waits with WaitForDebugEventEx into a DebugEvent. It then reads Exception
 * or DebugString according to dwDebugEventCode and answers with ContinueDebugEvent before waiting
 * again. Addresses inside the event structures point into the debuggee, so their contents are
 * fetched with ReadProcessMemory through a handle from OpenProcess.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace Watchdog
{
    /// <summary>
    /// The kernel32, psapi and ntdll calls and structures the debugger uses, laid out for x64.
    /// </summary>
    public static class WindowsNative
    {
        [Flags]
        public enum ProcessAccessFlags : uint
        {
            PROCESS_VM_READ = 0x0010,
            PROCESS_QUERY_INFORMATION = 0x0400,
            PROCESS_SUSPEND_RESUME = 0x0800,
        }

        public enum EXCEPTION_CODE : uint
        {
            EXCEPTION_CLRDBG_NOTIFICATION = 0x04242420,
            DBG_CONTROL_C = 0x40010005,
            EXCEPTION_BREAKPOINT = 0x80000003,
            /// <summary>
            /// STATUS_ASSERTION_FAILURE; stands for an assertion the debuggee reports by message.
            /// </summary>
            ASSERT_EXCEPTION = 0xC0000420,
        }

        /// <summary>
        /// DBG_CONTINUE marks an exception as handled; DBG_EXCEPTION_NOT_HANDLED hands it back to
        /// the debuggee's own handlers.
        /// </summary>
        public enum CONTINUE_STATUS : uint
        {
            DBG_CONTINUE = 0x00010002,
            DBG_EXCEPTION_NOT_HANDLED = 0x80010001,
        }

        public enum DEBUG_EVENT_CODE : uint
        {
            EXCEPTION_DEBUG_EVENT = 1,
            EXIT_PROCESS_DEBUG_EVENT = 5,
            OUTPUT_DEBUG_STRING_EVENT = 8,
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct EXCEPTION_RECORD
        {
            public EXCEPTION_CODE ExceptionCode;
            public uint ExceptionFlags;
            public IntPtr ExceptionRecord;
            public IntPtr ExceptionAddress;
            public uint NumberParameters;
            /// <summary>
            /// NumberParameters says how many of these entries hold data. Layout on x64: the fields
            /// before the array take 32 bytes with padding, and the array takes 15 × 8 = 120, so
            /// the record is 152 bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 15)]
            public ulong[] ExceptionInformation;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct EXCEPTION_DEBUG_INFO
        {
            public EXCEPTION_RECORD ExceptionRecord;
            /// <summary>
            /// Nonzero on the first-chance notification; zero on the second chance, when the
            /// debuggee found no handler.
            /// </summary>
            public uint dwFirstChance;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct OUTPUT_DEBUG_STRING_INFO
        {
            /// <summary>
            /// An address in the debuggee, not in this process; the text is read with
            /// ReadProcessMemory, as UTF-16 when fUnicode is nonzero.
            /// </summary>
            public IntPtr lpDebugStringData;
            public ushort fUnicode;
            public ushort nDebugStringLength;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MODULEINFO
        {
            public IntPtr lpBaseOfDll;
            public uint SizeOfImage;
            public IntPtr EntryPoint;
        }

        /// <summary>
        /// DEBUG_EVENT. On x64 the union is 8-aligned, so it starts at offset 16; u holds it from its
        /// first byte, and the getters read the member that dwDebugEventCode names.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct DebugEvent
        {
            [FieldOffset(0)]
            public DEBUG_EVENT_CODE dwDebugEventCode;
            [FieldOffset(4)]
            public uint dwProcessId;
            [FieldOffset(8)]
            public uint dwThreadId;
            /// <summary>
            /// EXCEPTION_DEBUG_INFO is 152 + 4 bytes, padded to 160, so it fits in these 164 bytes,
            /// as the smaller OUTPUT_DEBUG_STRING_INFO does.
            /// </summary>
            [FieldOffset(16)]
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 164)]
            public byte[] u;

            public EXCEPTION_DEBUG_INFO Exception => read_union<EXCEPTION_DEBUG_INFO>();

            public OUTPUT_DEBUG_STRING_INFO DebugString => read_union<OUTPUT_DEBUG_STRING_INFO>();

            private T read_union<T>() where T : struct
            {
                // A DebugEvent that no wait has filled has no array, and its getters give an
                // all-default struct instead of throwing.
                if (u == null)
                    return default;
                // Pinning keeps the array from moving while PtrToStructure reads from its address;
                // the finally frees the pin even when marshaling throws.
                GCHandle handle = GCHandle.Alloc(u, GCHandleType.Pinned);
                try
                {
                    return Marshal.PtrToStructure<T>(handle.AddrOfPinnedObject());
                }
                finally
                {
                    handle.Free();
                }
            }
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern SafeProcessHandle OpenProcess(ProcessAccessFlags dwDesiredAccess, bool bInheritHandle, int dwProcessId);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool DebugActiveProcess(int dwProcessId);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool DebugActiveProcessStop(int dwProcessId);

        /// <summary>
        /// False when the timeout passes with no event, and the event is then not filled.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool WaitForDebugEventEx(out DebugEvent lpDebugEvent, uint dwMilliseconds);

        /// <summary>
        /// Takes the process and thread ids from the event being answered; the debuggee thread
        /// stays stopped until this call.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool ContinueDebugEvent(uint dwProcessId, uint dwThreadId, CONTINUE_STATUS dwContinueStatus);

        [DllImport("kernel32.dll", SetLastError = true, EntryPoint = "ReadProcessMemory")]
        private static extern bool ReadProcessMemoryNative(SafeProcessHandle hProcess, IntPtr lpBaseAddress, byte[] lpBuffer, nuint nSize, out nuint lpNumberOfBytesRead);

        /// <summary>
        /// The count read is a SIZE_T (8 bytes on x64); it is handed back as a uint.
        /// </summary>
        public static bool ReadProcessMemory(SafeProcessHandle hProcess, IntPtr lpBaseAddress, byte[] lpBuffer, nuint nSize, out uint lpNumberOfBytesRead)
        {
            bool result = ReadProcessMemoryNative(hProcess, lpBaseAddress, lpBuffer, nSize, out nuint read);
            // The count is copied even when the call fails, since a partial copy can still have
            // read some bytes.
            lpNumberOfBytesRead = (uint)read;
            return result;
        }

        /// <summary>
        /// lpcbNeeded gives the bytes that all module handles need; divided by IntPtr.Size it gives
        /// the count, so 800 bytes is 100 modules on x64.
        /// </summary>
        [DllImport("psapi.dll", SetLastError = true)]
        public static extern bool EnumProcessModulesEx(SafeProcessHandle hProcess, IntPtr lphModule, uint cb, out uint lpcbNeeded, uint dwFilterFlag);

        [DllImport("psapi.dll", SetLastError = true)]
        public static extern bool GetModuleInformation(SafeProcessHandle hProcess, IntPtr hModule, out MODULEINFO lpmodinfo, uint cb);

        /// <summary>
        /// nSize counts characters, not bytes; a return of 0 means failure.
        /// </summary>
        [DllImport("psapi.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "GetModuleFileNameExW")]
        public static extern uint GetModuleFileNameEx(SafeProcessHandle hProcess, IntPtr hModule, StringBuilder lpFilename, uint nSize);

        /// <summary>
        /// Returns an NTSTATUS, where any value of 0 or above is success, hence the checks below.
        /// </summary>
        [DllImport("ntdll.dll")]
        private static extern int NtSuspendProcess(SafeProcessHandle processHandle);

        [DllImport("ntdll.dll")]
        private static extern int NtResumeProcess(SafeProcessHandle processHandle);

        /// <summary>
        /// Stops every thread of the process; false when it cannot be opened or suspended.
        /// </summary>
        public static bool SuspendProcess(uint pid)
        {
            // The handle is closed on return while the threads stay suspended; each successful
            // call needs a matching ResumeProcess.
            using var process = OpenProcess(ProcessAccessFlags.PROCESS_SUSPEND_RESUME, false, (int)pid);
            return !process.IsInvalid && NtSuspendProcess(process) >= 0;
        }

        public static bool ResumeProcess(uint pid)
        {
            using var process = OpenProcess(ProcessAccessFlags.PROCESS_SUSPEND_RESUME, false, (int)pid);
            return !process.IsInvalid && NtResumeProcess(process) >= 0;
        }
    }
}
