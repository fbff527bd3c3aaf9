/*
 * Shows the details of one report (context, message, stack lines and the contents of a log file)
 * and offers actions on the paused application. Each action button disables the action buttons,
 * runs its caller-supplied callback on the UI thread, and then sets the shared next-action event
 * that the waiting side uses to continue. The page can also open a stack frame's source file, or
 * the dump file, in a running Visual Studio instance through late-bound COM calls. It unzips a
 * zipped dump into a temp folder once and reuses that copy, and it navigates to a user-selection
 * page or an issue-creation page.
 */
using static WatchdogLib.Debugger;
using FontAwesome6.Svg;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Policy;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using WatchdogLib.src.Windows.Pages;

namespace WatchdogLib.src.Windows
{
    public partial class StatusReportPage: Page
    {
        /// <summary>
        /// The hosting window; the page activates, minimizes and closes it, since a Page cannot do
        /// these things itself.
        /// </summary>
        private Window m_creator_window;
        /// <summary>
        /// Shared with StatusReport, which also sets it when the window closes, so one action can
        /// set it twice.
        /// </summary>
        private readonly EventWaitHandle m_next_action_event;
        private readonly string m_report_directory;
        private Action m_on_wait_for_debugger;
        private Action m_on_wait_remote_debugger;
        private Action<string> m_remote_debugger_user_callback;
        private Action m_on_resume_app;
        private Action m_on_dump_full_memory;
        /// <summary>
        /// Passed unchanged to CreateJiraIssuePage; when null, the issue button starts disabled.
        /// </summary>
        private Func<Action<string>, string> m_get_report_directory_for_jira_issue;
        /// <summary>
        /// The text of the stack lines most recently added to the selection, one per line, which
        /// Ctrl+C copies.
        /// </summary>
        private string m_stack_trace_last_selection = "";
        private string m_project_key;

        /// <summary>
        /// Set after a successful extraction, so later clicks open this path without unzipping
        /// again.
        /// </summary>
        private string full_dump_unzipped_path_in_tmp = null;

        public StatusReportPage(
           Window creator_window,
           string report_context,
           string report_directory,
           string message,
           bool disable_full_dump,
           List <StackLine> stack_lines,
           EventWaitHandle next_action_event,
           Action on_wait_for_debugger,
           Action on_wait_remote_debugger,
           Action <string> remote_debugger_user_callback,
           Action on_resume_app,
           Action on_dump_full_memory,
           Func <Action <string>, string> get_report_directory_for_jira_issue,
           string log_file_view_path,
           string project_key)
        {
            this.InitializeComponent();
            this.m_creator_window = creator_window;
            this.m_project_key = project_key;
            this.m_next_action_event = next_action_event;
            this.m_report_directory = report_directory;
            this.m_on_wait_for_debugger = on_wait_for_debugger;
            this.m_on_wait_remote_debugger = on_wait_remote_debugger;
            this.m_remote_debugger_user_callback = remote_debugger_user_callback;
            this.m_on_resume_app = on_resume_app;
            this.m_on_dump_full_memory = on_dump_full_memory;
            this.m_get_report_directory_for_jira_issue = get_report_directory_for_jira_issue;

            if (on_dump_full_memory == null)
            {
                // Without a dump callback, the button is removed from the layout rather than
                // disabled.
                this.ButtonOverview.Children.Remove(this.DumpFullMemoryButton);
            }
            // The debug group needs both the resume and the local-debugger callbacks; the
            // remote-debugger callback is not checked here.
            if (on_resume_app == null || on_wait_for_debugger == null)
            {
                this.ButtonOverview.Children.Remove(this.DebugButtons);
            }
            this.ReportContext.Text = report_context;
            // A null or whitespace-only message keeps the XAML default text.
            if (message != null && message.Trim().Length > 0)
            {
                MessageBlock.Text = message;
            }
            this.StackLines.ItemsSource = stack_lines;
            if (File.Exists(log_file_view_path))
            {
                // FileShare.ReadWrite lets the log be read while another process still has it open
                // for writing.
                using (var fs = new FileStream(log_file_view_path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (var tr = new StreamReader(fs, Encoding.Default))
                    {
                        LogView.Text = tr.ReadToEnd();
                    }
                }
            }
            m_creator_window.Activate();
            // Moves to the end so the latest log lines are visible; when no log was loaded this
            // simply places the caret at 0.
            LogView.CaretIndex = LogView.Text.Length;
            LogView.ScrollToEnd();
            // The issue button stays enabled only if a directory provider exists and the
            // configured upload path names an existing directory.
            if (get_report_directory_for_jira_issue == null || CrashDumper.Config.dump_upload_path == null ||
                !Directory.Exists(CrashDumper.Config.dump_upload_path))
            {
                CreateJiraIssueButton.IsEnabled = false;
                CreateJiraIssueButton.Background = new SolidColorBrush(Colors.LightGray);
            }
            if (disable_full_dump)
            {
                this.DumpFullMemoryButton.IsEnabled = false;
                this.DumpFullMemoryButton.Background = new SolidColorBrush(Colors.LightGray);

            }
            // Without a tools directory, the issue button is removed outright, which supersedes
            // the disabling above.
            if (CrashDumper.Config.tools_dir == null)
            {
                this.ReportButtons.Children.Remove(this.CreateJiraIssueButton);
            }

            UpdateLayout();
        }

        #region Click Events
        /// <summary>
        /// The callback finishes before the event is set, so the waiting side sees its effects.
        /// </summary>
        private void OnWaitForDebuggerClick(object sender, RoutedEventArgs e)
        {
            DisableButtons();
            if (this.m_on_wait_for_debugger != null)
                this.m_on_wait_for_debugger();
            if (this.m_next_action_event != null)
            {
                this.m_next_action_event.Set();
            }
        }

        /// <summary>
        /// Disables the buttons, runs the remote-debugger callback, and shows the user-selection
        /// page; it then waits until a user is picked before setting the next-action event.
        /// </summary>
        private async void OnWaitRemoteDebuggerClick(object sender, RoutedEventArgs e)
        {
            DisableButtons();
            if (this.m_on_wait_remote_debugger != null)
                this.m_on_wait_remote_debugger();
            // The selection callback sets this event; the using declaration disposes it when the
            // method completes after the await.
            using var user_selected_event = new EventWaitHandle(false, EventResetMode.AutoReset);
            NavigationService.Navigate(new SelectUserPage((user_id) =>
            {
                // Passes the chosen user to the caller first, then releases the wait below.
                this.m_remote_debugger_user_callback(user_id);
                user_selected_event.Set();
            }));

            // The wait runs on a thread-pool thread because the selection happens on the UI
            // thread, and blocking the UI thread here would stop that selection from ever
            // occurring.
            await Task.Run(() =>
            {
                user_selected_event.WaitOne();
            });
            if (this.m_next_action_event != null)
            {
                this.m_next_action_event.Set();
            }
        }

        private void OnResumeApplicationClick(object sender, RoutedEventArgs e)
        {
            DisableButtons();
            if (this.m_on_resume_app != null)
                this.m_on_resume_app();
            if (this.m_next_action_event != null)
            {
                this.m_next_action_event.Set();
            }
        }

        private void OnDumpFullMemoryClick(object sender, RoutedEventArgs e)
        {
            DisableButtons();
            if (this.m_on_dump_full_memory != null)
                this.m_on_dump_full_memory();
            // Closing the host window runs StatusReport.OnClosing, which sets the event and
            // releases the semaphore before the explicit Set below.
            this.m_creator_window.Close();
            if (this.m_next_action_event != null)
            {
                this.m_next_action_event.Set();
            }
        }

        private void OnCreateJiraIssueClick(object sender, RoutedEventArgs e)
        {
            // Passes this page and the directory provider on; unlike the action buttons, this
            // leaves the buttons enabled.
            this.NavigationService.Navigate(new CreateJiraIssuePage(this, this.m_project_key, m_get_report_directory_for_jira_issue));
        }        

        /// <summary>
        /// Greys out every action button; the open-dump button and the stack list remain usable.
        /// </summary>
        private void DisableButtons()
        {
            this.ResumeApplicationButton.IsEnabled = false;
            this.DumpFullMemoryButton.IsEnabled = false;
            this.WaitForDebuggerButton.IsEnabled = false;
            this.WaitRemoteDebuggerButton.IsEnabled = false;
            this.CreateJiraIssueButton.IsEnabled = false;

            this.ResumeApplicationButton.Background = new SolidColorBrush(Colors.LightGray);
            this.DumpFullMemoryButton.Background = new SolidColorBrush(Colors.LightGray);
            this.WaitForDebuggerButton.Background = new SolidColorBrush(Colors.LightGray);
            this.WaitRemoteDebuggerButton.Background = new SolidColorBrush(Colors.LightGray);
            this.CreateJiraIssueButton.Background = new SolidColorBrush(Colors.LightGray);
        }

        /// <summary>
        /// Gets the running DTE object by its ProgID, opens the file through
        /// ItemOperations.OpenFile, activates both the window and its document, then focuses the
        /// window. It returns the window so the caller can move its selection. Every step is a
        /// late-bound call, so an unavailable instance or a failing member throws, and callers
        /// catch that.
        /// </summary>
        private static object open_file_in_visualstudio(string file)
        {
            object dte = Marshal2.GetActiveObject("VisualStudio.DTE");
            object items = dte.GetType().InvokeMember("ItemOperations", BindingFlags.GetProperty, null, dte, null);
            object window = items.GetType().InvokeMember("OpenFile", BindingFlags.InvokeMethod, null, items, new object[] { file });
            object document = window.GetType().InvokeMember("Document", BindingFlags.GetProperty, null, window, null);
            window.GetType().InvokeMember("Activate", BindingFlags.InvokeMethod, null, window, null);
            document.GetType().InvokeMember("Activate", BindingFlags.InvokeMethod, null, document, null);
            window.GetType().InvokeMember("SetFocus", BindingFlags.InvokeMethod, null, window, null);
            return window;
        }

        private static void goto_line_at_window(object window, int line)
        {
            // The true argument to GotoLine selects the whole target line; DTE line numbers start
            // at 1.
            object selection = window.GetType().InvokeMember("Selection", BindingFlags.GetProperty, null, window,
                null);
            selection.GetType().InvokeMember("GotoLine", BindingFlags.InvokeMethod, null, selection,
                new object[] { line, true });
        }

        #region Stack Trace
        protected void StackLines_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            StackLine? item = ((FrameworkElement)e.OriginalSource).DataContext as StackLine?;
            // The double-clicked element's DataContext supplies the StackLine; clicks on unbound
            // elements, or on frames whose file is not on disk, do nothing.
            if (item == null || !File.Exists(item.Value.file_path))
            {
                return;
            }

            // Any COM failure, such as no running instance, is swallowed, so the double-click has
            // no visible effect.
            try
            {
                var file = open_file_in_visualstudio(item.Value.file_path);
                if (Int32.TryParse(item.Value.line_number, out int line))
                {
                    goto_line_at_window(file, line);
                }                
            }
            catch(Exception)
            { }            
        }

        protected void OnOpenReportDirectoryClick(object sender, MouseButtonEventArgs e)
        {
            if (File.Exists(this.m_report_directory))
            {
                return;
            }
            var explorer_start_info = new ProcessStartInfo("explorer.exe");
            // ArgumentList passes the path as a single argument even when it contains spaces; a
            // null directory becomes an empty argument.
            explorer_start_info.ArgumentList.Add(this.m_report_directory ?? "");
            Process.Start(explorer_start_info);

        }

        /// <summary>
        /// Looks first for an already extracted temp dump, then for dump.dmp in the report
        /// directory, then for a zip named after that directory. For example, a directory ending in
        /// "abc" is searched for abc\dump.dmp and then abc\abc.zip.
        /// </summary>
        protected async void OnOpenDumpFileClick(object sender, MouseButtonEventArgs e)
        {
            var dump_file = Path.Combine(this.m_report_directory, "dump.dmp");
            if (this.full_dump_unzipped_path_in_tmp != null)
            {
                dump_file = this.full_dump_unzipped_path_in_tmp;
            }
            else if(!File.Exists(dump_file))
            {
                string zipped = Path.GetFileName(this.m_report_directory) + ".zip";
                var zip_file_path = Path.Combine(this.m_report_directory, zipped);
                if (!File.Exists(zip_file_path))
                {
                    // When neither file exists, the button is disabled with an explanatory
                    // tooltip, so later clicks cannot reach this code again.
                    var tooltip = new ToolTip();
                    tooltip.Content = "You created a full dump but we don't know where it is located.";
                    this.OpenDumpFileButton.IsEnabled = false;
                    this.OpenDumpFileButton.Background = new SolidColorBrush(Colors.LightGray);
                    this.OpenDumpFileButton.ToolTip = tooltip;
                    return;
                }
                else
                {
                    this.OpenDumpFileButtonSpinner.Visibility = Visibility.Visible;
                    await Task.Run(() =>
                    {
                        // GetRandomFileName yields a new name, so the delete below only matters if
                        // that name already exists.
                        var extract_dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                        if (Directory.Exists(extract_dir))
                        {
                            Directory.Delete(extract_dir, true);
                        }
                        Directory.CreateDirectory(extract_dir);
                        try
                        {
                            System.IO.Compression.ZipFile.ExtractToDirectory(zip_file_path, extract_dir);
                        }
                        catch (Exception)
                        {
                            // A corrupt or unreadable archive leaves dump_file missing, so the
                            // click ends below without opening anything.
                            return;
                        }
                        // Expects dump.dmp at the archive root; if it is absent, the File.Exists
                        // check below ends the click.
                        this.full_dump_unzipped_path_in_tmp = Path.Combine(extract_dir, "dump.dmp");
                        // dump_file is captured by the lambda, so this assignment is visible after
                        // the await.
                        dump_file = this.full_dump_unzipped_path_in_tmp;
                    });
                    // The spinner hides after the task ends, whether or not extraction succeeded.
                    this.OpenDumpFileButtonSpinner.Visibility = Visibility.Collapsed;
                }

            }

            // Catches a failed extraction, or an archive without dump.dmp, before any COM call is
            // made.
            if (!File.Exists(dump_file))
            {
                return;
            }

            try
            {
                open_file_in_visualstudio(dump_file);
            }
            catch (Exception)
            {
            }
        }


        #endregion

        #endregion

        #region TitleBar Buttons
        protected void OnMinimizeClick(object sender, RoutedEventArgs e)
        {
            this.m_creator_window.WindowState = WindowState.Minimized;
        }

        protected void OnWindowClose(object sender, RoutedEventArgs e)
        {
            this.m_creator_window.Close();
        }
        #endregion

        private void StackLinesSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var stack_trace_text = new StringBuilder();
            // Keeps only the items added by this change, each through its ToString, and replaces
            // the previously recorded text.
            foreach (var added in e.AddedItems)
            {
                stack_trace_text.AppendLine(added.ToString());
            }
            this.m_stack_trace_last_selection = stack_trace_text.ToString();
        }

        private void OnStackTraceKeyDown(object sender, KeyEventArgs e)
        {
            // Requires Ctrl alone as the modifier, so Ctrl+Shift+C does not copy; an empty
            // selection copies an empty string.
            if(e.Key == Key.C && Keyboard.Modifiers == ModifierKeys.Control)
            {
                Clipboard.SetDataObject(this.m_stack_trace_last_selection);
            }
        }

    }
}
