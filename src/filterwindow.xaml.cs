/*
 * Filters the parent orders list by a date range that the user picks. A change in either date
 * picker, and the save button, each call the parent's ApplyDateRangeFilter with both current
 * picker values. A picker with no selection contributes DateTime.MinValue. The save and close
 * buttons also set the parent's isOpen flag to false before closing. The window opens offset from
 * a saved position and can be dragged by its body.
 */
using QRCodeGenerator.Properties;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace QRCodeGenerator
{
    /// <summary>
    /// Interação lógica para filterwindow.xam
    /// </summary>
    public partial class filterwindow : Window
    {
        /// <summary>
        /// This is assigned after positioning, and the picker handlers and buttons all call into
        /// it.
        /// </summary>
        private OrdersListWindow parentWindow;
        public filterwindow(OrdersListWindow parent)
        {
            InitializeComponent();
            // Any exception from reading or applying the saved position is ignored, leaving the
            // default placement.
            try
            {
                LoadWindowPosition();
            }
            catch (Exception ex)
            {

            }
            this.parentWindow = parent;
        }
        private void LoadWindowPosition()
        {
            double savedLeft = Settings.Default.WindowLeft;
            double savedTop = Settings.Default.WindowTop;

            // The position is applied only when it falls within 0 and the virtual screen size; a
            // saved (300, 20) opens the window at (340, 90).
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
            // An empty picker yields DateTime.MinValue. With only a start date chosen, the end is
            // therefore passed as MinValue, and ApplyDateRangeFilter decides what that means.
            DateTime startDate = startdate.SelectedDate ?? DateTime.MinValue;
            DateTime endDate = enddate.SelectedDate ?? DateTime.MinValue;
            parentWindow.ApplyDateRangeFilter(startDate,endDate);
            // isOpen is reset here and in the close button; the picker handlers leave it
            // unchanged.
            parentWindow.isOpen = false;
            this.Close();
        }

        private void startdate_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // Both pickers are read so the filter always receives the whole current range, not
            // only the value that changed.
            DateTime startDate = startdate.SelectedDate ?? DateTime.MinValue;
            DateTime endDate = enddate.SelectedDate ?? DateTime.MinValue;

            // Call the parent method immediately to apply the filter as soon as the start date changes
            parentWindow.ApplyDateRangeFilter(startDate, endDate);
        }

        private void enddate_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // This mirrors the start-date handler, so the order in which the dates are picked does
            // not matter.
            DateTime startDate = startdate.SelectedDate ?? DateTime.MinValue;
            DateTime endDate = enddate.SelectedDate ?? DateTime.MinValue;

            // Call the parent method immediately to apply the filter as soon as the end date changes
            parentWindow.ApplyDateRangeFilter(startDate, endDate);
        }
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // The flag is cleared even though no filter is applied here. Filtering already done by
            // the picker handlers stays in effect.
            parentWindow.isOpen=false;
            this.Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove is called only while the left button is down, as WPF requires.
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }
    }
}
