/*
 * Shows a small draggable progress window that asks a caller-supplied provider for text every
 * three seconds on the UI thread and displays what it returns. The text block is hidden whenever
 * the provider returns null. The polling timer starts in the constructor and stops when the window
 * closes.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace WatchdogLib.src.Windows
{
    public partial class ReportInProgress: Window
    {
        Func<string> m_progress_provider;
        private DispatcherTimer m_progress_update_timer;

        public ReportInProgress(Func<string> progress_provider)
        {
            InitializeComponent();
            this.m_progress_provider = progress_provider;
            this.m_progress_update_timer = new DispatcherTimer();
            this.m_progress_update_timer.Tick += this.UpdateProgress;
            this.m_progress_update_timer.Interval = new TimeSpan(0, 0, 3);
            this.m_progress_update_timer.Start();
            // Stops polling once the window has closed; otherwise the timer would keep calling the
            // provider for a window that no longer shows anything.
            this.Closed += (sender, e) => this.m_progress_update_timer.Stop();
            // Stays hidden until the first tick, so no progress text appears for the first three
            // seconds.
            this.ProgressInfoTextBlock.Visibility = Visibility.Collapsed;
            this.Activate();
        }

        private void UpdateProgress(object sender, EventArgs e)
        {
            string text = m_progress_provider();
            // Only null hides the block; an empty string still leaves it visible with no text.
            if(text != null)
            {
                this.ProgressInfoTextBlock.Text = text;
                this.ProgressInfoTextBlock.Visibility = Visibility.Visible;
            }
            else
            {
                this.ProgressInfoTextBlock.Visibility = Visibility.Collapsed;
            }
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            this.DragMove();
        }
    }
}
