/*
 * Signs in through AuthService. A failure shows the site's message. A success stores the username
 * and token in the settings file and in UserState, then swaps this window for a new MainWindow.
 */
using System.Windows;
using PhoneFlash.Services;
using PhoneFlash.Utilities;

namespace PhoneFlash.Views
{
    /// <summary>
    /// Interaction logic for LoginWindow.xaml
    /// </summary>
    public partial class LoginWindow : Window
    {
        public LoginWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Opens with a message, for example after the session expired.
        /// </summary>
        public LoginWindow(string message) : this()
        {
            TxtMessage.Text = message;
        }

        private async void BtnLogin_Click(object sender, RoutedEventArgs e)
        {
            string username = TxtUsername.Text.Trim();
            // Disabled while the request runs, so a second click starts no second login; both
            // outcomes enable it again.
            BtnLogin.IsEnabled = false;
            TxtMessage.Text = "";

            AuthResult result = await AuthService.LoginAsync(username, TxtPassword.Password);
            BtnLogin.IsEnabled = true;
            if (!result.Success)
            {
                TxtMessage.Text = result.Message;
                return;
            }

            // Loading first keeps the stored credits and counts, since Save writes the whole
            // object.
            UserSettings settings = UserSettings.Load();
            settings.Username = username;
            settings.Token = result.Token;
            settings.Save();

            UserState.Instance.Username = username;
            UserState.Instance.Token = result.Token;

            MainWindow mainWindow = new MainWindow();
            // Made the application's main window so that AppHelper.ShowLoginWindow closes this
            // window on logout, rather than the already closed login window.
            Application.Current.MainWindow = mainWindow;
            mainWindow.Show();
            Close();
        }
    }
}
