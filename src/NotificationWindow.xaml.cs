/*
 * Defines a WPF window whose content is loaded from its XAML markup.
 */
using System.Windows;

namespace QRCodeGenerator
{
    public partial class NotificationWindow : Window
    {
        public NotificationWindow()
        {
            InitializeComponent();
        }
    }
}
