/*
 * Hosts one view at a time in MainContent, starting with BurningView, and binds the header to
 * UserState. Once loaded, and only with a session, it flags unsynced local flashes and tries to
 * sync completed ones. It then copies the user's credits and count from the server into UserState
 * and the settings file, and finally shows the site-wide total.
 */
using System.Windows;
using System.Windows.Controls;
using PhoneFlash.Services;
using PhoneFlash.Utilities;
using PhoneFlash.Views;

namespace PhoneFlash
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            // The top line is bound to UserState, which raises PropertyChanged.
            DataContext = UserState.Instance;
            ShowView(new BurningView(this));
        }

        public void ShowView(UserControl view)
        {
            MainContent.Content = view;
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string username = UserState.Instance.Username;
            string token = UserState.Instance.Token;
            // Without a session nothing is fetched, and the shown values stay as they are.
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(token))
                return;

            UserState.Instance.HasUnsynced = App.FlashDb.HasUnsyncedTransactions(username);
            await FlashSyncService.TrySyncCompletedFlashesAsync(token, username);

            BurnCountResult user = await BurnService.GetUserBurnAsync(token);
            if (user.Success)
            {
                UserState.Instance.UpdateFromServer(user.Credits, user.NewTotal);
                // Saving these lets the next start show them before the server answers.
                UserSettings settings = UserSettings.Load();
                settings.Credits = user.Credits;
                settings.TotalBurns = user.NewTotal;
                settings.Save();
            }

            BurnCountResult total = await BurnService.GetTotalBurnsAsync();
            if (total.Success)
                TxtSiteTotal.Text = total.NewTotal.ToString();
        }
    }
}
