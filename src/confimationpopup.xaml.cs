/*
 * Asks the user to confirm cancelling one order and hands that order's id back to the orders list
 * window that opened it, which does the cancelling. The constructor places the popup near a saved
 * position and stores the parent and id. The confirm button calls the parent and then closes.
 * Every other button just closes the popup, and dragging the window body moves it.
 */
using QRCodeGenerator.Properties;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace QRCodeGenerator
{
    /// <summary>
    /// Interação lógica para confimationpopup.xam
    /// </summary>
    public partial class confirmationpopup : Window
    {
        private OrdersListWindow parentWindow;
        private string OrderId { get; set; }
        public confirmationpopup(OrdersListWindow parent, string orderId)
        {
            InitializeComponent();
            // If reading or applying the saved position throws, the exception is dropped and the
            // popup keeps its default placement.
            try
            {
                LoadWindowPosition();

            }
            catch (Exception ex)
            {

            }
            this.parentWindow = parent;
            this.OrderId = orderId;
        }
        private void LoadWindowPosition()
        {
            double savedLeft = Settings.Default.WindowLeft;
            double savedTop = Settings.Default.WindowTop;

            // Saved coordinates are used only when both lie between 0 and the virtual screen size.
            // For example, a saved (100, 50) places the popup at (140, 120).
            if (savedLeft >= 0 && savedTop >= 0 &&
                savedLeft <= SystemParameters.VirtualScreenWidth &&
                savedTop <= SystemParameters.VirtualScreenHeight)
            {
                this.Left = savedLeft + 40; // Offset to the right
                this.Top = savedTop + 70;   // Offset to the bottom
            }

        }
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void savebtn_Click(object sender, RoutedEventArgs e)
        {
            // The id is the one passed at construction. Close runs only after CancelOrder returns.
            parentWindow.CancelOrder(OrderId);
            this.Close();
        }

        private void cancelbtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove is called only while the left button is still pressed, which WPF requires.
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }
    }
}
