/*
 * WPF user control whose constructor only loads the layout defined in its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace QRCodeGenerator
{
    public partial class ToastNotification : UserControl
    {
        public ToastNotification()
        {
            InitializeComponent();
        }
    }
}
