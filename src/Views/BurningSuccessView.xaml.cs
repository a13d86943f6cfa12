/*
 * A view whose back button puts a new BurningView into the MainWindow it was given, replacing this
 * one.
 */
using System.Windows;
using System.Windows.Controls;

namespace PhoneFlash.Views
{
    /// <summary>
    /// Interaction logic for BurningSuccessView.xaml
    /// </summary>
    public partial class BurningSuccessView : UserControl
    {
        private readonly MainWindow _mainWindow;

        public BurningSuccessView(MainWindow mainWindow)
        {
            InitializeComponent();
            _mainWindow = mainWindow;
        }

        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow.ShowView(new BurningView(_mainWindow));
        }
    }
}
