using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

using Watchdog;
using WatchdogLib.src.Windows;

using static Watchdog.WindowsNative;
using Microsoft.Win32.SafeHandles;
using WatchdogLib.src.Utils;
using WatchdogLib.src.Windows.Models.Jira;
using Newtonsoft.Json;
using System.Windows.Threading;

using MessageBox = System.Windows.MessageBox;

namespace WatchdogLib
{
    /// <summary>
    /// Serves one debuggee identified by m_pid; attach must run on the same thread that later calls
    /// wait_dump_event_indefinitely, because Win32 delivers debug events only to the thread that
    /// attached.
    /// </summary>
    public class Debugger
    {
        public struct StackLine
        {
            public string module { get; set; }

            public string file_name { get; set; }

            public string file_path { get; set; }

            public string line_number { get; set; }

            public string function { get; set; }

            /// <summary>
            /// "file:line", such as "a.cs:42", or empty when the frame had no source location.
            /// </summary>
            public string pretty_file_line_number { get; set; }

            public string special_formatted_line { get; set; }

            public override string ToString()
            {
                return special_formatted_line;
            }
        }

        /// <summary>
        /// special_formatted_stack joins the special_formatted_line of every parsed frame, one per
        /// line; message carries m_custom_stack_msg at the time of extraction.
        /// </summary>
        public class Stack
        {
            public string special_formatted_stack;
            public string message;
            public List<StackLine> lines = new();
        }

        /// <summary>
        /// Invoked for EXCEPTION_BREAKPOINT events before a report is built; in the interactive
        /// path its return value is handed to ReportInfoCallback as its context.
        /// </summary>
        public delegate object BreakpointCallback(Debugger debugger, Watchdog.WindowsNative.DebugEvent debug_event);
        /// <summary>
        /// Overwritten by every WaitForDebugEventEx call in the event loop, so it holds the event
        /// currently being handled.
        /// </summary>
        public DebugEvent last_debug_event;
        /// <summary>
        /// Seeded into crash_tags.txt under the "Runtime" group by the constructor, so every report
        /// carries it.
        /// </summary>
        public const int m_crash_report_version = 2;
        public const string CRASH_MESSAGE = "The application faced a problem. We need to collect necessary files to fix this problem. Would you like to proceed?";
        private readonly int m_pid;
        private readonly EventWaitHandle m_report_generating_done_event = new(false, EventResetMode.AutoReset);
        private readonly SafeProcessHandle m_process_handle;
        private string m_dump_dir;
        private readonly string m_cdb_and_sos_dir;
        public readonly Logger m_logger;
        /// <summary>
        /// Writes dump.dmp into a report directory; its full_dump flag is kept in step with the
        /// "mf" command.
        /// </summary>
        private readonly Dumper m_dumper;
        private readonly BreakpointCallback m_breakpoint_callback;
        private readonly DumpCallback m_dump_callback;
        private readonly ReportInfoCallback m_report_info_callback;
        /// <summary>
        /// Called last in finalize_status_report, after the thread id, tag files, copied files and
        /// watchdog log are in place, with m_dump_callback_context as its first argument.
        /// </summary>
        public delegate void DumpCallback(object context, Debugger debugger, string dump_directory, DebugEvent debug_event, Stack stack);
        /// <summary>
        /// Returning null makes the interactive breakpoint path give up with no window shown.
        /// </summary>
        public delegate Debugger.ReportInfoContext? ReportInfoCallback(object breakpoint_context, Debugger debugger, Stack stack);
        private readonly object m_dump_callback_context; //For easy collecting dumps
        /// <summary>
        /// Consulted only under net6_plus_behavior: these codes are reported on first chance unless
        /// they come from KERNELBASE.
        /// </summary>
        private uint[] corrupted_state_exceptions = new uint[]
        {
            0xC0000005, //STATUS_ACCESS_VIOLATION
            0xC00000FD, //STATUS_STACK_OVERFLOW
            0xC000001D, //STATUS_ILLEGAL_INSTRUCTION
            0xC0000006, //STATUS_IN_PAGE_ERROR
            0xC0000026, //STATUS_INVALID_DISPOSITION
            0xC0000025, //STATUS_NONCONTINUABLE_EXCEPTION
            0xC0000096, //STATUS_PRIVILEGED_INSTRUCTION
            0x80000029  //STATUS_UNWIND_CONSOLIDATE
        };

        private DateTime processStartTime;
        /// <summary>
        /// Set by the "gr" and "td" commands and cleared when they finish; it is appended to the
        /// stack file and becomes the crash window's message.
        /// </summary>
        private string m_custom_stack_msg;
        public struct ReportInfoContext
        {
            public string title;
            public string message;
        }

        /// <summary>
        /// Innermost level of the tag store: tag name to value; SortedDictionary makes
        /// write_debuggee_data emit tags in name order.
        /// </summary>
        private class TagsDataPerGroup
        {
            internal SortedDictionary<string, string> tags = new();
        }
        
        /// <summary>
        /// Group name to its tags; groups are likewise written in sorted order.
        /// </summary>
        private class TagsDataPerFile
        {
            internal SortedDictionary<string, TagsDataPerGroup> tag_groups = new();
        }

        /// <summary>
        /// Output file name to groups; write_debuggee_data creates each key as a file in every
        /// report directory.
        /// </summary>
        private readonly Dictionary<string, TagsDataPerFile> m_debuggee_data = new();
        /// <summary>
        /// Filled by "cp" commands and by every D3D11/D3D12 message, and never emptied, so a path
        /// can appear several times and each entry is copied into each later report.
        /// </summary>
        private readonly List<string> m_files_that_need_copy = new();
        /// <summary>
        /// Handed to every StatusReport window; wait_open_windows takes one count per window opened
        /// by show_report_overview.
        /// </summary>
        private readonly Semaphore m_open_window_semaphore = new(0, 100);
        /// <summary>
        /// Both the prefix that marks a debuggee message for this class and the separator between
        /// its fields.
        /// </summary>
        private const string m_debuggee_msg_token = "#TW#";
        private const string m_d3d11_msg_token = "D3D11";
        private const string m_d3d12_msg_token = "D3D12";
        /// <summary>
        /// Incremented on each overview window thread and decremented by wait_open_windows.
        /// </summary>
        private int m_open_window_count;
        private bool m_connected;
        private string s = Directory.GetCurrentDirectory();
        private HttpClient m_jira_client;
        private Thread report_in_progress_thread;
        /// <summary>
        /// Read through a closure by the ReportInProgress window, so assigning it updates the shown
        /// text; null between reports.
        /// </summary>
        private string m_report_progress_info;
        /// <summary>
        /// Static, so a project fetched once is shared by every Debugger in the process.
        /// </summary>
        private static Project m_jira_project;
        /// <summary>
        /// Opens at most one progress window at a time: the thread field guards re-entry until
        /// hide_progress_indicator clears it. The window runs its own dispatcher loop on a
        /// background STA thread so that the debug thread can keep working.
        /// </summary>
        private void show_progress_indicator()
        {
            if (!CrashDumper.Config.new_ui)
                return;

            if (report_in_progress_thread != null)
                return;

            report_in_progress_thread = new Thread(() =>
            {
                var win = new ReportInProgress(() => m_report_progress_info);
                win.Show();
                Dispatcher.Run();
            });
            report_in_progress_thread.SetApartmentState(ApartmentState.STA);
            report_in_progress_thread.IsBackground = true;
            report_in_progress_thread.Start();
        }

        /// <summary>
        /// Shutting down the thread's dispatcher ends Dispatcher.Run in show_progress_indicator's
        /// thread, which closes the window and lets the thread exit; clearing the field allows a
        /// later show.
        /// </summary>
        private void hide_progress_indicator()
        {
            if (!CrashDumper.Config.new_ui)
                return;

            if (report_in_progress_thread == null)
                return;

            Dispatcher report_wait_dispatcher = Dispatcher.FromThread(report_in_progress_thread);
            report_wait_dispatcher.InvokeShutdown();
            report_in_progress_thread = null;
        }

        /// <summary>
        /// Chooses the dump routine that initiate_dump will call with (directory, stack_only,
        /// force_full_memory, silence_progress). With an exception the dump is written with its
        /// exception record and faulting thread; without one, such as a "td" request, a plain dump
        /// of the event thread is taken. Either routine logs and returns false on failure.
        /// </summary>
        public void initiate_status_report(DebugEvent debug_event, Watchdog.WindowsNative.EXCEPTION_DEBUG_INFO? exception, string explicit_hex_threadid)
        {
            string end_dump_directory = generate_dump_directory_path();
            if (exception != null)
            {
                initiate_dump(debug_event, end_dump_directory, explicit_hex_threadid, (dump_dir, stack_only, force_full_memory, silence_progress) =>
                {
                    if (!silence_progress)
                        show_progress_indicator();

                    // The outer null check guarantees the captured nullable holds a value here.
                    if (!m_dumper.take_exception_dump(dump_dir, debug_event.dwThreadId, ((EXCEPTION_DEBUG_INFO)exception).ExceptionRecord, stack_only, force_full_memory))
                    {
                        m_logger.error_write_line("Couldn't take exception dump!");
                        return false;
                    }

                    return true;
                });
            }
            else
            {
                initiate_dump(debug_event, end_dump_directory, explicit_hex_threadid, (dump_dir, stack_only, force_full_memory, silence_progress) =>
                {
                    if (!silence_progress)
                        show_progress_indicator();

                    if (!m_dumper.take_dump(dump_dir, debug_event.dwThreadId, stack_only, force_full_memory))
                    {
                        m_logger.error_write_line("Couldn't take dump!");
                        return false;
                    }

                    return true;
                });
            }
        }
        
        /// <summary>
        /// Runs "cm status --header" and reads its first non-empty line; the issue key is the text
        /// between the first '/' past position 0 and the first '@', and the changeset is the text
        /// after the last "cs:" up to the next space. For "x/KEY-1@rest cs:77 more" this gives key
        /// "KEY-1" and changeset "77", after which the issue tracker search must return an issue
        /// with exactly that key.
        /// </summary>
        private (SearchIssue, string)? find_related_jira_issue_from_plastic()
        {
            Process cm_version = new Process();
            cm_version.StartInfo.FileName = Path.Combine("cm");
            cm_version.StartInfo.Arguments = "status --header";
            cm_version.StartInfo.UseShellExecute = false;
            cm_version.StartInfo.CreateNoWindow = true;
            cm_version.StartInfo.RedirectStandardOutput = true;
            cm_version.Start();

            string? issue_key = null;
            string? issue_changeset = null;
            while (!cm_version.StandardOutput.EndOfStream)
            {
                string? line = cm_version.StandardOutput.ReadLine().Trim();
                if (line.Length > 0)
                {
                    // Starting the search at index 1 skips a '/' in the first position.
                    int i = line.IndexOf('/', 1);
                    int j = line.IndexOf('@');

                    if (i == -1 || j == -1)
                        return null;

                    Match cs_match = Regex.Match(line, @"cs:", RegexOptions.RightToLeft);
                    if (cs_match.Success) 
                        issue_changeset = line.Substring(cs_match.Index + 3, line.IndexOf(' ', cs_match.Index) - cs_match.Index - 3);

                    issue_key = line.Substring(i + 1, j - i - 1);
                    break;
                }
            }

            // Reached after the loop has read or abandoned the output, so waiting here cannot
            // block on a full output pipe.
            cm_version.WaitForExit();

            if (issue_key == null)
                return null;
            
            var response = m_jira_client.GetAsync("search?fields=assignee&jql=project=MANGO+and+key=" + issue_key);
            // The HTTP calls are awaited synchronously with Wait, blocking the calling thread for
            // the round trip.
            response.Wait();
            using (var result = response.Result)
            {
                if (!result.IsSuccessStatusCode)
                    return null;

                var content = result.Content.ReadAsStringAsync();
                content.Wait();
                Search results = JsonConvert.DeserializeObject<Search>(content.Result);
                // The search can return several issues, so only an exact key match is accepted.
                foreach(var issue in results.issues)
                {
                    if (issue.key == issue_key)
                        return (issue, issue_changeset);
                }
                return null;
            }
        }

        /// <summary>
        /// Fetches the project named by jira_project_key once; a failed request returns null
        /// without caching, so the next call tries again.
        /// </summary>
        private Project find_jira_project_id()
        {
            if (m_jira_project != null)
                return m_jira_project;

            var response = m_jira_client.GetAsync("project/" + CrashDumper.Config.jira_project_key);
            response.Wait();
            using (var result = response.Result)
            {
                if (!result.IsSuccessStatusCode)
                    return null;

                var content = result.Content.ReadAsStringAsync();
                content.Wait();

                m_jira_project = JsonConvert.DeserializeObject<Project>(content.Result);
                return m_jira_project;
            }
        }

        /// <summary>
        /// Creates the dump root if needed, builds the Dumper with the configured full_dump
        /// setting, records the time from which App Run Time is measured, seeds the version tag and
        /// prepares the issue tracker client.
        /// </summary>
        public Debugger(int pid, SafeProcessHandle process_handle, string dump_dir, string cdb_and_sos_dir, BreakpointCallback breakpoint_callback, ReportInfoCallback report_info_callback, DumpCallback dump_callback, object dump_callback_context, Logger logger)
        {
            m_pid = pid;
            m_process_handle = process_handle;
            m_dump_dir = dump_dir;
            if (!Directory.Exists(m_dump_dir))
                Directory.CreateDirectory(m_dump_dir);
            
            m_cdb_and_sos_dir = cdb_and_sos_dir;
            m_logger = logger;
            m_dumper = new Dumper(pid, process_handle, CrashDumper.Config.full_dump, 8, logger);
            m_breakpoint_callback = breakpoint_callback;
            m_report_info_callback = report_info_callback;
            m_dump_callback = dump_callback;
            m_dump_callback_context = dump_callback_context;
            processStartTime = DateTime.Now;
            update_crash_tag("crash_tags.txt", "Runtime", "Crash Report Version", m_crash_report_version.ToString());
            m_jira_client = new HttpClient();
            m_jira_client.BaseAddress = new Uri("https://jira.example/rest/api/2/");
            // The configured credential string is Base64-encoded as it stands into a Basic
            // Authorization header sent with every request of this client.
            m_jira_client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.Default.GetBytes(CrashDumper.Config.jira_credentials)));
        }

        /// <summary>
        /// Idempotent: a second call while connected does nothing; on failure the Win32 error code
        /// is logged and the instance stays disconnected.
        /// </summary>
        public bool attach()
        {
            if (m_connected)
                return true;

            if (!DebugActiveProcess(m_pid))
            {
                m_logger.write_line($"Couldn't attach debugger to PID {m_pid} due to error code {Marshal.GetLastWin32Error()}");
                return false;
            }
            m_connected = true;
            return true;
        }

        /// <summary>
        /// Idempotent like attach; clearing m_connected before the call means that a failed
        /// DebugActiveProcessStop still leaves the instance marked disconnected, which is what the
        /// event loop checks to stop.
        /// </summary>
        public bool detach()
        {
            if (!m_connected)
                return true;
            m_connected = false;
            if (!DebugActiveProcessStop(m_pid))
            {
                m_logger.write_line($"Couldn't detach debugger from PID {m_pid} due to error code {Marshal.GetLastWin32Error()}");
                return false;
            }
            m_connected = false;
            return true;
        }

        public bool is_connected()
        {
            return m_connected;
        }

        /// <summary>
        /// Refreshes the App Run Time tag first so that the value written into the report is
        /// current. Dev or auto-report mode skips the question entirely.
        /// </summary>
        private void ask_report(DebugEvent debug_event, WindowsNative.EXCEPTION_DEBUG_INFO? exception, string explicit_hex_threadid = "")
        {
            update_app_running_time();

            if (CrashDumper.Config.dev_mode || CrashDumper.Config.auto_report)
            {
                initiate_status_report(debug_event, exception, explicit_hex_threadid);
            }
            else
            {
                if (CrashDumper.Config.new_ui)
                {
                    ask_report_with_new_ui(debug_event, exception, explicit_hex_threadid);
                }
                else
                {
                    ask_report_with_legacy_ui(debug_event, exception, explicit_hex_threadid);
                }
            }
        }

        /// <summary>
        /// The default button is No and the box is shown on the default desktop; any answer other
        /// than Yes cancels the report.
        /// </summary>
        private void ask_report_with_legacy_ui(DebugEvent debug_event, WindowsNative.EXCEPTION_DEBUG_INFO? exception, string explicit_hex_threadid)
        {
            MessageBoxResult choice = MessageBox.Show(CRASH_MESSAGE, "*_*",
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, MessageBoxOptions.DefaultDesktopOnly);
            if (choice != MessageBoxResult.Yes)
            {
                m_logger.write_line("User canceled dump and report generation!");
                return;
            }

            initiate_status_report(debug_event, exception, explicit_hex_threadid);
        }

        /// <summary>
        /// Shows the permission window on its own STA thread and blocks the debug thread until one
        /// of its two callbacks fires: the first only releases the wait (decline), the second marks
        /// acceptance first. A null exception, as with a "td" request, or a breakpoint is titled as
        /// an assertion; every other exception is titled as a crash.
        /// </summary>
        private void ask_report_with_new_ui(DebugEvent debug_event, WindowsNative.EXCEPTION_DEBUG_INFO? exception, string explicit_hex_threadid)
        {
            string question_title;
            bool user_accepted_status_report = false;
            EventWaitHandle user_respond_event = new EventWaitHandle(false, EventResetMode.AutoReset);

            if (exception == null || ((EXCEPTION_DEBUG_INFO)exception).ExceptionRecord.ExceptionCode == WindowsNative.EXCEPTION_CODE.EXCEPTION_BREAKPOINT)
                question_title = "Assertion failed... 😞";
            else 
                question_title = "Application crashed! 💣";

            var thread = new Thread(() =>
            {
                var requestStatusReportPermissionWindow = new RequestStatusReportPermission(() =>
                {
                    user_respond_event.Set();
                },
                () =>
                {
                    user_accepted_status_report = true;
                    user_respond_event.Set();
                }, question_title, CrashDumper.Config.report_question_body);

                requestStatusReportPermissionWindow.Show();
                Dispatcher.Run();
            });

            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();

            // The debuggee stays stopped meanwhile, since the current debug event has not been
            // continued yet.
            user_respond_event.WaitOne();
            
            if (user_accepted_status_report)
            {
                initiate_status_report(debug_event, exception, explicit_hex_threadid);
                // initiate_status_report may have shown the progress window, so it is closed once
                // the report is done.
                hide_progress_indicator();
            }
        }

        /// <summary>
        /// Handles debug events until one qualifies as a reportable exception or the process exits.
        /// Each skipped event is continued with the status chosen by is_event_unfiltered_exception,
        /// so exceptions that are passed on still reach the debuggee's own handlers.
        /// UInt32.MaxValue is the INFINITE timeout, so each wait blocks until the next event.
        /// </summary>
        public void wait_dump_event_indefinitely(WindowsNative.EXCEPTION_CODE[] filters)
        {
            EXCEPTION_DEBUG_INFO exception_debug_info = new();
            CONTINUE_STATUS continuation;
            if (!WaitForDebugEventEx(out last_debug_event, UInt32.MaxValue))
                throw new Exception($"WaitForDebugEventEx: GetLastPInvokeError == {Marshal.GetLastWin32Error()}");

            while (!is_event_unfiltered_exception(last_debug_event, filters, ref exception_debug_info, out continuation))
            {
                // Process exit ends the session: detach and return without continuing the event.
                if (last_debug_event.dwDebugEventCode == DEBUG_EVENT_CODE.EXIT_PROCESS_DEBUG_EVENT)
                {
                    m_logger.write_line("EXIT_PROCESS_DEBUG_EVENT occurred. Detaching...");

                    detach();
                    return;
                }

                if (last_debug_event.dwDebugEventCode == DEBUG_EVENT_CODE.OUTPUT_DEBUG_STRING_EVENT)
                {
                    string debuggee_message = read_debuggee_message(last_debug_event.DebugString);
                    if (debuggee_message != null)
                        process_debuggee_message(debuggee_message, last_debug_event);
                    // A message can carry the "dt" command, which detaches; continuing or waiting
                    // after that would fail, so the loop returns.
                    if (!m_connected)
                        return;
                }

                ContinueDebugEvent(last_debug_event.dwProcessId, last_debug_event.dwThreadId, continuation);

                if (!WaitForDebugEventEx(out last_debug_event, UInt32.MaxValue))
                    throw new Exception($"WaitForDebugEventEx: GetLastPInvokeError == {Marshal.GetLastWin32Error()}");
            }

            m_logger.write_line("Crash occurred. Asking for dump.");
            // exception_debug_info was filled through the ref parameter by the last
            // is_event_unfiltered_exception call.
            ask_report(last_debug_event, exception_debug_info);
            // Local and remote debugging paths detach inside ask_report, after which there is no
            // event left to continue.
            if (m_connected)
                ContinueDebugEvent(last_debug_event.dwProcessId, last_debug_event.dwThreadId, continuation);
        }

        /// <summary>
        /// Two modes. Interactive dev mode (dev_mode without auto_report) takes a stack-only dump,
        /// builds the report, shows the overview window and then acts on the user's choice. Every
        /// other configuration silently takes a stack-only dump for stack extraction, deletes it,
        /// takes the real dump, finalizes the report with the stack already extracted and uploads
        /// symbols. The result is false when the interactive stack dump or report info fails,
        /// otherwise true in interactive mode or the real dump's result.
        /// </summary>
        public bool initiate_dump(DebugEvent debug_event, string end_dump_directory, string explicit_thread_id, Func<string, bool, bool, bool, bool> dump)
        {
            //Breakpoints can occur for assertions.
            if (CrashDumper.Config.dev_mode && !CrashDumper.Config.auto_report) 
            {
                Directory.CreateDirectory(end_dump_directory);

                // A stack-only dump is small, so cdb can resolve the stack before the user decides
                // whether a full dump is worth taking.
                if (!dump(end_dump_directory, true, false, false))
                {
                    m_logger.error_write_line("Couldn't take stack dump!");
                    return false;
                }

                bool full_dumped = false;
                bool uploaded_symbols = false;
                ReportInfoContext report_info_context;
                Stack stack;

                // Turns the report into a full dump at most once: full_dumped is set before the
                // dump runs, so any later call returns the directory without dumping again. The
                // stack-only dump.dmp is deleted first because the full dump is written under the
                // same name.
                Func<bool, Action<string>, string> dump_full = new Func<bool, Action<string>, string>((silence_progress, status_callback) =>
                {
                    if (full_dumped)
                        return end_dump_directory;

                    if (status_callback == null)
                        status_callback = (_) => { };

                    full_dumped = true;

                    status_callback(" Cleaning report directory...");

                    File.Delete(Path.Combine(end_dump_directory, "dump.dmp"));

                    status_callback(" Creating a full dump of the program...");

                    if (!dump(end_dump_directory, false, true, silence_progress))
                    {
                        m_logger.error_write_line("Couldn't take full dump!");
                        return null;
                    }

                    copy_watchdog_log(end_dump_directory);

                    return end_dump_directory;
                });

                // Given to the window for issue creation; in dev mode it uploads symbols once per
                // report, then makes sure a full dump exists, without a progress window, and
                // returns the directory to attach.
                Func<Action<string>, string> on_create_issue = (status_callback) =>
                {
                    if (CrashDumper.Config.dev_mode)
                    {
                        status_callback(" Uploading program symbols...");

                        if (!uploaded_symbols)
                        {
                            upload_dump_symbols();
                            uploaded_symbols = true;
                        }
                    }

                    return dump_full(true, status_callback);
                };

                //Full dump creation requested
                bool full_dump_request = false;
                // The window only records the request; the full dump itself runs on this thread
                // after the window releases the wait.
                Action on_full_dump = delegate
                {
                    full_dump_request = true;
                };

                Action? on_resume_click = null;

                //Breakpoint
                bool local_debug_request = false;
                Action? on_wait_debugger_click = null;

                //Breakpoint
                bool remote_debug_request = false;
                Action? on_wait_remote_debgger_click = null;
                string? selected_user_for_remote_debugging = null;
                Action<string>? remote_debugger_user_callback = null;

                // Breakpoint branch: the breakpoint callback's context, together with the
                // extracted stack, lets ReportInfoCallback supply the title and message, and the
                // window offers resume and local or remote debugging in addition to the full dump.
                if (debug_event.Exception.ExceptionRecord.ExceptionCode == EXCEPTION_CODE.EXCEPTION_BREAKPOINT)
                {
                    var break_point_context = m_breakpoint_callback(this, debug_event);
                    stack = finalize_status_report(end_dump_directory, explicit_thread_id, debug_event);

                    var context = m_report_info_callback(break_point_context, this, stack);
                    if (context == null)
                        return false;

                    report_info_context = (ReportInfoContext)context;

                    // Runs on the window's thread and continues the stopped event directly with
                    // DBG_CONTINUE.
                    on_resume_click = delegate
                    {
                        ContinueDebugEvent(debug_event.dwProcessId, debug_event.dwThreadId, CONTINUE_STATUS.DBG_CONTINUE);
                    };

                    on_wait_debugger_click = delegate
                    {
                        local_debug_request = true;
                    };

                    on_wait_remote_debgger_click = delegate
                    {
                        remote_debug_request = true;
                    };

                    remote_debugger_user_callback = delegate(string user)
                    {
                        selected_user_for_remote_debugging = user;
                    };

                    show_report_overview(report_info_context, end_dump_directory, full_dumped, stack.lines, true,
                        on_full_dump, on_resume_click, on_wait_debugger_click, on_wait_remote_debgger_click, remote_debugger_user_callback, on_create_issue);
                }
                else
                {
                    // Crash branch: fixed title "Crash", m_custom_stack_msg as message, and only
                    // full dump and issue creation offered.
                    stack = finalize_status_report(end_dump_directory, explicit_thread_id, debug_event);

                    report_info_context.title = "Crash";
                    report_info_context.message = m_custom_stack_msg;

                    show_report_overview(report_info_context, end_dump_directory, full_dumped, stack.lines, true,
                        on_full_dump, null, null, null, null, on_create_issue);
                }

                // Runs after the overview window released the wait; each pass handles the first
                // requested action in the order local debug, remote debug, full dump. A breakpoint
                // full dump reopens the window without the full dump option and loops for the next
                // choice.
                do
                {
                    //Local debug was requested, suspend the process and launch a new debugger
                    if (local_debug_request)
                    {
                        // The process is frozen before detaching so that it cannot run on while no
                        // debugger is attached; Windows allows only one debugger per process, so
                        // detaching frees it for the user's debugger, and the process resumes only
                        // after the wait window is dismissed.
                        SuspendProcess(debug_event.dwProcessId);
                        detach();
                        show_debugger_wait(true);
                        ResumeProcess(debug_event.dwProcessId);
                        return true;
                    }

                    //Remote debug was requested, suspend, spawn a remote debugger and show a popup with requesting support
                    if (remote_debug_request)
                    {
                        //On another thread, do the uploading stuff
                        Task.Run(() =>
                        {
                            if (!uploaded_symbols)
                            {
                                upload_dump_symbols();
                                uploaded_symbols = true;
                            }
                        });

                        //Launch the remote debugger 
                        var process = start_remote_debugger(selected_user_for_remote_debugging);
                        // When the remote debugger cannot be started the process is neither
                        // suspended nor detached, and the method still reports success.
                        if (process != null)
                        {
                            //Stop app and wait support
                            SuspendProcess(debug_event.dwProcessId);
                            detach();
                            show_debugger_wait(true, "Wait for someone to attach a debugger", "Communicate with a person to take support from and then resume the process after it is confirmed by the person that a debugger is attached.");
                            ResumeProcess(debug_event.dwProcessId);
                        }
                        return true;
                    }

                    //Dump full was requested, wait until it's done
                    if (full_dump_request)
                    {
                        // Not silenced, so the progress indicator is shown while the full dump is
                        // written.
                        dump_full(false, null);

                        //Make the user react again
                        if (debug_event.Exception.ExceptionRecord.ExceptionCode == EXCEPTION_CODE.EXCEPTION_BREAKPOINT)
                        {
                            // Passing null for on_full_dump removes the full dump option from the
                            // reopened window.
                            show_report_overview(report_info_context, end_dump_directory, full_dumped, stack.lines, true,
                                null, on_resume_click, on_wait_debugger_click, on_wait_remote_debgger_click, remote_debugger_user_callback, on_create_issue);
                            full_dump_request = false;
                            continue;
                        }
                        else
                        {
                            show_report_overview(report_info_context, end_dump_directory, full_dumped, stack.lines, true,
                                null, null, null, null, null, on_create_issue);
                            return true;
                        }
                    }

                    return true;
                } while (true);
            }
            else
            {
                // Non-interactive path: the stack-only dump exists only to feed cdb and is deleted
                // right after extraction; its result is not checked.
                dump(end_dump_directory, true, false, true);
                Stack stack = try_extract_stack(end_dump_directory, explicit_thread_id);

                // A failing delete, for example while the dump is still open, waits 5 seconds and
                // tries again; attempts go 3, 2, 1, 0, so after three failures (15 seconds of
                // waiting) the loop gives up and the file stays.
                int delete_attempts = 3;
                string stack_dump_path = Path.Combine(end_dump_directory, "dump.dmp");
                do
                {
                    try
                    {
                        delete_attempts--;
                        File.Delete(stack_dump_path);
                        delete_attempts = 0;
                    }
                    catch
                    {
                        Thread.Sleep(5000);
                    }
                } while (delete_attempts > 0);

                // Called only for its side effects here; its context is not used on this path.
                if (debug_event.Exception.ExceptionRecord.ExceptionCode == EXCEPTION_CODE.EXCEPTION_BREAKPOINT)
                    m_breakpoint_callback(this, debug_event);

                bool force_full_memory = false;
                // With dev_mode on here, auto_report is also on, and that combination always dumps
                // full memory.
                if (CrashDumper.Config.dev_mode)
                {
                    force_full_memory = true;
                    m_report_progress_info = "Creating a full dump of program.";
                }
                else
                {
                    m_report_progress_info = "Creating a dump of program.";
                }

                bool dumped = dump(end_dump_directory, false, force_full_memory, false);
                // The stack from the stack-only dump is passed in, so finalize_status_report does
                // not run cdb again over the larger dump.
                finalize_status_report(end_dump_directory, explicit_thread_id, debug_event, stack);

                m_report_progress_info = "Uploading debug symbols.";
                upload_dump_symbols();
                m_report_progress_info = null;

                // Report files and the symbol upload are produced even when the real dump failed;
                // only the return value shows it.
                return dumped;
            }
        }

        /// <summary>
        /// Replaces a report directory with a single zip of its contents. The archive is built in a
        /// random sibling directory so it is not inside the folder being zipped; for "dumps\r1" it
        /// is written as "dumps\&lt;random&gt;\r1.zip", then "dumps\r1" is deleted, recreated and
        /// receives "r1.zip", and the temporary directory is removed.
        /// </summary>
        private void zip_report_directory(string report_directory)
        {
            string temp_report_directory = generate_temp_dump_directory_path(Path.GetDirectoryName(report_directory));
            string temp_archive_name = Path.GetFileName(report_directory) + ".zip";
            string temp_archive_path = Path.Combine(temp_report_directory, temp_archive_name);
            Directory.CreateDirectory(temp_report_directory);

            ZipFile.CreateFromDirectory(report_directory, temp_archive_path);
            Directory.Delete(report_directory, true); //Delete and re-create the target directory
            Directory.CreateDirectory(report_directory);

            File.Move(temp_archive_path, Path.Combine(report_directory, temp_archive_name));
            Directory.Delete(temp_report_directory, true);
        }

        /// <summary>
        /// Fills a pinned 1024-entry array with the debuggee's module handles, then returns the
        /// full path of the first module whose image range holds the address. Null means the
        /// enumeration failed, no module matched, or the name lookup failed.
        /// </summary>
        public string? get_module_where_exception_occurred(IntPtr exception_address)
        {
            StringBuilder module_name_builder = new(2048);
            string? module_name = null;

            IntPtr[] modules = new IntPtr[1024];
            GCHandle gch = GCHandle.Alloc(modules, GCHandleType.Pinned);
            uint cb = (uint)(Marshal.SizeOf(typeof(IntPtr)) * (modules.Length));
            uint fflags = 0;
            uint cbNeeded;

            if (EnumProcessModulesEx(m_process_handle, gch.AddrOfPinnedObject(), cb, out cbNeeded, fflags))
            {
                // cbNeeded is in bytes; for example 800 bytes with 8-byte pointers gives 100
                // modules.
                int module_count = (int)(cbNeeded / (ulong)Marshal.SizeOf(typeof(IntPtr)));
                for (int i = 0; i < module_count; i++)
                {
                    MODULEINFO mi = new();
                    if (!GetModuleInformation(m_process_handle, modules[i], out mi, (uint)Marshal.SizeOf<MODULEINFO>()))
                        continue;

                    long exception_offset = (long)exception_address;
                    long module_base = (long)mi.lpBaseOfDll;
                    long module_end = ((long)module_base) + ((long)mi.SizeOfImage);

                    // The range is half-open: base 0x10000 with SizeOfImage 0x5000 covers 0x10000
                    // through 0x14FFF.
                    if ((exception_offset) < module_base || (exception_offset) >= module_end)
                        continue;

                    if (GetModuleFileNameEx(m_process_handle, modules[i], module_name_builder, (uint)(module_name_builder.Capacity)) == 0)
                    {
                        m_logger.error_write_line($"Couldn't get module name of {i}th module where exception occurred. Error: {Marshal.GetLastWin32Error()}");
                        break;
                    }

                    module_name = module_name_builder.ToString();
                    break;
                }
            }
            // The pin is released on every path after enumeration, whether or not a module was
            // found.
            gch.Free();

            return module_name;
        }

        /// <summary>
        /// Returns true when the event should be reported and sets the continue status in every
        /// case. Non-exception events and filtered codes are continued as handled and not reported.
        /// Breakpoints are continued as handled and reported unless they lie in ntdll.dll, where
        /// the breakpoint raised on attach occurs; an unknown module still reports. Everything else
        /// goes back to the debuggee as not handled and is reported only on second chance, apart
        /// from the corrupted-state rule below.
        /// </summary>
        public bool is_event_unfiltered_exception(DebugEvent debug_event, EXCEPTION_CODE[] filters, ref EXCEPTION_DEBUG_INFO exception, out CONTINUE_STATUS continuation)
        {
            //If exception didn't occur return false
            if (!try_extract_exception(debug_event, ref exception))
            {
                continuation = CONTINUE_STATUS.DBG_CONTINUE;
                return false;
            }

            if (is_exception_filtered(exception.ExceptionRecord.ExceptionCode, filters))
            {
                continuation = CONTINUE_STATUS.DBG_CONTINUE;
                return false;
            }

            //We want to handle breakpoints from our module
            if (exception.ExceptionRecord.ExceptionCode == EXCEPTION_CODE.EXCEPTION_BREAKPOINT)
            {
                continuation = CONTINUE_STATUS.DBG_CONTINUE;
                var module_name = get_module_where_exception_occurred(exception.ExceptionRecord.ExceptionAddress);

                //If module is not ntdll.dll, let it handled.
                if (module_name != null && module_name.Contains("ntdll.dll"))
                    return false;

                return true;
            }

            continuation = CONTINUE_STATUS.DBG_EXCEPTION_NOT_HANDLED;

            // A listed code raised in KERNELBASE is never reported; raised in any other known
            // module it is reported on first chance only. When the module is unknown the general
            // first/second chance rule applies.
            if (CrashDumper.Config.net6_plus_behavior)
            {
                if (corrupted_state_exceptions.Contains((uint)exception.ExceptionRecord.ExceptionCode))
                {
                    var module_name = get_module_where_exception_occurred(exception.ExceptionRecord.ExceptionAddress);

                    if (module_name != null)
                    {
                        if (module_name.Contains("KERNELBASE"))
                        {
                            return false;
                        }
                        else
                        {
                            //Let runtime handle first chance exceptions
                            if (exception.dwFirstChance == 1)
                                return true;
                            else
                                return false;
                        }
                    }
                }
            }

            /*
             * .NET 6+ https://github.com/dotnet/runtime/blob/main/docs/design/coreclr/botr/exceptions.md
             * .NET 5,.NET Core 3.1 and earlier https://docs.microsoft.com/en-us/dotnet/standard/exceptions/best-practices-for-exceptions
             * Generally, it's not a good practice to catch first-chance exceptions, catching these exceptions
             * can worsen a malicious attack against your app, cause performance issues due to some resources are not released,
             * and the exception may be handled by an unexpected code block.
             */
            if (exception.dwFirstChance == 1)
                return false;

            //This is last chance exception and not filtered.
            return true;
        }

        /// <summary>
        /// Locates the installation through vswhere.exe in tools_dir, limited to versions from 17
        /// up to but not including 18, derives the msvsmon.exe path, runs its elevated
        /// "/prepcomputer" setup and waits for it, then starts the remote debugger on port 4026 for
        /// the given user. Any missing tool or path returns null and nothing is started.
        /// </summary>
        private Process start_remote_debugger(string debugger_user)
        {
            if (CrashDumper.Config.tools_dir == null)
                return null;

            string visual_studio_locator_executable = Path.Combine(CrashDumper.Config.tools_dir, "vswhere.exe");
            if (!File.Exists(visual_studio_locator_executable))
                return null;

            Process visual_studio_locator = new Process();
            visual_studio_locator.StartInfo.FileName = visual_studio_locator_executable;
            visual_studio_locator.StartInfo.Arguments = @"-version [17,18) -property installationPath";
            visual_studio_locator.StartInfo.UseShellExecute = false;
            visual_studio_locator.StartInfo.CreateNoWindow = true;
            visual_studio_locator.StartInfo.RedirectStandardOutput = true;
            visual_studio_locator.Start();
            // No output yields an empty installation path, which makes the combined msvsmon path
            // relative so the existence check below decides.
            string visual_studio_installation_location = visual_studio_locator.StandardOutput.ReadLine()?.Trim() ?? "";

            string remote_debugger_executable = Path.Combine(visual_studio_installation_location, @"Common7\IDE\Remote Debugger\x64\msvsmon.exe");
            if (!File.Exists(remote_debugger_executable))
                return null;

            // The "runas" verb asks for elevation, which needs UseShellExecute to be true.
            Process pcm_setup = new Process() { StartInfo = { FileName = remote_debugger_executable, Arguments = "/prepcomputer /domain /quiet", UseShellExecute = true, Verb = "runas", CreateNoWindow = true } };
            pcm_setup.Start();
            pcm_setup.WaitForExit();

            Process remote_debugger_process = new Process() { StartInfo = { FileName = remote_debugger_executable } };
            remote_debugger_process.StartInfo.ArgumentList.Add("/allow");
            remote_debugger_process.StartInfo.ArgumentList.Add(debugger_user ?? "");
            remote_debugger_process.StartInfo.ArgumentList.Add("/nosecuritywarn");
            remote_debugger_process.StartInfo.ArgumentList.Add("/FallbackLoadRemoteManagedPdbs");
            remote_debugger_process.StartInfo.ArgumentList.Add("/port");
            remote_debugger_process.StartInfo.ArgumentList.Add("4026");
            remote_debugger_process.Start();

            return remote_debugger_process;
        }

        /// <summary>
        /// Only a non-empty thread id creates thread.txt; reports without a thread id just log the
        /// skip.
        /// </summary>
        private void write_thread_id(string dump_directory, string threadID)
        {
            if (threadID != null && threadID.Length > 0)
            {
                m_logger.write_line("Thread ID is written to file");
                File.WriteAllText(Path.Combine(dump_directory, "thread.txt"), threadID);
            }
            else
                m_logger.write_line("Thread ID writing is skipped");
        }

        /// <summary>
        /// Runs symstore "add" over build_folder into symbol_server_path, tagged with the project
        /// key, and blocks until it exits. A missing tool, build folder or server path returns
        /// silently; a nonzero exit code is logged, not thrown.
        /// </summary>
        private void upload_dump_symbols()
        {
            if (CrashDumper.Config.tools_dir == null)
                return;

            string symstore_executable = Path.Combine(CrashDumper.Config.tools_dir, "symstore.exe");
            if (!File.Exists(symstore_executable)
                || CrashDumper.Config.build_folder == null || !Directory.Exists(CrashDumper.Config.build_folder)
                || CrashDumper.Config.symbol_server_path == null)
            {
                return;
            }

            Process symbol_uploading = new();
            symbol_uploading.StartInfo.FileName = symstore_executable;
            symbol_uploading.StartInfo.ArgumentList.Add("add");
            symbol_uploading.StartInfo.ArgumentList.Add("/f");
            symbol_uploading.StartInfo.ArgumentList.Add(CrashDumper.Config.build_folder);
            symbol_uploading.StartInfo.ArgumentList.Add("/s");
            symbol_uploading.StartInfo.ArgumentList.Add(CrashDumper.Config.symbol_server_path);
            symbol_uploading.StartInfo.ArgumentList.Add("/t");
            symbol_uploading.StartInfo.ArgumentList.Add(CrashDumper.Config.jira_project_key ?? "");
            symbol_uploading.StartInfo.ArgumentList.Add("/r");
            symbol_uploading.StartInfo.UseShellExecute = false;
            symbol_uploading.StartInfo.CreateNoWindow = true;
            symbol_uploading.Start();
            symbol_uploading.WaitForExit();

            if (symbol_uploading.ExitCode != 0)
                m_logger.error_write_line($"Symbol server upload failed with error code {symbol_uploading.ExitCode}");
        }

        /// <summary>
        /// Flushes before copying so the copy includes the most recent log lines; loggers that are
        /// not FileLogger have no file and are skipped.
        /// </summary>
        private void copy_watchdog_log(string dump_directory)
        {
            if (m_logger is FileLogger)
            {
                FileLogger file_logger = (FileLogger)m_logger;
                file_logger.flush();
                Utils.copy_file_to_dir(file_logger.file_path(), dump_directory);
            }
        }

        /// <summary>
        /// Populates a report directory in a fixed order: thread.txt, tag files, registered extra
        /// files (missing ones are logged), the stack (extracted only when none was passed in), and
        /// then the watchdog log, copied late so it includes the stack extraction's log lines. The
        /// dump callback runs last, when the directory is complete, and the stack is returned for
        /// the caller's window.
        /// </summary>
        private Stack finalize_status_report(string dump_directory, string threadID, DebugEvent debug_event, Stack stack = null)
        {
            Directory.CreateDirectory(dump_directory);
            write_thread_id(dump_directory, threadID);
            write_debuggee_data(dump_directory);
            foreach (var file_name in m_files_that_need_copy)
            {
                if (File.Exists(file_name))
                    Utils.copy_file_to_dir(file_name, dump_directory);
                else
                    m_logger.error_write_line("File doesn't exist to be copied: " + file_name);
            }

            if (stack == null)
                stack = try_extract_stack(dump_directory, threadID);
            copy_watchdog_log(dump_directory);

            m_dump_callback(m_dump_callback_context, this, dump_directory, debug_event, stack);
            return stack;
        }

        /// <summary>
        /// Creates the file and group entries on first use; setting an existing tag replaces its
        /// value.
        /// </summary>
        private void update_crash_tag(string file_name, string group_name, string tag_name, string tag_value)
        {
            if (!m_debuggee_data.ContainsKey(file_name))
            {
                TagsDataPerFile file_data = new TagsDataPerFile();
                m_debuggee_data.Add(file_name, file_data);
            }

            var file = m_debuggee_data[file_name];
            if (!file.tag_groups.ContainsKey(group_name))
            {
                TagsDataPerGroup group_data = new TagsDataPerGroup();
                file.tag_groups.Add(group_name, group_data);
            }

            file.tag_groups[group_name].tags[tag_name] = tag_value;
        }

        /// <summary>
        /// Measured from this Debugger's construction and written in seconds, for example 90.5 for
        /// a minute and a half.
        /// </summary>
        private void update_app_running_time()
        {
            TimeSpan elapsedTime = (DateTime.Now - processStartTime);
            update_crash_tag("crash_tags.txt", "Runtime", "App Run Time", elapsedTime.TotalSeconds.ToString());
        }

        /// <summary>
        /// Recreates one file per key in the target directory. A group named "" writes only the raw
        /// value of its "" tag; every other group writes one "[group][tag][value]" line per tag,
        /// such as "[Runtime][App Run Time][90.5]".
        /// </summary>
        private void write_debuggee_data(string target_dir)
        {
            foreach (var file_data in m_debuggee_data)
            {
                using (FileStream fs = File.Open(Path.Combine(target_dir, file_data.Key), FileMode.Create, FileAccess.Write, FileShare.Read))
                {
                    StreamWriter writer = new StreamWriter(fs);

                    foreach (var group_data in file_data.Value.tag_groups)
                    {
                        var key = group_data.Key;
                        if (group_data.Key.Length == 0)
                            writer.WriteLine(group_data.Value.tags[""]);
                        else
                        {
                            foreach (var tag_data in group_data.Value.tags)
                                writer.WriteLine("[" + key + "][" + tag_data.Key + "][" + tag_data.Value + "]");
                        }
                    }

                    // The writer is not disposed, so this flush is what pushes buffered text into
                    // the stream before the using block closes it.
                    writer.Flush();
                }
            }
        }

        /// <summary>
        /// Executes a two-letter command sent by the debuggee. "dt" detaches and exits this process
        /// when the value starts with '1'; "mf" and "ar" switch full dump and auto-report ('0' off,
        /// anything else on); "cp" registers a file to copy; "gr" writes a report without a dump;
        /// "dd" moves the dump root; "ld" moves the log; "td" requests a dump of a given thread;
        /// "kp" kills the debuggee.
        /// </summary>
        private void process_command_message(string command, string val, DebugEvent debug_event)
        {
            m_logger.write_line("[DebuggerConfiguration] -" + command + " " + val);
            switch(command)
            {
                case "dt":
                    if (detach())
                        if (val.Length > 0 && val[0] == '1')
                            Environment.Exit(0);
                    break;
                case "mf":
                    if (val[0] == '0')
                        CrashDumper.Config.full_dump = false;
                    else
                        CrashDumper.Config.full_dump = true;
                    // The Dumper keeps its own copy of the flag, so it is updated too.
                    m_dumper.full_dump = CrashDumper.Config.full_dump;
                    break;
                case "ar":
                    if (val[0] == '0')
                        CrashDumper.Config.auto_report = false;
                    else
                        CrashDumper.Config.auto_report = true;
                    break;
                case "cp":
                    m_files_that_need_copy.Add(val);
                    break;
                case "gr":
                    show_progress_indicator();

                    string end_dump_directory = generate_dump_directory_path();
                    Directory.CreateDirectory(end_dump_directory);

                    Stack stack = new Stack();
                    // Text before the token is the custom message and text after it is a
                    // preformatted stack: "oops#TW#@m@f (1): g" gives message "oops" and stack
                    // "@m@f (1): g".
                    int index = val.IndexOf(m_debuggee_msg_token, StringComparison.OrdinalIgnoreCase);
                    if (index != -1)
                    {
                        m_custom_stack_msg = val.Substring(0, index);
                        stack.special_formatted_stack = val.Substring(index + m_debuggee_msg_token.Length);
                    }
                    else if (val.Length > 0)
                    {
                        m_custom_stack_msg = val;
                    }

                    // Written with the "_crash" suffix, since assert is false.
                    write_stack_file(end_dump_directory, ref stack, m_custom_stack_msg, false);
                    DebugEvent debug_event_tmp = new();
                    Watchdog.WindowsNative.EXCEPTION_DEBUG_INFO exception_info = new();
                    exception_info.ExceptionRecord.ExceptionCode = EXCEPTION_CODE.ASSERT_EXCEPTION;
                    // The event's union bytes receive the marshalled exception info, so later
                    // steps read ASSERT_EXCEPTION as the event's exception code.
                    debug_event_tmp.u = new byte[164];
                    IntPtr exception_info_ptr = IntPtr.Zero;
                    try {
                        exception_info_ptr = Marshal.AllocHGlobal(164); 
                        Marshal.StructureToPtr(exception_info, exception_info_ptr, true);
                        Marshal.Copy(exception_info_ptr, debug_event_tmp.u, 0, Marshal.SizeOf<EXCEPTION_DEBUG_INFO>(exception_info));
                    }
                    finally {
                        Marshal.FreeHGlobal(exception_info_ptr);
                    }

                    // An empty thread id means no thread.txt and no thread switch when the stack
                    // is extracted.
                    finalize_status_report(end_dump_directory, "", debug_event_tmp);
                    hide_progress_indicator();
                    m_custom_stack_msg = null;
                    break;
                case "dd":
                    m_dump_dir = val;
                    if (!Directory.Exists(m_dump_dir))
                        Directory.CreateDirectory(m_dump_dir);
                    break;
                case "ld":
                    if (m_logger is FileLogger)
                    {
                        FileLogger file_logger = (FileLogger)m_logger;
                        file_logger.Relocate(val);
                    }
                    break;
                case "td":
                    show_progress_indicator();
                    // The value is "<thread id>-" followed by one separator character and the
                    // message: "1234-.oops" gives thread "1234" and message "oops". The id is
                    // later parsed as decimal and sent to cdb in hex, so "1234" becomes "04D2".
                    string explicit_hex_threadid = val.Substring(0, val.IndexOf("-", StringComparison.OrdinalIgnoreCase));
                    val = val.Substring(val.IndexOf("-", StringComparison.OrdinalIgnoreCase) + 2); //message starts after "-. "
                    if (val.Length > 0)
                        m_custom_stack_msg = val;
                    // Passing no exception makes the new UI title this an assertion; the debuggee
                    // remains stopped at its OUTPUT_DEBUG_STRING event until the report finishes.
                    ask_report(debug_event, null, explicit_hex_threadid);
                    m_custom_stack_msg = null;
                    break;
                case "kp":
                    kill_process();
                    break;
            }
        }

        /// <summary>
        /// Handles "#TW#" messages as commands or tags and D3D11/D3D12 messages as debug layer
        /// logs. A command looks like "#TW#-mf1": two letters after the dash, then the value. A tag
        /// looks like "#TW#file#TW#group#TW#tag#TW#value"; without the last separator the rest is
        /// the value and the tag name is "". For example, "#TW#crash_tags.txt#TW#User#TW#Name#TW#x"
        /// stores "x" as tag Name in group User of crash_tags.txt.
        /// </summary>
        private void process_debuggee_message(string msg, DebugEvent debug_event)
        {
            // The strict length check ignores a message that is only the token.
            if (msg.Length > m_debuggee_msg_token.Length && msg.StartsWith(m_debuggee_msg_token))
            {
                m_logger.write_line("Debuggee message: " + msg);
                string tag_message = msg.Substring(m_debuggee_msg_token.Length);
                if (tag_message[0] == '-')
                {
                    process_command_message(tag_message.Substring(1, 2), tag_message.Substring(3), debug_event);
                    return;
                } 

                int index = tag_message.IndexOf(m_debuggee_msg_token, StringComparison.OrdinalIgnoreCase);
                if (index == -1) return;

                string file_name = tag_message.Substring(0, index);
                tag_message = tag_message.Substring(index + m_debuggee_msg_token.Length);

                index = tag_message.IndexOf(m_debuggee_msg_token, StringComparison.OrdinalIgnoreCase);
                if (index == -1) return;

                string group_name = tag_message.Substring(0, index);
                tag_message = tag_message.Substring(index + m_debuggee_msg_token.Length);
                string tag_name;

                index = tag_message.IndexOf(m_debuggee_msg_token, StringComparison.OrdinalIgnoreCase);
                if (index == -1)
                {
                    tag_name = "";
                }
                else
                {
                    tag_name = tag_message.Substring(0, index);
                    tag_message = tag_message.Substring(index + m_debuggee_msg_token.Length);
                }

                if (!m_debuggee_data.ContainsKey(file_name))
                    m_debuggee_data[file_name] = new TagsDataPerFile();

                var tag_file = m_debuggee_data[file_name];

                if (!tag_file.tag_groups.ContainsKey(group_name))
                    tag_file.tag_groups[group_name] = new TagsDataPerGroup();

                var tag_group = tag_file.tag_groups[group_name];

                // In the unnamed group a repeated tag accumulates values on separate lines instead
                // of replacing them, which is how write_debuggee_data emits that group as raw
                // text.
                if (group_name.Length == 0 && tag_group.tags.TryGetValue(tag_name, out var prev_val))
                    tag_group.tags[tag_name] = prev_val + "\n" + tag_message;
                else
                    tag_group.tags[tag_name] = tag_message;
            }
            else if (msg.Length > m_d3d11_msg_token.Length && msg.StartsWith(m_d3d11_msg_token))
            {
                m_logger.write_line(msg);
                // Each debug layer message is appended to a log file in log_dir, and the file is
                // registered for copying into future reports.
                string file_path = Path.Combine(CrashDumper.Config.log_dir, "d3d11_debug_layer.txt");
                File.AppendAllText(file_path, msg);

                m_files_that_need_copy.Add(file_path);
            }
            else if (msg.Length > m_d3d12_msg_token.Length && msg.StartsWith(m_d3d12_msg_token))
            {
                m_logger.write_line(msg);
                string file_path = Path.Combine(CrashDumper.Config.log_dir, "d3d12_debug_layer.txt");
                File.AppendAllText(file_path, msg);

                m_files_that_need_copy.Add(file_path);
            }
        }

        /// <summary>
        /// Copies nDebugStringLength bytes of the string out of the debuggee, decodes them as ASCII
        /// or UTF-16 depending on fUnicode, and drops a single trailing NUL. Returns null when the
        /// memory cannot be read.
        /// </summary>
        public string read_debuggee_message(OUTPUT_DEBUG_STRING_INFO msg_info)
        {
            byte[] msg_content = new byte[msg_info.nDebugStringLength];
            uint number_of_bytes_read;
            if (!ReadProcessMemory(m_process_handle, msg_info.lpDebugStringData, msg_content, msg_info.nDebugStringLength, out number_of_bytes_read))
            {
                m_logger.error_write_line($"Couldn't read debuggee message due to error {Marshal.GetLastWin32Error()}!");
                return null;
            }

            string raw_msg = msg_info.fUnicode == 0 ? System.Text.Encoding.ASCII.GetString(msg_content) : System.Text.Encoding.Unicode.GetString(msg_content);
            if (raw_msg[raw_msg.Length - 1] == '\0')
                return raw_msg.Substring(0, raw_msg.Length - 1);
            else
                return raw_msg;
        }

        /// <summary>
        /// Runs cdb over the report's dump.dmp with SOS loaded, an optional thread switch, the
        /// given command and "q", all in one -c string, for example -z "&lt;dir&gt;\dump.dmp"
        /// -lines -c ".load &lt;sos&gt;;~~[04D2]s;k;q". Each non-empty output line, with leading
        /// whitespace trimmed, goes to parse_callback until it returns false; the process tree is
        /// then killed. Returns false only when cdb could not be run, not when its output was
        /// unusable.
        /// </summary>
        private bool execute_cdb_command(string cmd, string dump_directory, string threadID, Func<string, bool> parse_callback)
        {
            string cdb_and_sos_dir = CrashDumper.Config.cdb_and_sos_files_dir;
            string cdb_executable = Path.Combine(cdb_and_sos_dir, @"cdb\cdb.exe");
            string sos_path = Path.Combine(cdb_and_sos_dir, @"cdb\sos.dll");
            if (!File.Exists(cdb_executable) || !File.Exists(sos_path))
            {
                m_logger.write_line("Skipping stack resolution since cdb/sos not found.");
                return false;
            }

            string dump_path = Path.Combine(dump_directory, "dump.dmp");
            // The dump path sits inside double quotes on the command line, so a quote in the path
            // would end that quoting early.
            if (dump_path.Contains('"'))
            {
                m_logger.error_write_line("Skipping stack resolution since dump path is invalid: " + dump_path);
                return false;
            }

            using Process cdb_process = new Process();
            cdb_process.StartInfo.FileName = cdb_executable;
            cdb_process.StartInfo.Arguments = $@"-z ""{dump_path}"" -lines -c "".load {sos_path};";

            if (threadID.Length > 0)
            {
                // The parse result is ignored: a value that is not decimal leaves 0, which formats
                // as "0000".
                UInt32.TryParse(threadID, out var hex_val);
                string hex_str = hex_val.ToString("X4");
                cdb_process.StartInfo.Arguments += $@"~~[{hex_str}]s;";
            }

            cdb_process.StartInfo.Arguments += cmd + @";q""";
            cdb_process.StartInfo.UseShellExecute = false;
            cdb_process.StartInfo.CreateNoWindow = true;
            cdb_process.StartInfo.RedirectStandardOutput = true;
            cdb_process.Start();
            while (!cdb_process.StandardOutput.EndOfStream)
            {
                string line = cdb_process.StandardOutput.ReadLine().TrimStart();
                if (line.Length > 0)
                {
                    if (!parse_callback(line))
                        break;
                }
            }
            cdb_process.Kill(true);

            return true;
        }

        /// <summary>
        /// Parses "!printexception" for the current exception, or for the given address, into the
        /// exception object address, an optional inner exception address and the frames listed
        /// after the "SP" header line. Returns null when the thread is unmanaged, when the object
        /// is already in ignored_exceptions, or when nothing was recognized.
        /// </summary>
        private Dictionary<string, object> execute_cdb_exception_command(string dump_directory, string threadId, List<string> ignored_exceptions, string exception_address = "")
        {
            bool is_a_stack_line = false;
            bool skip = false;
            StringBuilder sb = new StringBuilder();
            Dictionary<string, object> info = new Dictionary<string, object>();
            Stack stack = new Stack();
            execute_cdb_command("!printexception -lines " + exception_address, dump_directory, threadId, line => {

                if (is_a_stack_line)
                {
                    StackLine? stack_line = try_parse_stack_line(line, true);
                    if (stack_line != null)
                    {
                        stack.lines.Add((StackLine)stack_line);
                        sb.AppendLine(((StackLine)stack_line).special_formatted_line);
                    }
                }
                else
                {
                    if (line.StartsWith("The current thread is unmanaged"))
                    {
                        skip = true;
                        return false;
                    }

                    if (line.StartsWith("Exception object:"))
                    {
                        Match object_address = System.Text.RegularExpressions.Regex.Match(line, @":\s.*$");
                        // Everything after the first ": " is the address: "Exception object: ADDR"
                        // yields "ADDR".
                        info["exception_object"] = line.Substring(object_address.Index + 2, object_address.Value.Length - 2);

                        if (ignored_exceptions.Contains((string)info["exception_object"]))
                        {
                            skip = true;
                            return false;
                        }
                    }
                    else if (line.StartsWith("InnerException:"))
                    {
                        Match object_address = System.Text.RegularExpressions.Regex.Match(line, @"!PrintException\s[^ ]+\s", RegexOptions.IgnoreCase);
                        // Skips the 16 characters of "!PrintException " and the trailing space, so
                        // "... !PrintException ADDR to see more" yields "ADDR".
                        if (object_address.Success)
                            info["inner_exception_object"] = line.Substring(object_address.Index + 16, object_address.Value.Length - 17);
                    }
                    else if (line.StartsWith("SP"))
                    {
                        is_a_stack_line = true;
                    }
                    else if (line.StartsWith("StackTraceString"))
                    {
                        // The header lines end before StackTraceString, so reading stops there if
                        // no SP header has come first.
                        return false;
                    }
                }

                return true;
            });

            if (skip || info.Count == 0)
                return null;

            stack.special_formatted_stack = sb.ToString();
            info["stack"] = stack;

            return info;
        }

        /// <summary>
        /// Collects frames from the lines after the column header that starts with "Child", and
        /// stops at cdb's echoed "quit". Returns null when cdb cannot run or reports that the stack
        /// walk failed, which lets try_extract_stack fall back to another command.
        /// </summary>
        private Stack execute_cdb_stack_command(string cmd, string dump_directory, string threadID)
        {
            bool is_a_stack_line = false;
            StringBuilder sb = new StringBuilder();
            bool error = false;
            Stack stack = new Stack();
            if (!execute_cdb_command(cmd, dump_directory, threadID, line => 
            {
                if (line.StartsWith("Failed to start stack walk"))
                {
                    error = true;
                    return false;
                }

                if (line.StartsWith("quit"))
                    return false;

                if (is_a_stack_line)
                {
                    StackLine? stack_line = try_parse_stack_line(line);
                    if (stack_line != null)
                    {
                        stack.lines.Add((StackLine)stack_line);
                        sb.AppendLine(((StackLine)stack_line).special_formatted_line);
                    }
                }
                else if (line.StartsWith("Child"))
                    is_a_stack_line = true;

                return true;
            }))
                return null;

            if (error)
                return null;

            stack.special_formatted_stack = sb.ToString();
            return stack;
        }

        /// <summary>
        /// Accepts only lines starting with "srv*" or "cache*", compared with case; "SRV*x" is
        /// rejected.
        /// </summary>
        private static bool is_valid_symbol_store_path(string store)
        {
            if (store.Length < 4)
                return false;

            if (!store.StartsWith("srv*", false, System.Globalization.CultureInfo.InvariantCulture)
                && !store.StartsWith("cache*", false, System.Globalization.CultureInfo.InvariantCulture))
                return false;

            return true;
        }

        /// <summary>
        /// Writes nothing for a missing or blank stack. The name comes from the directory's last
        /// segment: "...\run1\" gives "run1_crash_call_stack.txt", or "_assert" instead of "_crash"
        /// for assertions; the custom message follows the stack on a new line.
        /// </summary>
        private void write_stack_file(string dump_directory, ref Stack stack, string custom_msg, bool assert)
        {
            if (stack == null || string.IsNullOrWhiteSpace(stack.special_formatted_stack))
            {
                m_logger.write_line("empty stack file nothing to write.");
                return;
            }

            string suffix = (assert ? "_assert" : "_crash");
            string stack_file_name = Path.GetFileName(dump_directory.TrimEnd(Path.DirectorySeparatorChar)) + suffix + "_call_stack.txt";
            File.WriteAllText(Path.Combine(dump_directory, stack_file_name), custom_msg == null ? stack.special_formatted_stack : stack.special_formatted_stack + Environment.NewLine + custom_msg);
        }

        /// <summary>
        /// Needs a configured cdb directory and a symbol_paths.txt with at least one valid store,
        /// otherwise it returns an empty Stack. Valid lines are joined with ';' into
        /// _NT_SYMBOL_PATH for this process, which the cdb child inherits. The managed stack from
        /// "!clrstack -f" is tried first, then the native "k" stack; if both fail, only the message
        /// is returned.
        /// </summary>
        private Stack try_extract_stack(string dump_directory, string threadID)
        {
            Stack stack = new();
            if (CrashDumper.Config.cdb_and_sos_files_dir == null || CrashDumper.Config.cdb_and_sos_files_dir.Length == 0)
            {
                m_logger.write_line("Skipping stack resolution since cdb path not given.");
                return stack;
            }

            string symbol_paths_file_path = Path.Combine(CrashDumper.Config.cdb_and_sos_files_dir, "symbol_paths.txt");
            if (!File.Exists(symbol_paths_file_path))
            {
                m_logger.write_line("Skipping stack resolution since no symbol store file not present at path: " + symbol_paths_file_path);
                return stack;
            }

            string symbol_path = "";
            string[] store_paths = File.ReadAllLines(symbol_paths_file_path);
            foreach (var store in store_paths)
            {
                if (is_valid_symbol_store_path(store))
                    symbol_path += store + ";";
            }

            if (symbol_path.Length > 0)
                Environment.SetEnvironmentVariable("_NT_SYMBOL_PATH", symbol_path);
            else
            {
                m_logger.write_line("Skipping stack resolution since no valid symbol store path available.");
                return stack;
            }

            stack = execute_cdb_stack_command("!clrstack -f", dump_directory, threadID);
            if (stack == null)
                stack = execute_cdb_stack_command("k", dump_directory, threadID);
            if (stack == null)
                return new Stack() { message = m_custom_stack_msg };

            //Below part relies on SOS and solve exception class specific information.
            List<string> ignored_exceptions = new List<string>();
            string exception_address = "";
            bool first_exception = true;
            Dictionary<string, object> info = null;
            // Follows the exception chain: each pass records the object in ignored_exceptions, so
            // a repeated object ends the walk, and moves to its inner exception. Frames of the
            // first exception are left out; those of each inner one are prepended. Outer O with
            // inner I: pass one records O and moves to I, pass two prepends I's frames and finds
            // no inner, so the loop ends.
            do
            {
                info = execute_cdb_exception_command(dump_directory, threadID, ignored_exceptions, exception_address);
                if (info != null)
                {
                    ignored_exceptions.Add((string)info["exception_object"]);
                    if (info.ContainsKey("inner_exception_object"))
                        exception_address = (string)info["inner_exception_object"];
                    else
                        exception_address = null;

                    if (!first_exception)
                    {
                        Stack exception_stack = (Stack)info["stack"];
                        stack.special_formatted_stack = exception_stack.special_formatted_stack + stack.special_formatted_stack;
                        foreach (var line in exception_stack.lines)
                            stack.lines.Add(line);
                    }
                    first_exception = false;
                }
            }
            while (info != null && exception_address != null);

            //Assert with stack:None will cause threadID to be empty.
            write_stack_file(dump_directory, ref stack, m_custom_stack_msg, (threadID.Length > 0));

            stack.message = m_custom_stack_msg;

            return stack;
        }

        /// <summary>
        /// Copies the exception union only for EXCEPTION_DEBUG_EVENT and leaves the ref argument
        /// unchanged otherwise.
        /// </summary>
        private bool try_extract_exception(DebugEvent debug_event, ref EXCEPTION_DEBUG_INFO exception)
        {
            if (debug_event.dwDebugEventCode == DEBUG_EVENT_CODE.EXCEPTION_DEBUG_EVENT)
            {
                exception = debug_event.Exception;
                return true;
            }
            return false;
        }

        private bool is_exception_filtered(EXCEPTION_CODE exception_code, EXCEPTION_CODE[] filters)
        {
            foreach (var filter in filters)
            {
                if (filter == exception_code)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Randomly named path under the given root, or under the system temp directory when none
        /// is given; the directory itself is not created here.
        /// </summary>
        private string generate_temp_dump_directory_path(string overwrite_root = null)
        {
            string start_directory = overwrite_root;
            if (start_directory == null)
                start_directory = Path.GetTempPath();
            return Path.Combine(start_directory, Path.GetRandomFileName());
        }

        /// <summary>
        /// Report directories are named by the current UTC time with invariant formatting, for
        /// example "2020-01-02_03.04.05" under m_dump_dir.
        /// </summary>
        private string generate_dump_directory_path()
        {
            string dump_root = m_dump_dir;
            DateTime report_time = DateTime.Now.ToUniversalTime();
            return Path.Combine(dump_root, report_time.ToString("yyyy-MM-dd_HH.mm.ss", System.Globalization.DateTimeFormatInfo.InvariantInfo));
        }

        private StackLine? try_parse_stack_line(string line, bool use_print_exception_frame_offset_pattern = false)
        {
            string offset_pattern;
            if (use_print_exception_frame_offset_pattern)
                offset_pattern = @"\+0[^ ]+ ";
            else
                offset_pattern = @"\s+\+\s+[0-9]+\s*(at)*\s*";

            Match offset_match = Regex.Match(line, offset_pattern);
            string symbol_part = line.Substring(0, offset_match.Index);
            string location_part = line.Substring(offset_match.Index + offset_match.Value.Length);

            Match module_match = Regex.Match(symbol_part, @"\b[\w\.]+![\w\.]+\b");
            if (!module_match.Success)
                return null;

            int separator_index = symbol_part.IndexOf("!", module_match.Index, StringComparison.OrdinalIgnoreCase);
            if (separator_index == -1)
                return null;

            string module_name = symbol_part.Substring(module_match.Index, separator_index - module_match.Index);
            string function = symbol_part.Substring(separator_index + 1);

            // Frames without a source location keep only module and function, and frames whose
            // module name contains one of the listed system module names are dropped entirely.
            if (location_part == string.Empty)
            {
                string lower_module_name = module_name.ToLower();
                if (new string[] { "kernelbase", "kernel32", "clr", "ucrtbase", "ntdll" }.Any(lower_module_name.Contains))
                    return null;

                StringBuilder module_line = new StringBuilder();
                module_line.Append("@");
                module_line.Append(module_name);
                module_line.Append("@");
                module_line.Append(function);

                return new StackLine()
                {
                    module = module_name,
                    file_name = "",
                    file_path = "",
                    pretty_file_line_number = "",
                    line_number = "",
                    function = function,
                    special_formatted_line = module_line.ToString()
                };
            }

            string line_separator_pattern;
            Match bracket_match = Regex.Match(location_part, @"\[.+\s+@\s+[0-9]+\]$");
            // The bracketed "[path @ line]" form loses its brackets and has the argument list
            // stripped from the function name; the other form splits "path:line" at the last
            // colon, so a drive letter colon stays in the path.
            if (bracket_match.Success)
            {
                line_separator_pattern = @"\s*@\s*";
                location_part = location_part.Substring(1, location_part.Length - 2);

                Match arguments_match = Regex.Match(function, @"\(.*\)\s*$");
                if (arguments_match.Success)
                    function = function.Substring(0, arguments_match.Index);
            }
            else
            {
                line_separator_pattern = ":";
            }

            Match line_separator_match = Regex.Match(location_part, line_separator_pattern, RegexOptions.RightToLeft);
            if (!line_separator_match.Success)
                return null;

            string file_path = location_part.Substring(0, line_separator_match.Index);
            string line_number = location_part.Substring(line_separator_match.Index + line_separator_match.Value.Length);

            StringBuilder formatted_line = new StringBuilder();
            formatted_line.Append("@");
            formatted_line.Append(module_name);
            formatted_line.Append("@");
            formatted_line.Append(Path.GetFileName(file_path));
            formatted_line.Append(" (");
            formatted_line.Append(line_number);
            formatted_line.Append("): ");
            formatted_line.Append(function);

            return new StackLine()
            {
                module = module_name,
                file_name = Path.GetFileName(file_path),
                file_path = Path.GetFullPath(file_path),
                pretty_file_line_number = Path.GetFileName(file_path) + ":" + line_number,
                line_number = line_number,
                function = function,
                special_formatted_line = formatted_line.ToString()
            };
        }

        /// <summary>
        /// Closes the progress window, then opens a StatusReport window on its own STA thread,
        /// counting it for wait_open_windows. With wait_next_action the caller blocks until the
        /// window sets next_action_event; the window thread's dispatcher is not shut down here, so
        /// the window can stay open after the caller moves on.
        /// </summary>
        public void show_report_overview(ReportInfoContext context, string dump_directory, bool disable_full_dump, List<StackLine> stack_lines, bool wait_next_action,
            Action on_full_dump, Action on_resume_app, Action on_wait_debugger, Action on_wait_remote_debugger, Action<string> remote_debugger_user_callback, Func<Action<string>, string> get_report_directory_for_jira_issue)
        {
            hide_progress_indicator();

            EventWaitHandle next_action_event = null;
            if (wait_next_action)
                next_action_event = new (false, EventResetMode.AutoReset);

            Thread thread = new Thread(() =>
            {
                Interlocked.Increment(ref m_open_window_count);
                var win = new WatchdogLib.src.Windows.StatusReport(context.title, dump_directory, context.message, disable_full_dump, stack_lines, next_action_event, 
                    on_wait_debugger, on_wait_remote_debugger, remote_debugger_user_callback, on_resume_app, on_full_dump, get_report_directory_for_jira_issue, m_open_window_semaphore, CrashDumper.Config.client_log_file, CrashDumper.Config.jira_project_key);
                win.Show();
                Dispatcher.Run();
            });

            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();

            if (wait_next_action)
                next_action_event.WaitOne();
        }

        /// <summary>
        /// Consumes one semaphore release per counted window, so it returns once every counted
        /// window has released the semaphore.
        /// </summary>
        public void wait_open_windows()
        {
            while (m_open_window_count > 0)
            {
                m_open_window_semaphore.WaitOne();
                Interlocked.Decrement(ref m_open_window_count);
            }
        }

        /// <summary>
        /// Same threading pattern as show_report_overview; with wait_next_action the caller blocks
        /// until the DebuggerWait window sets the event, which is how the suspended process is held
        /// until the user confirms.
        /// </summary>
        public void show_debugger_wait(bool wait_next_action, string override_title = null, string override_body = null)
        {
            EventWaitHandle next_action_event = null;
            if (wait_next_action)
                next_action_event = new EventWaitHandle(false, EventResetMode.AutoReset);

            Thread thread = new Thread(() =>
            {
                var win = new DebuggerWait(override_title, override_body, next_action_event);
                win.Show();
                Dispatcher.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();

            if (wait_next_action)
                next_action_event.WaitOne();
        }

        /// <summary>
        /// Reads the PE headers of the file and reports whether its CLI header entry is non-zero. A
        /// zero PE header pointer falls back to 0x80, and files too short for the needed headers
        /// return false. For a PE32 image whose header is at 0x80, the CLI entry is read at 0x80 +
        /// 232 = 360; for PE32+ the offset is 248.
        /// </summary>
        public static bool is_managed_assembly(string fileName)
        {
            using (Stream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            using (System.IO.BinaryReader binaryReader = new BinaryReader(stream))
            {
                if (stream.Length < 64)
                {
                    return false;
                }

                //PE Header starts @ 0x3C (60). Its a 4 byte header.
                stream.Position = 0x3C;
                uint peHeaderPointer = binaryReader.ReadUInt32();
                if (peHeaderPointer == 0)
                {
                    peHeaderPointer = 0x80;
                }

                // Ensure there is at least enough room for the following structures:
                //     24 byte PE Signature & Header
                //     28 byte Standard Fields         (24 bytes for PE32+)
                //     68 byte NT Fields               (88 bytes for PE32+)
                // >= 128 byte Data Dictionary Table
                if (peHeaderPointer > (stream.Length - 256))
                {
                    return false;
                }

                // Check for "PE\0\0" before "L\01" (0x00004550 0x0000014C).
                stream.Position = peHeaderPointer;
                if (binaryReader.ReadUInt32() != 0x00004550) // PE\0\0, little-endian
                {
                    return false;
                }

                // Skip over the PEHeader fields.
                stream.Position += 20;

                const ushort PE32 = 0x10b;
                const ushort PE32Plus = 0x20b;

                // Read PE magic number from Standard Fields to determine format.
                var peFormat = binaryReader.ReadUInt16();
                if (peFormat != PE32 && peFormat != PE32Plus)
                {
                    return false;
                }

                // Read CLI header RVA from the Data Dictionary (len 128). It should be non-zero if the
                // image has CLI data. The RVA is in different places depending on the format.
                ushort dataDictionaryStart = (ushort)(peHeaderPointer + (peFormat == PE32 ? 232 : 248));
                stream.Position = dataDictionaryStart;

                uint cliHeaderRva = binaryReader.ReadUInt32();
                if (cliHeaderRva == 0)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Terminates the debuggee immediately in response to the "kp" command.
        /// </summary>
        private void kill_process()
        {
            Process p = Process.GetProcessById(m_pid);
            p.Kill();
        }
    }
}
