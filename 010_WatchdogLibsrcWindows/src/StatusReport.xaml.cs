/*
 * Hosts the status report page in a draggable window and ties the window's lifetime to two
 * synchronization objects owned by the caller. Everything the user sees lives in StatusReportPage,
 * which receives this window along with every callback and path, and which closes or minimizes
 * this window itself. On closing, the window sets the next-action event, so a thread waiting on it
 * wakes even when the user closes without picking an action, and it releases one count of the
 * shared semaphore.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using WatchdogLib.src.Windows.Pages;
using static WatchdogLib.Debugger;

namespace WatchdogLib.src.Windows
{
    public partial class StatusReport: Window
    {
        /// <summary>
        /// May be null, in which case closing signals nothing.
        /// </summary>
        private readonly EventWaitHandle m_next_action_event;
        /// <summary>
        /// OnClosing releases one count on it each time it runs.
        /// </summary>
        private Semaphore m_open_window_sem;
        public StatusReport(
           string report_context,
           string report_directory,
           string message,
           bool disable_full_dump,
           List <StackLine> stack_lines,
           EventWaitHandle next_action_event,
           System.Action on_wait_for_debugger,
           System.Action on_wait_remote_debugger,
           System.Action<string> remote_debugger_user_callback,
           System.Action on_resume_app,
           System.Action on_dump_full_memory,
           System.Func<System.Action<string>, string> get_report_directory_for_jira_issue,
           Semaphore open_window_sem,
           string log_file_view_path,
           string project_key)
        {
            this.InitializeComponent();
            m_open_window_sem = open_window_sem;
            this.m_next_action_event = next_action_event;
            this.frame.Navigate(new WatchdogLib.src.Windows.StatusReportPage(this, report_context, report_directory, message, disable_full_dump,
                stack_lines, next_action_event, on_wait_for_debugger, on_wait_remote_debugger, remote_debugger_user_callback,
                on_resume_app, on_dump_full_memory, get_report_directory_for_jira_issue, log_file_view_path, project_key));

            this.UpdateLayout();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Setting the event here covers closing through the title bar or by any other route,
            // not only through the page's action buttons.
            if (this.m_next_action_event != null)
            {
                this.m_next_action_event.Set();
            }
            this.m_open_window_sem.Release();
        }

        protected void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            this.DragMove();
        }

        protected void OnWindowClose(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
