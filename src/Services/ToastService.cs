using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace QRCodeGenerator.Services
{
    public static class ToastService
    {
        /// <summary>
        /// Shows the message in the window's ToastPresenter and takes it away after three seconds.
        /// </summary>
        public static void ShowToast(Window window, string message)
        {
            var presenter = (ContentPresenter)window.FindName("ToastPresenter");
            var notification = new ToastNotification();
            notification.toast.Text = message;
            presenter.Content = notification;

            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
            timer.Tick += (sender, e) =>
            {
                timer.Stop();
                // A newer toast may have taken its place in the meantime.
                if (presenter.Content == notification)
                {
                    presenter.Content = null;
                }
            };
            timer.Start();
        }
    }
}
