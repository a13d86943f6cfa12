using System.Windows;
using PhoneFlash.Services;
using PhoneFlash.Views;

namespace PhoneFlash.Utilities
{
    public static class AppHelper
    {
        /// <summary>
        /// Logs the user out of this session and replaces the main window with the login window,
        /// which shows the message.
        /// </summary>
        public static void ShowLoginWindow(string message)
        {
            UserState.Instance.Reset();
            LoginWindow loginView = new LoginWindow(message);
            loginView.Show();
            Application.Current.MainWindow?.Close();
        }
    }
}
