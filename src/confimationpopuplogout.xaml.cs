/*
 * Confirms logging out. On confirmation it blanks the stored email and password, persists the
 * settings, and opens a fresh main window. It then closes every other open window, this popup
 * included. The cancel and close buttons only dismiss the popup. Like the other popups, it opens
 * offset from a saved window position and can be dragged by its body.
 */
using QRCodeGenerator.Properties;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace QRCodeGenerator
{
    /// <summary>
    /// Interação lógica para confimationpopuplogout.xam
    /// </summary>
    public partial class confirmationpopuplogout : Window
    {
        public confirmationpopuplogout()
        {
            InitializeComponent();
            // An exception while positioning is swallowed, so the popup falls back to its default
            // location.
            try
            {
                LoadWindowPosition();
            }
            catch (Exception ex)
            {

            }
        }
        private void LoadWindowPosition()
        {
            double savedLeft = Settings.Default.WindowLeft;
            double savedTop = Settings.Default.WindowTop;

            // Both saved coordinates must be within 0 and the virtual screen bounds. A saved (200,
            // 100) becomes (240, 170).
            if (savedLeft >= 0 && savedTop >= 0 &&
                savedLeft <= SystemParameters.VirtualScreenWidth &&
                savedTop <= SystemParameters.VirtualScreenHeight)
            {
                this.Left = savedLeft + 40; // Offset to the right
                this.Top = savedTop + 70;   // Offset to the bottom
            }

        }
        private void savebtn_Click(object sender, RoutedEventArgs e)
        {
            // Blank strings replace the stored credentials, and Save writes them out so the next
            // launch starts with none.
            Properties.Settings.Default.Email = "";
            Properties.Settings.Default.Password = "";
            // Save the settings to persist them for the next time the application runs
            Properties.Settings.Default.Save();
            // The new main window is shown before the others are closed, so at least one window
            // stays open; closing everything first could end the application under WPF's default
            // shutdown mode.
            MainWindow objMainWindow = new MainWindow();
            objMainWindow.Show();
            // ToList takes a snapshot, because closing windows changes Application.Current.Windows
            // during the loop.
            foreach (Window window in Application.Current.Windows.OfType<Window>().ToList())
            {
                if (window != objMainWindow)
                {                    
                    window.Close();
                }
            }
        }

        private void cancelbtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if(e.ButtonState == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }
    }
}
