using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32.SafeHandles;

using static Watchdog.WindowsNative;

namespace WatchdogLib
{
    /// <summary>
    /// Writes &lt;dump_dir&gt;/dump.dmp of the debuggee through dbghelp's MiniDumpWriteDump. A stack-only
    /// dump holds the threads and the memory they point at; otherwise the dump holds the private
    /// memory, or all of it when full. No dump holds handle data, which needs a process handle with
    /// PROCESS_DUP_HANDLE; the crash dumper's has only VM read and query rights.
    /// </summary>
    public class Dumper
    {
        private const uint MiniDumpWithDataSegs = 0x1;
        private const uint MiniDumpWithFullMemory = 0x2;
        private const uint MiniDumpWithUnloadedModules = 0x20;
        private const uint MiniDumpWithIndirectlyReferencedMemory = 0x40;
        private const uint MiniDumpWithPrivateReadWriteMemory = 0x200;
        private const uint MiniDumpWithFullMemoryInfo = 0x800;
        private const uint MiniDumpWithThreadInfo = 0x1000;

        private const uint THREAD_GET_CONTEXT = 0x0008;
        private const uint CONTEXT_ALL_AMD64 = 0x0010001F;
        private const int CONTEXT_SIZE_AMD64 = 1232;
        private const int CONTEXT_FLAGS_OFFSET_AMD64 = 0x30;

        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct MINIDUMP_EXCEPTION_INFORMATION
        {
            public uint ThreadId;
            public IntPtr ExceptionPointers;
            public int ClientPointers;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct EXCEPTION_POINTERS
        {
            public IntPtr ExceptionRecord;
            public IntPtr ContextRecord;
        }

        [DllImport("dbghelp.dll", SetLastError = true)]
        private static extern bool MiniDumpWriteDump(SafeProcessHandle hProcess, uint processId, SafeFileHandle hFile, uint dumpType,
            IntPtr exceptionParam, IntPtr userStreamParam, IntPtr callbackParam);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern SafeWaitHandle OpenThread(uint dwDesiredAccess, bool bInheritHandle, uint dwThreadId);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GetThreadContext(SafeWaitHandle hThread, IntPtr lpContext);

        private readonly uint m_pid;
        private readonly SafeProcessHandle m_process_handle;
        private readonly int m_max_attempts;
        private readonly Logger m_logger;
        /// <summary>
        /// Set at start from the -mf option and changed later by the debuggee's "mf" message.
        /// </summary>
        public bool full_dump;

        public Dumper(int pid, SafeProcessHandle process_handle, bool full_dump, int max_attempts, Logger logger)
        {
            m_pid = (uint)pid;
            m_process_handle = process_handle;
            this.full_dump = full_dump;
            m_max_attempts = max_attempts;
            m_logger = logger;
        }

        public bool take_dump(string dump_dir, uint thread_id, bool stack_only, bool force_full_memory)
        {
            return write_dump(dump_dir, dump_type(stack_only, force_full_memory), IntPtr.Zero);
        }

        /// <summary>
        /// Adds the exception stream: the debug event's record with the faulting thread's registers,
        /// read while the debugger holds the thread stopped.
        /// </summary>
        public bool take_exception_dump(string dump_dir, uint thread_id, EXCEPTION_RECORD exception_record, bool stack_only, bool force_full_memory)
        {
            IntPtr record = IntPtr.Zero, context_block = IntPtr.Zero, pointers = IntPtr.Zero, info = IntPtr.Zero;
            try
            {
                record = Marshal.AllocHGlobal(Marshal.SizeOf<EXCEPTION_RECORD>());
                Marshal.StructureToPtr(exception_record, record, false);

                // CONTEXT must be 16-aligned.
                context_block = Marshal.AllocHGlobal(CONTEXT_SIZE_AMD64 + 16);
                IntPtr context = (IntPtr)(((long)context_block + 15) & ~15L);
                Marshal.Copy(new byte[CONTEXT_SIZE_AMD64], 0, context, CONTEXT_SIZE_AMD64);
                Marshal.WriteInt32(context, CONTEXT_FLAGS_OFFSET_AMD64, unchecked((int)CONTEXT_ALL_AMD64));
                using (var thread = OpenThread(THREAD_GET_CONTEXT, false, thread_id))
                {
                    // Without the registers the dump is written without the exception stream.
                    if (thread.IsInvalid || !GetThreadContext(thread, context))
                    {
                        m_logger.warn_write_line($"Couldn't read the context of thread {thread_id}, error {Marshal.GetLastWin32Error()}");
                        return take_dump(dump_dir, thread_id, stack_only, force_full_memory);
                    }
                }

                pointers = Marshal.AllocHGlobal(Marshal.SizeOf<EXCEPTION_POINTERS>());
                Marshal.StructureToPtr(new EXCEPTION_POINTERS { ExceptionRecord = record, ContextRecord = context }, pointers, false);

                // ClientPointers 0: the pointers above are in this process, not the debuggee.
                info = Marshal.AllocHGlobal(Marshal.SizeOf<MINIDUMP_EXCEPTION_INFORMATION>());
                Marshal.StructureToPtr(new MINIDUMP_EXCEPTION_INFORMATION { ThreadId = thread_id, ExceptionPointers = pointers, ClientPointers = 0 }, info, false);

                return write_dump(dump_dir, dump_type(stack_only, force_full_memory), info);
            }
            finally
            {
                Marshal.FreeHGlobal(info);
                Marshal.FreeHGlobal(pointers);
                Marshal.FreeHGlobal(context_block);
                Marshal.FreeHGlobal(record);
            }
        }

        private uint dump_type(bool stack_only, bool force_full_memory)
        {
            if (stack_only)
                return MiniDumpWithThreadInfo | MiniDumpWithIndirectlyReferencedMemory | MiniDumpWithUnloadedModules;
            if (full_dump || force_full_memory)
                return MiniDumpWithFullMemory | MiniDumpWithFullMemoryInfo | MiniDumpWithThreadInfo | MiniDumpWithUnloadedModules;
            return MiniDumpWithPrivateReadWriteMemory | MiniDumpWithDataSegs | MiniDumpWithFullMemoryInfo | MiniDumpWithThreadInfo
                | MiniDumpWithUnloadedModules;
        }

        /// <summary>
        /// MiniDumpWriteDump can fail part way while the debuggee's memory changes under it, so a
        /// failed write is tried again, up to the attempt count given at construction.
        /// </summary>
        private bool write_dump(string dump_dir, uint type, IntPtr exception_param)
        {
            Directory.CreateDirectory(dump_dir);
            string dump_path = Path.Combine(dump_dir, "dump.dmp");
            for (int attempt = 1; attempt <= m_max_attempts; attempt++)
            {
                int error;
                using (var file = new FileStream(dump_path, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
                {
                    if (MiniDumpWriteDump(m_process_handle, m_pid, file.SafeFileHandle, type, exception_param, IntPtr.Zero, IntPtr.Zero))
                    {
                        m_logger.write_line($"Dump written to {dump_path}");
                        return true;
                    }
                    error = Marshal.GetLastWin32Error();
                }
                m_logger.warn_write_line($"MiniDumpWriteDump attempt {attempt} failed with error 0x{error:X8}");
                Thread.Sleep(500);
            }
            File.Delete(dump_path);
            return false;
        }
    }
}
