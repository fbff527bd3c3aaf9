using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace WatchdogLib.src.Windows
{
    /// <summary>
    /// Shown while the debuggee is suspended and detached, so that another debugger can attach. The
    /// waiting side resumes the debuggee once the next-action event is set.
    /// </summary>
    public partial class DebuggerWait: Window
    {
        private readonly EventWaitHandle m_next_action_event;

        /// <summary>
        /// A null title or body keeps the text from the XAML.
        /// </summary>
        public DebuggerWait(string override_title, string override_body, EventWaitHandle next_action_event)
        {
            InitializeComponent();
            if (override_title != null)
            {
                this.WaitTitle.Text = override_title;
            }
            if (override_body != null)
            {
                this.WaitBody.Text = override_body;
            }
            this.m_next_action_event = next_action_event;
            this.Activate();
        }

        private void OnResumeClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Every close path sets the event, so the debuggee is never left suspended.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (this.m_next_action_event != null)
            {
                this.m_next_action_event.Set();
            }
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            this.DragMove();
        }
    }
}
