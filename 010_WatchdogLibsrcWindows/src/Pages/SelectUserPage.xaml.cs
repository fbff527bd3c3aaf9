/*
 * Page where the user picks a user. The callback given to the constructor receives the chosen
 * item's Id, and then the page navigates back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WatchdogLib.src.Windows.Providers;

namespace WatchdogLib.src.Windows.Pages
{
    public partial class SelectUserPage : Page
    {
        private Action<string> select_user;
        public SelectUserPage(Action<string> select_user)
        {
            this.InitializeComponent();
            this.select_user = select_user;
        }

        private void OnSelectClick(object sender, RoutedEventArgs e)
        {
            // Nothing happens until the input passes validation, so the callback never sees an
            // invalid choice.
            if (!this.UserInput.Validate())
            {
                return;
            }

            this.select_user.Invoke(UserInput.Value().Id);
            base.NavigationService.GoBack();
        }
    }
}
