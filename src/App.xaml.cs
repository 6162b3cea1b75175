using PdfSharp.Fonts;
using System.Windows;

namespace QRCodeGenerator
{
    /// <summary>
    /// Interação lógica para App.xaml
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            // PDFsharp resolves no font unless told to; the receipts use Arial from Windows.
            GlobalFontSettings.UseWindowsFontsUnderWindows = true;
        }
    }

}
