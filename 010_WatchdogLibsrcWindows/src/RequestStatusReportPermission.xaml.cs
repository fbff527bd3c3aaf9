/*
 * Asks the user a yes/no question in a draggable window, runs the caller's action for the chosen
 * answer, and then closes. The title and body keep their XAML text unless non-null replacements
 * are passed in. The hover handlers move the default-button state: No becomes the default when the
 * pointer enters it, and loses that state when the pointer leaves it or enters Yes.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace WatchdogLib.src.Windows
{
    public partial class RequestStatusReportPermission: Window
    {
        private Action on_yes_click;
        private Action on_no_click;

        /// <summary>
        /// The No action comes before the Yes action in the argument list, which is the reverse of
        /// the field order below.
        /// </summary>
        public RequestStatusReportPermission(Action on_no_click, Action on_yes_click, string? question_title = null, string ? question_body = null)
        {
            InitializeComponent();
            if (question_title != null)
            {
                this.QuestionTitle.Text = question_title;
            }
            if (question_body != null)
            {
                this.QuestionBody.Text = question_body;
            }
            this.on_yes_click = on_yes_click;
            this.on_no_click = on_no_click;
            this.Activate();
        }

        #region Click Handlers
        private void OnNoClick(object sender, RoutedEventArgs e)
        {
            // Either action may be null; the window closes in every case.
            if (this.on_no_click != null)
                this.on_no_click();
            this.Close();
        }

        private void OnYesClick(object sender, RoutedEventArgs e)
        {
            if (this.on_yes_click != null)
                this.on_yes_click();
            this.Close();
        }
        #endregion

        #region Hover Events

        private void OnNoButtonMouseLeave(object sender, MouseEventArgs e)
        {
            this.NoButton.IsDefault = false;
        }

        /// <summary>
        /// Entering Yes clears No's default state, so Enter no longer triggers No while the pointer
        /// is over Yes.
        /// </summary>
        private void OnYesButtonMouseEnter(object sender, MouseEventArgs e)
        {
            this.NoButton.IsDefault = false;
        }

        private void OnNoMouseButtonEnter(object sender, MouseEventArgs e)
        {
            this.NoButton.IsDefault = true;
        }
        #endregion

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            this.DragMove();
        }
    }
}
