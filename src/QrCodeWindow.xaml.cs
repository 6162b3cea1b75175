/*
 * Shows a Pix charge for one order (its QR image, copy-and-paste payload, amount and order number)
 * and polls the payment API every five seconds until the order is paid. Each tick reads the stored
 * orders from Data.xml, finds this window's order by number, and asks the /status endpoint about
 * it with the bearer token held in ActiveUser. When that token has expired, it logs in again with
 * DPAPI-protected saved credentials. A paid status opens the paid-order window and closes this
 * one, and navigation and closing stop the timer. A receipt is drawn with PDFsharp, saved under
 * QrInvoices, turned into PNG bytes and sent to a print dialog.
 */
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using QRCodeGenerator.helpers;
using QRCodeGenerator.Models;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Mail;
using System.Resources;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Serialization;
using Timer = System.Timers.Timer;
using PdfDocument = PdfSharp.Pdf.PdfDocument;
using PdfPage = PdfSharp.Pdf.PdfPage;
using PdfRectangle = PdfSharp.Pdf.PdfRectangle;
using PrintDialog = System.Windows.Controls.PrintDialog;
using QRCodeGenerator.Services;
using System.CodeDom;


namespace QRCodeGenerator
{
    /// <summary>
    /// Lógica interna para QrCodeWindow.xaml
    /// </summary>
    /// 

    public partial class QrCodeWindow : Window
    {
        /// <summary>
        /// Pix copy-and-paste payload, shown in QrCodeValue and copied by the copy button.
        /// </summary>
        public string qrcodeval;
        /// <summary>
        /// URL of the QR image; the constructor displays it and GeneratePdf downloads it again for
        /// the receipt.
        /// </summary>
        public string qrimg;
        /// <summary>
        /// Amount text as given by the caller, shown after an R$ prefix and never parsed as a
        /// number.
        /// </summary>
        public string amount;
        /// <summary>
        /// Order number used to find this window's order among those in Data.xml on every status
        /// check.
        /// </summary>
        public string ordernum;
        /// <summary>
        /// Date text printed at the foot of the receipt.
        /// </summary>
        public string dateandtime;
        /// <summary>
        /// The saved position is applied right after InitializeComponent, so a valid saved size
        /// replaces the XAML one, and polling starts last. Example: amount "25,00" and ordernum
        /// "17" display as "R$25,00" and "Pedido 17".
        /// </summary>
        public QrCodeWindow(string qrval, string qrimgurl, string amount, string ordernum,string date)
        {
            InitializeComponent();
            LoadWindowPosition();
            qrcodeval = qrval;
            this.amount = amount;
            this.ordernum = ordernum;
            qrimg = qrimgurl;
            dateandtime = date;

            QrCodeValue.Text = qrval;
            // ImageSourceConverter builds the image straight from the URL string; a string it
            // cannot convert throws here, inside the constructor.
            qrImg.Source = new ImageSourceConverter().ConvertFromString(qrimgurl) as ImageSource;
            Value.Content = "R$" + amount;
            OrderNumber.Content = "Pedido " + ordernum;
            StartOrderStatusUpdateTimer();
        }

        // Update order every 5 seconds
        DispatcherTimer orderStatusUpdateTimer;

        /// <summary>
        /// Static, so every QrCodeWindow shares one lock and their status checks never run at the
        /// same time.
        /// </summary>
        private static object statusCheckLock = new object();

        //EVERYTHING RELATED TO GETTING ORDER STATUS
        private async Task UpdateOrderStatus()
        {
            // Any failure in a check is swallowed, and the next tick simply tries again. This
            // covers a missing order, a malformed token, a non-success HTTP status or unreadable
            // JSON.
            try
            {
                lock (statusCheckLock)
                {
                    var orders = LoadCardsWithOrders();

                    // FirstOrDefault yields null when Data.xml is unreadable or holds no order
                    // with this number; the next line then throws and the outer catch ends this
                    // tick.
                    var order = orders.FirstOrDefault(x => x.OrderId == ordernum);
                    
                        // This runs on the UI thread, because DispatcherTimer ticks there, and it
                        // waits for the HTTP reply before continuing.
                        var res = GetOrderStatus(order.TransactionId);
                        // Element 0 is the status and element 1 the Pix id, in the order
                        // GetOrderStatus adds them.
                        var status = res[0];
                        var pixid = res[1];
                        this.Dispatcher.Invoke(() =>
                        {
                            // The match ignores case, so "PAID" or "Paid" also count; any other
                            // status, including an empty one from a missing field, leaves the
                            // window polling.
                            if (status.ToLower() == "paid")
                            {
                                SaveWindowPosition();

                                // The paid window gets the stored order's data plus the Pix id
                                // from the API, with the label, colour and icon for the paid
                                // state.
                                var paid = new PaidOrderWindow(order.OrderId, order.Amount, order.CreatedDateString, order.TransactionId, pixid, "PAGO", "#02B966", "/assets/paid.png");
                                try
                                {
                                    // Stopped before closing so that no later tick queries an
                                    // order that has already been handled.
                                    orderStatusUpdateTimer.Stop();
                                }catch(Exception e) { }
                                paid.Show();
                                Close();
                            }
                        });
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Returns an empty list instead of throwing when Data.xml cannot be read, so that check
        /// then finds no order.
        /// </summary>
        private List<Order> LoadCardsWithOrders()
        {
            try
            {
                return XmlHelper.ReadOrdersFromXml(AppContext.BaseDirectory + "Data.xml");
            }
            catch (Exception)
            {
                return new List<Order>();
            }
        }

        /// <summary>
        /// Subscribed once per window; ticking continues until a navigation handler or
        /// Window_Closed stops it.
        /// </summary>
        private void StartOrderStatusUpdateTimer()
        {
            orderStatusUpdateTimer = new DispatcherTimer();
            orderStatusUpdateTimer.Interval = TimeSpan.FromSeconds(5);
            orderStatusUpdateTimer.Tick += async (sender, e) =>
            {
                await UpdateOrderStatus();

            };
            orderStatusUpdateTimer.Start();
        }
        //EVERYTHING RELATED TO GETTING ORDER STATUS


        //EVERTHING RELATED TO JWT LOGIN

        private bool IsJwtTokenExpired(string token)
        {


            // ReadJwtToken only decodes the token and does not check its signature; a null or
            // malformed token throws, and the exception reaches the catch in UpdateOrderStatus.
            var handler = new JwtSecurityTokenHandler();
            var jsonToken = handler.ReadJwtToken(token);
            // ValidTo comes from the exp claim in UTC, hence the comparison with UtcNow; a token
            // expiring at exactly the current instant already counts as expired.
            var expirationDate = jsonToken.ValidTo;

            return expirationDate <= DateTime.UtcNow;
        }

        /// <summary>
        /// Extra entropy mixed into the DPAPI protection; Unprotect must receive the same bytes or
        /// decryption fails.
        /// </summary>
        static byte[] entropy = System.Text.Encoding.Unicode.GetBytes("ENTROPY_PLACEHOLDER");

        /// <summary>
        /// Protects the UTF-16 bytes of the text for the current Windows user only and returns them
        /// as Base64, the form DecryptString expects.
        /// </summary>
        public static string EncryptString(System.Security.SecureString input)
        {
            byte[] encryptedData = System.Security.Cryptography.ProtectedData.Protect(
                System.Text.Encoding.Unicode.GetBytes(ToInsecureString(input)),
                entropy,
                System.Security.Cryptography.DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(encryptedData);
        }

        /// <summary>
        /// Any failure yields an empty SecureString rather than an exception. That includes text
        /// that is not Base64 and data protected by another user or with other entropy.
        /// </summary>
        public static System.Security.SecureString DecryptString(string encryptedData)
        {
            try
            {
                byte[] decryptedData = System.Security.Cryptography.ProtectedData.Unprotect(
                    Convert.FromBase64String(encryptedData),
                    entropy,
                    System.Security.Cryptography.DataProtectionScope.CurrentUser);
                return ToSecureString(System.Text.Encoding.Unicode.GetString(decryptedData));
            }
            catch
            {
                return new System.Security.SecureString();
            }
        }
        /// <summary>
        /// Copies each character in turn, then marks the result read-only so it cannot be changed
        /// afterwards.
        /// </summary>
        public static System.Security.SecureString ToSecureString(string input)
        {
            SecureString secure = new SecureString();
            foreach (char c in input)
            {
                secure.AppendChar(c);
            }
            secure.MakeReadOnly();
            return secure;
        }

        /// <summary>
        /// Copies the secure text through an unmanaged BSTR into an ordinary string; the finally
        /// block zeroes and frees the BSTR even if the copy throws.
        /// </summary>
        public static string ToInsecureString(System.Security.SecureString input)
        {
            string returnValue = string.Empty;
            IntPtr ptr = System.Runtime.InteropServices.Marshal.SecureStringToBSTR(input);
            try
            {
                returnValue = System.Runtime.InteropServices.Marshal.PtrToStringBSTR(ptr);
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.ZeroFreeBSTR(ptr);
            }
            return returnValue;
        }



        /// <summary>
        /// Logs in again with the saved email and password and stores the returned access_token in
        /// ActiveUser.Token. Failures are swallowed, so the token keeps its old value and the
        /// status request that follows goes out with it.
        /// </summary>
        private async void RefreshToken()
        {
            try
            {

                SecureString password = DecryptString(Properties.Settings.Default.Password);
                string readablepassword = ToInsecureString(password);

                SecureString email = DecryptString(Properties.Settings.Default.Email);
                string readableemail = ToInsecureString(email);

                // Set before the request, so the email is updated even when the login fails.
                ActiveUser.UserEmail = readableemail;

                var client = new HttpClient();
                var request = new HttpRequestMessage(HttpMethod.Post, Properties.Settings.Default.ApiUrl + "/login");
                // The body is compact JSON with email and password fields.
                request.Content = new StringContent(new Newtonsoft.Json.Linq.JObject { ["email"] = readableemail, ["password"] = readablepassword }.ToString(Newtonsoft.Json.Formatting.None));
                request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");


                var response = client.SendAsync(request).Result;
                response.EnsureSuccessStatusCode();
                var responseBody = response.Content.ReadAsStringAsync().Result;
                var obj = Newtonsoft.Json.Linq.JObject.Parse(responseBody);
                // A reply without access_token gives an empty string, which then becomes the
                // stored token.
                var token = Convert.ToString(obj["access_token"]);

                ActiveUser.Token = token;
            }
            catch (Exception ex)
            {
                
            }
        }

        /// <summary>
        /// Returns a two-item list, status first and Pix id second. Example: the reply
        /// {"status":"paid","pix_id":"abc"} gives ["paid","abc"]; a reply missing either field
        /// gives an empty string in its place.
        /// </summary>
        private List<string> GetOrderStatus(string transactionId)
        {
            // Expiry is judged only from the token's own exp claim, with no margin before it runs
            // out.
            if (IsJwtTokenExpired(ActiveUser.Token))
            {
                // RefreshToken does its work synchronously before returning, so the new token is
                // already in place when the request below reads it.
                RefreshToken();
            }

            var client = new HttpClient();
            var request = new HttpRequestMessage(HttpMethod.Get, Properties.Settings.Default.ApiUrl + "/status/" + transactionId);
            // The token is read after any refresh above, so a renewed token is the one sent.
            request.Headers.Add("Authorization", "Bearer " + ActiveUser.Token);
            var response = client.SendAsync(request).Result;
            // A non-success status throws here and ends the check in the catch of
            // UpdateOrderStatus.
            response.EnsureSuccessStatusCode();
            var responseBody = response.Content.ReadAsStringAsync().Result;
            var obj = Newtonsoft.Json.Linq.JObject.Parse(responseBody);
            var updatedstatus = Convert.ToString(obj["status"]);
            var pixid = Convert.ToString(obj["pix_id"]);

            var list = new List<string>();
            list.Add(updatedstatus);
            list.Add(pixid);

            return list;
        }


        //EVERTHING RELATED TO JWT LOGIN

        private void LoadWindowPosition()
        {
            // Get the stored window position properties
            double left = Properties.Settings.Default.WindowLeft;
            double top = Properties.Settings.Default.WindowTop;
            double width = Properties.Settings.Default.WindowWidth;
            double height = Properties.Settings.Default.WindowHeight;

            // Apply the stored properties to the window
            if (left >= 0 && top >= 0 && width > 0 && height > 0 && left + width <= SystemParameters.VirtualScreenWidth && top + height <= SystemParameters.VirtualScreenHeight)
            {
                // Saved bounds are applied only when the whole window fits in the positive part of
                // the virtual screen. Example: left 100 and width 800 on a 1920-wide screen give
                // 900 ≤ 1920 and are applied. A zero width or height, or any negative coordinate,
                // leaves the XAML bounds in place.
                Left = left;
                Top = top;
                Width = width;
                Height = height;
            }
        }

        /// <summary>
        /// Draws a one-page receipt, saves it as a file and returns its bytes in a new MemoryStream
        /// positioned at 0. Coordinates are PDFsharp points measured from the top-left of the page.
        /// </summary>
        public MemoryStream GeneratePdf()
        {
            // Create a new PDF document
            var document = new PdfDocument();

            // Add a new page to the document
            PdfPage page = document.AddPage();

            // Set the font to use for the document
            XFont subheading = new XFont("Arial", 6, XFontStyleEx.Bold);
            XFont smalltext = new XFont("Arial", 7, XFontStyleEx.Regular);


            // Get the QR code image
            byte[] imageBytes;
            using (WebClient client = new WebClient())
            {
                // The QR image is fetched again from its URL, so printing needs network access; a
                // failed download throws to the caller.
                imageBytes = client.DownloadData(qrimg);
            }
            // Save the image to a temporary file
            string tempImagePath = System.IO.Path.Combine(AppContext.BaseDirectory, "temp_logo.png");
            // Written under a fixed name in the program folder and read back by XImage.FromFile
            // further down.
            File.WriteAllBytes(tempImagePath, imageBytes);


            // Get the image from asset folder to add on the invoice

            string assetFolderPath = System.IO.Path.Combine(AppContext.BaseDirectory, "assets/logoforprint.png");

            // Draw the content on the PDF
            using (var gfx = XGraphics.FromPdfPage(page))
            {
                // Add text content

                // Add Garredex Pay Text
                string garredexPayText = "Garredex Pay";
                // The logo must exist at assets/logoforprint.png; otherwise this throws and no PDF
                // is saved.
                var garredeximg = XImage.FromFile(assetFolderPath);
                double gfxheight = 120;

                // Define the position to draw the image
                double imgX = 75; // X-coordinate of the image
                double imgY = 50; // Y-coordinate of the image

                // Draw the image
                gfx.DrawImage(garredeximg, imgX, imgY);
                // Each text has its own fixed x and y, so a longer string extends to the right
                // without moving the others.
                gfx.DrawString(garredexPayText, subheading, XBrushes.Black, new XRect(75, 80, page.Width - 20, gfxheight - 20), XStringFormats.TopLeft);
                string qrcodetext = "Pix QR Code";
                gfx.DrawString(qrcodetext, smalltext, XBrushes.Black, new XRect(75, 100, page.Width - 20, gfxheight - 20), XStringFormats.TopLeft);


                // Draw Dashed Lines

                string stars = new string('*', 50);
                // Fifty asterisks in 6 pt bold form the separator under the header.
                gfx.DrawString(stars, subheading, XBrushes.Black, new XRect(40, gfxheight, 50, gfxheight), XStringFormats.TopLeft);


                string amountText = $"Valor: R${amount}";
                gfx.DrawString(amountText, smalltext, XBrushes.Black, new XRect(75, 130, page.Width - 20, gfxheight - 20), XStringFormats.TopLeft);

                string ordernumbertext = $"Número do Pedido: {ordernum}";
                gfx.DrawString(ordernumbertext, smalltext, XBrushes.Black, new XRect(55, 145, page.Width - 20, gfxheight - 20), XStringFormats.TopLeft);


                // Draw the QR code image
                XImage xImg = XImage.FromFile(tempImagePath);
                // The QR image is placed with its top-left at (55, 165) at its own size. It and
                // the logo are disposed inside this block, before the temporary file is deleted.
                gfx.DrawImage(xImg, 55, 165);

                // Other texts
                string scantext = "Escanei o QR CODE na opção PIX QR CODE no";
                gfx.DrawString(scantext, smalltext, XBrushes.Black, new XRect(30, 260, page.Width - 20, gfxheight - 20), XStringFormats.TopLeft);

                string scantext2 = "aplicativo de seu banco";
                gfx.DrawString(scantext2, smalltext, XBrushes.Black, new XRect(70, 270, page.Width - 20, gfxheight - 20), XStringFormats.TopLeft);


                // A null date prints an empty line rather than throwing.
                string datetext = $"{dateandtime ?? ""}";
                gfx.DrawString(datetext, smalltext, XBrushes.Black, new XRect(75, 290, page.Width - 20, gfxheight - 20), XStringFormats.TopLeft);


                // Release the garredex image
                garredeximg.Dispose();
                // Release the QR code image


                xImg.Dispose();


            }


            // Delete the temporary image
            File.Delete(tempImagePath);


            // Specify the folder path to save the PDF document


            string pdfPath = AppContext.BaseDirectory + "QrInvoices\\invoice" + DateTime.Today.ToString("MM-dd-yyyy") + ".pdf";


            // Create the specified folder if it doesn't exist
            var folder = new DirectoryInfo(System.IO.Path.Combine(AppContext.BaseDirectory, "QrInvoices"));
            // The folder is created before saving so that Save has a directory to write into. The
            // file name holds only today's date, so each receipt replaces any saved earlier the
            // same day.
            if (!folder.Exists)
                folder.Create();

            // Save the document


            document.Save(pdfPath);



            // PDFsharp saves a document only once, so the copy in memory is read back from the
            // saved file.
            MemoryStream stream = new MemoryStream(File.ReadAllBytes(pdfPath));

            // The caller receives the stream and is responsible for disposing it.
            return stream;
        }
        /// <summary>
        /// Builds the receipt PDF, converts it to PNG bytes and prints that bitmap through the
        /// standard print dialog. Any error, from the download to printing, ends in a toast instead
        /// of an exception.
        /// </summary>
        private void generatebtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var res = GeneratePdf();

                // Converts the PDF stream to PNG bytes so that WPF can print it as a bitmap.
                byte[] pngBytes = Freeware.Pdf2Png.Convert(res, 1, 300,null);

                using (MemoryStream imageStream = new MemoryStream(pngBytes))
                {
                    // The bitmap is built and printed inside the using block, while its stream is
                    // still open.
                    BitmapImage bmp = new BitmapImage();
                    bmp.BeginInit();
                    bmp.StreamSource = imageStream;
                    bmp.EndInit();

                    // Create a print dialog
                    var printDialog = new System.Windows.Controls.PrintDialog();
                    // Cancelling the dialog skips printing without any message.
                    if (printDialog.ShowDialog() == true)
                    {
                        // Set the print area to the image size
                        double imageWidth = bmp.Width;
                        double imageHeight = bmp.Height;

                        // Create a drawing visual
                        DrawingVisual drawingVisual = new DrawingVisual();
                        using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                        {
                            // Draw the image directly on the print area
                            drawingContext.DrawImage(bmp, new System.Windows.Rect(0, 0, imageWidth, imageHeight));
                        }

                        // Print the drawn image
                        printDialog.PrintVisual(drawingVisual, "Pix QR Code");
                    }


                }
            }
            catch (Exception ex)
            {
                // With no network the QR image cannot be downloaded again; the user is told
                // instead of the program stopping.
                Services.ToastService.ShowToast(this, "Ocorreu um erro ao imprimir");
            }
        }

        /// <summary>
        /// Hovering swaps the logout icon for its active version from the program folder;
        /// MouseLeave restores the inactive one.
        /// </summary>
        private void Button_MouseMove(object sender, MouseEventArgs e)
        {
            var imgpath = AppContext.BaseDirectory+"assets/logoutactive.png";
            logouticon.Source = new ImageSourceConverter().ConvertFromString(imgpath) as ImageSource;

        }

        private void Button_MouseLeave(object sender, MouseEventArgs e)
        {

            var imgpath = AppContext.BaseDirectory + "assets/logoutnotactive.png";
            logouticon.Source = new ImageSourceConverter().ConvertFromString(imgpath) as ImageSource;
        }

        /// <summary>
        /// The same hover swap for the orders icon, undone in btnlist_MouseLeave.
        /// </summary>
        private void btnlist_MouseEnter(object sender, MouseEventArgs e)
        {
            var imgpath = AppContext.BaseDirectory + "assets/dollarcircleactive.png";
            dollarimg.Source = new ImageSourceConverter().ConvertFromString(imgpath) as ImageSource;
        }

        /// <summary>
        /// Copies the Pix payload to the clipboard; an empty box copies nothing.
        /// </summary>
        private async void copybtn_Click(object sender, RoutedEventArgs e)
        {
            string textToCopy = QrCodeValue.Text;
            if (!string.IsNullOrEmpty(textToCopy))
            {
                Clipboard.SetDataObject(textToCopy);
                try
                {
                    // A toast failure is ignored, since the copy has already happened.
                    Services.ToastService.ShowToast(this, "Copiado");
                }catch(Exception ex) { }
            }
        }

        /// <summary>
        /// Closes without opening another window; Window_Closed then stops the timer again, which
        /// has no effect on a stopped DispatcherTimer.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.orderStatusUpdateTimer.Stop();
            }catch(Exception ex) { }
            Close();
        }

        /// <summary>
        /// Saves the position, stops polling, and shows the order list before this window closes.
        /// </summary>
        private void btnlist_Click(object sender, RoutedEventArgs e)
        {
            SaveWindowPosition();
            var page = new OrdersListWindow();
            try
            {
                this.orderStatusUpdateTimer.Stop();
            }
            catch (Exception ex) { }
            page.Show();
            Close();
        }

        private void btnlist_MouseLeave(object sender, MouseEventArgs e)
        {
            var imgpath = AppContext.BaseDirectory + "assets/dollarcirclenotactive.png";
            dollarimg.Source = new ImageSourceConverter().ConvertFromString(imgpath) as ImageSource;
        }

        /// <summary>
        /// Opens the logout confirmation modally; what logging out does is handled by that window.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var logout = new confirmationpopuplogout();
            logout.ShowDialog();
        }

        /// <summary>
        /// Replaces this window with the QR generation window, stopping polling first.
        /// </summary>
        private void btngenerateqr_Click(object sender, RoutedEventArgs e)
        {
            var page = new GenerateQrWindow();
            try
            {
                this.orderStatusUpdateTimer.Stop();
            }
            catch (Exception ex) { }
            page.Show();
            Close();
        }

        private void copybtn_MouseEnter(object sender, MouseEventArgs e)
        {
            // Set the cursor to a hand cursor
            Cursor = Cursors.Hand;
        }

        private void copybtn_MouseLeave(object sender, MouseEventArgs e)
        {
            // Set the cursor back to the default arrow cursor
            Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Same as the generate button, but it saves the window position first.
        /// </summary>
        private void backbtn_Click(object sender, RoutedEventArgs e)
        {
            SaveWindowPosition();
            var page = new GenerateQrWindow();
            try
            {
                this.orderStatusUpdateTimer.Stop();
            }
            catch (Exception ex) { }
            page.Show();
            Close();
        }

        /// <summary>
        /// Writes the current bounds to user settings and persists them for LoadWindowPosition to
        /// restore.
        /// </summary>
        private void SaveWindowPosition()
        {
            // Store the window position properties
            Properties.Settings.Default.WindowLeft = Left;
            Properties.Settings.Default.WindowTop = Top;
            Properties.Settings.Default.WindowWidth = Width;
            Properties.Settings.Default.WindowHeight = Height;
            Properties.Settings.Default.Save();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // A logout or a system close shuts the window without the buttons above, so polling
            // stops here too.
            orderStatusUpdateTimer.Stop();
        }

        /// <summary>
        /// DragMove throws unless the left button is down, hence the check; pressing anywhere a
        /// control does not handle drags the window.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }
    }
}
