/*
 * Sets up the app at startup: the machine name becomes the device id, and the local database is
 * migrated, checked, cleaned and compacted before it is wrapped in the shared FlashDb repository.
 * A stored username and token restore the session with the last saved credits and counts and open
 * the main window; otherwise the login window opens.
 */
using System;
using System.Windows;
using PhoneFlash.DB;
using PhoneFlash.Services;
using PhoneFlash.Utilities;
using PhoneFlash.Views;

namespace PhoneFlash
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public static FlashTransactionRepo FlashDb { get; private set; }

        /// <summary>
        /// This computer's id, sent with each flash.
        /// </summary>
        public static string DeviceId { get; private set; }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            DeviceId = Environment.MachineName;

            var db = new DB.FlashDb();
            new DbMigration(db).Run();
            var maintenance = new DbMaintenance(db);
            // A failed check is only logged; startup carries on with the same database.
            if (!maintenance.CheckIntegrity())
                Logger.error("Database integrity check failed: " + db.GetDatabasePath());
            maintenance.CleanupOldData();
            maintenance.Vacuum();
            FlashDb = new FlashTransactionRepo(db);

            UserSettings settings = UserSettings.Load();
            if (!string.IsNullOrEmpty(settings.Username) && !string.IsNullOrEmpty(settings.Token))
            {
                UserState.Instance.Username = settings.Username;
                UserState.Instance.Token = settings.Token;
                // These are the counts saved last time; MainWindow refreshes them from the server
                // once it has loaded.
                UserState.Instance.UpdateFromServer(settings.Credits, settings.TotalBurns);
                new MainWindow().Show();
            }
            else
            {
                // No stored login: the user logs in first.
                new LoginWindow().Show();
            }
        }
    }
}
