/*
 * Shows the details of one paid order, prints them as a receipt, and links to other windows. The
 * constructor fills the labels and the status colour and icon from its arguments and restores the
 * saved window position from application settings. Printing runs GeneratePdf, which draws a small
 * receipt from the displayed texts and the stored PIX id, saves it under an Invoices folder and
 * returns a copy in memory. The handler turns that copy into an image and prints it through a
 * PrintDialog.
 */
using Freeware;
using Newtonsoft.Json;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using QRCodeGenerator.Models;
using QRCodeGenerator.Properties;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using Image = System.Windows.Controls.Image;

namespace QRCodeGenerator
{
    public partial class PaidOrderWindow : Window
    {
        /// <summary>
        /// Holds the PIX id only for the printed receipt; no control in this window displays it.
        /// </summary>
        string pixId = "";
        /// <summary>
        /// Every step sits in one try block whose exceptions are ignored, so a failing step
        /// silently leaves all later steps undone. For example, an unparsable color string stops
        /// the amount colour and the status icon from being set.
        /// </summary>
        public PaidOrderWindow(string orderid, string amount, string date, string transactionId, string pixId, string status, string color, string icon)
        {
            InitializeComponent();
            try
            {
                LoadWindowPosition();
                orderIdlbl.Text = orderid;
                amountdisplayed.Text = amount;
                datedisplayed.Text = date;
                Transaction.Text = transactionId;
                this.pixId = pixId;
                statuslbl.Text = status;
                // ColorConverter accepts names such as "Green" or hex forms such as "#FF2E7D32";
                // anything else throws.
                statuslbl.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
                amountdisplayed.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
                // The icon argument is appended directly to the base directory, so it must be a
                // relative path such as "assets/x.png".
                string filePath = AppDomain.CurrentDomain.BaseDirectory + icon;
                this.statusIcon.Source = new ImageSourceConverter().ConvertFromString(filePath) as ImageSource;
            }
            catch(Exception ex) 
            { 
            }
        }

        /// <summary>
        /// Only Left and Top are restored, and only when the whole window fits inside the virtual
        /// screen. Otherwise the position from the XAML stays.
        /// </summary>
        private void LoadWindowPosition()
        {
            double left = Settings.Default.WindowLeft;
            double top = Settings.Default.WindowTop;

            // Example: a saved left of 1800 with a Width of 400 on a 1920-wide virtual screen
            // gives 2200, which exceeds 1920, so the saved spot is skipped. Negative coordinates
            // are rejected as well.
            if (left >= 0 && top >= 0 &&
                left + Width <= SystemParameters.VirtualScreenWidth &&
                top + Height <= SystemParameters.VirtualScreenHeight)
            {
                this.Left = left;
                this.Top = top;
            }
        }
        /// <summary>
        /// This is the only exit from the window that stores its position; the close and QR buttons
        /// close without saving.
        /// </summary>
        private void backbtn_Click(object sender, RoutedEventArgs e)
        {
            SaveWindowPosition();

            // Open the orders list window
            var ordersListWindow = new OrdersListWindow();
            ordersListWindow.Show();

            // Close this window
            this.Close();
        }
        /// <summary>
        /// Width and Height are persisted here, but LoadWindowPosition reads back only Left and
        /// Top.
        /// </summary>
        private void SaveWindowPosition()
        {
            Settings.Default.WindowLeft = this.Left;
            Settings.Default.WindowTop = this.Top;
            Settings.Default.WindowWidth = this.Width;
            Settings.Default.WindowHeight = this.Height;
            Settings.Default.Save();
        }

        /// <summary>
        /// On any failure, such as a missing logo file, PDF save error or conversion error, no
        /// print dialog appears and a toast tells the user.
        /// </summary>
        private void printbtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The PDF is built and written to disk before any dialog opens, so cancelling the
                // print still leaves the invoice file saved.
                MemoryStream memoryStream = GeneratePdf();

                // Convert PDF to image using PDF2PNG library
                byte[] imageBytes = Pdf2Png.Convert(memoryStream, 1, 300, null);

                using (MemoryStream imageStream = new MemoryStream(imageBytes))
                {
                    // Set the image on an Image control
                    BitmapImage bitmapImage = new BitmapImage();
                    bitmapImage.BeginInit();
                    bitmapImage.StreamSource = imageStream;
                    bitmapImage.EndInit();
                    // Create a PrintDialog
                    PrintDialog printDialog = new PrintDialog();

                    // ShowDialog returns a nullable bool; only an explicit true prints, and a
                    // cancel or close returns false.
                    if (printDialog.ShowDialog() == true)
                    {
                        // Specify the actual dimensions of your image
                        double imageWidth = bitmapImage.Width;
                        double imageHeight = bitmapImage.Height;

                        // Create a DrawingVisual with the actual dimensions of the image
                        DrawingVisual drawingVisual = new DrawingVisual();
                        // The DrawingContext must be closed, here by the using block, before
                        // PrintVisual runs, because the drawn content is committed to the visual
                        // only on close.
                        using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                        {
                            drawingContext.DrawImage(bitmapImage, new System.Windows.Rect(0, 0, imageWidth, imageHeight));
                        }

                        // Print the drawingVisual
                       
                        printDialog.PrintVisual(drawingVisual, "Pix Recebido!");
                    }
                }
            }
            catch (Exception ex) 
            {
                Services.ToastService.ShowToast(this, "Ocorreu um erro ao imprimir");
            }
        }
        /// <summary>
        /// MouseMove fires repeatedly while the pointer moves over the button, so the active logout
        /// image is reloaded from disk on each move; MouseLeave restores the inactive one.
        /// </summary>
        private void Button_MouseMove(object sender, MouseEventArgs e)
        {
            string filePath = AppDomain.CurrentDomain.BaseDirectory + "assets/logoutactive.png";
            this.logouticon.Source = new ImageSourceConverter().ConvertFromString(filePath) as ImageSource;
        }
        private void Button_MouseLeave(object sender, MouseEventArgs e)
        {
            string filePath = AppDomain.CurrentDomain.BaseDirectory + "assets/logoutnotactive.png";
            this.logouticon.Source = new ImageSourceConverter().ConvertFromString(filePath) as ImageSource;
        }

        /// <summary>
        /// Together with generateqrbtn_MouseMove this swaps the QR button icon between its inactive
        /// and active images, in the same way as the logout pair.
        /// </summary>
        private void generateqrbtn_MouseLeave(object sender, MouseEventArgs e)
        {
            string filePath = AppDomain.CurrentDomain.BaseDirectory + "assets/generateqriconnotactive.png";
            this.qricon.Source = new ImageSourceConverter().ConvertFromString(filePath) as ImageSource;
        }

        private void generateqrbtn_MouseMove(object sender, MouseEventArgs e)
        {
            string filePath = AppDomain.CurrentDomain.BaseDirectory + "assets/generateqriconactive.png";
            this.qricon.Source = new ImageSourceConverter().ConvertFromString(filePath) as ImageSource;
        }

        private void generateqrbtn_Click(object sender, RoutedEventArgs e)
        {
            var generateQrWindow = new GenerateQrWindow();
            generateQrWindow.Show();

            // Close this window
            this.Close();
        }

        /// <summary>
        /// The confirmation popup is modal and blocks this window until it closes; its result is
        /// not read here.
        /// </summary>
        private void logoutbtn_Click(object sender, RoutedEventArgs e)
        {
            var logout = new confirmationpopuplogout();
            logout.ShowDialog();
        }

        /// <summary>
        /// Draws a one-page receipt from the current texts of amountdisplayed, orderIdlbl and
        /// Transaction, plus the pixId field. It saves the receipt to Invoices and returns a
        /// MemoryStream of the saved bytes, positioned at the start. A missing logo file or a
        /// failed save throws to the caller.
        /// </summary>
        public MemoryStream GeneratePdf()
        {
            PdfDocument pdfDocument = new PdfDocument();

            // Create a new page
            PdfPage page = pdfDocument.AddPage();

            // The receipt is drawn small, at 6 and 7 point, in the page's top-left area; PDFsharp
            // coordinates are in points measured from the top-left corner.
            XFont subheading = new XFont("Arial", 6, XFontStyleEx.Bold);
            XFont smalltext = new XFont("Arial", 7, XFontStyleEx.Regular);
            XFont smallboldtext = new XFont("Arial", 7, XFontStyleEx.Bold);
            string imagePath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "temp_logo.png");
            string logopath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "assets/logoforprint.png");
            // Create a graphic context for drawing
            using (XGraphics gfx = XGraphics.FromPdfPage(page))
            {
                string garredexPayText = "Garredex Pay";

                // FromFile throws if assets/logoforprint.png is absent. The image is drawn at its
                // natural size, so its pixel size and resolution decide how far it reaches below y
                // 50.
                XImage image = XImage.FromFile(logopath);

                // labelY sets the y of the star separator line (120) and, through labelY - 20, the
                // 100-point height of every text rectangle.
                double labelY = 120;
                // Draw the image onto the PDF page
                gfx.DrawImage(image, 80, 50);

                // With XStringFormats.TopLeft only the rectangle's top-left corner places the
                // text. Each line therefore has its own hand-set x, and longer values are not
                // re-centred.
                gfx.DrawString(garredexPayText, subheading, XBrushes.Black,
                    new XRect(80, 80, page.Width - 20, labelY - 20), XStringFormats.TopLeft);
                string receivedText = "Pix Recebido!";

                gfx.DrawString(receivedText, smalltext, XBrushes.Black,
                    new XRect(75, 100, page.Width - 20, labelY - 20), XStringFormats.TopLeft);
                string stars = new string('*', 50);
                gfx.DrawString(stars, subheading, XBrushes.Black,
                    new XRect(40, labelY , 50, labelY ), XStringFormats.TopLeft);
                string amountText = "Valor: " + amountdisplayed.Text;

                gfx.DrawString(amountText, smalltext, XBrushes.Black,
                    new XRect(75, 130, page.Width - 20, labelY - 20), XStringFormats.TopLeft);
                string ordernumbertext = "Número do Pedido: " + orderIdlbl.Text;

                gfx.DrawString(ordernumbertext, smalltext, XBrushes.Black,
                    new XRect(55, 145, page.Width - 20, labelY - 20), XStringFormats.TopLeft);
                string transactionIdLabel = "ID da Transação";

                gfx.DrawString(transactionIdLabel, smallboldtext, XBrushes.Black,
                    new XRect(75, 165, page.Width - 20, labelY - 20), XStringFormats.TopLeft);

                string transactionIdText = "#" + Transaction.Text;

                gfx.DrawString(transactionIdText, smalltext, XBrushes.Black,
                    new XRect(65, 175, page.Width - 20, labelY - 20), XStringFormats.TopLeft);

                string pixIdLabel = "ID do PIX";

                gfx.DrawString(pixIdLabel, smallboldtext, XBrushes.Black,
                    new XRect(85, 190, page.Width - 20, labelY - 20), XStringFormats.TopLeft);

                // The constructor can store null in pixId, so an empty string is drawn instead.
                string pixIdText = pixId ?? "";

                gfx.DrawString(pixIdText, smalltext, XBrushes.Black,
                    new XRect(45, 200, page.Width - 20, labelY - 20), XStringFormats.TopLeft);
                image.Dispose(); // Release resources associated with the image
            }

            // Delete the temporary image file
            System.IO.File.Delete(imagePath);

            // The name holds only the date, for example invoice03-15-2024.pdf, so every print on
            // the same day overwrites the same file.
            string fileName = "invoice" + DateTime.Today.ToString("MM-dd-yyyy") + ".pdf";
            string filePath = AppContext.BaseDirectory + "Invoices\\" + fileName;
            string directoryPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Invoices");

            // Ensure the directory exists, create it if necessary
            DirectoryInfo directoryInfo = new DirectoryInfo(directoryPath);
            // The folder is created on first use, which lets the Save below succeed on a fresh
            // install.
            if (!directoryInfo.Exists)
            {
                directoryInfo.Create();
            }
            pdfDocument.Save(filePath);

            // PDFsharp saves a document only once, so the in-memory copy returned for rasterising
            // is read back from the saved file.
            MemoryStream memoryStream = new MemoryStream(File.ReadAllBytes(filePath));

            return memoryStream;
          
        }

        /// <summary>
        /// Closes without saving the window position and without opening another window.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so the check keeps the drag limited
            // to a real press on the window.
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }
    }
}
