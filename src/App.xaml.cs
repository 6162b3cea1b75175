using System.Windows;

namespace QRCodeGenerator
{
    /// <summary>
    /// Interação lógica para App.xaml
    /// </summary>
    public partial class App : Application
    {
    }

}
