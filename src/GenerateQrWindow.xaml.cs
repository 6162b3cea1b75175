/*
 * Lets the user enter an amount in Brazilian reais and an optional order number, then asks the API
 * for a payment QR code and records the resulting order. The amount box is rewritten on every
 * change as a cents-based pt-BR currency string, and a keystroke filter limits what may be typed
 * into it. The generate handler checks the amount and chooses or checks an order number against
 * Data.xml. If the bearer token has expired, it logs in again with DPAPI-protected credentials
 * from settings. It then posts the amount, appends the order to Data.xml, opens QrCodeWindow and
 * closes. Window position is restored on open and saved before each switch to another window.
 */
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json.Linq;
using QRCodeGenerator.helpers;
using QRCodeGenerator.Models;
using QRCodeGenerator.Properties;
using QRCodeGenerator.Services;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using Image = System.Windows.Controls.Image;
using TextBox = System.Windows.Controls.TextBox;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using TextChangedEventArgs = System.Windows.Controls.TextChangedEventArgs;

namespace QRCodeGenerator
{
    /// <summary>
    /// Interaction logic for GenerateQrWindow.xaml
    /// </summary>
    public partial class GenerateQrWindow : Window
    {
        private readonly NotifyIcon _notifyIcon;

        /// <summary>
        /// Extra entropy mixed into every ProtectedData call; data written by EncryptString can
        /// only be read back by DecryptString while these bytes are unchanged.
        /// </summary>
        private static byte[] entropy = Encoding.Unicode.GetBytes("ENTROPY_PLACEHOLDER");

        private bool loading = false;

        private CultureInfo brazilCulture = new CultureInfo("pt-BR");
        private NumberStyles currencyStyle = NumberStyles.Currency;
        private readonly NumberFormatInfo format = new NumberFormatInfo()
        {
            CurrencySymbol = "R$",
            CurrencyDecimalSeparator = ",",
            CurrencyGroupSeparator = ".",
            CurrencyDecimalDigits = 2 // Number of decimal places to display
        };

        public GenerateQrWindow()
        {
            InitializeComponent();
            try
            {
                // Any failure while reading the saved position is swallowed, so the window still
                // opens at its default place.
                LoadWindowPosition();
            }
            catch (Exception ) {
                
            }

            // Sets pt-BR as the current culture, so the later parameterless decimal.TryParse and
            // double.TryParse calls read "," as the decimal separator and "." as the group
            // separator.
            CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("pt-BR");
            txtValue.Text = "R$ 0,00";
           
            txtValue.PreviewTextInput += NumberValidationTextBox;
            // The caret starts at the end, so typed digits are appended to the right and shift the
            // cents as txtValue_TextChanged reformats.
            txtValue.CaretIndex = txtValue.Text.Length;
        }
        private void LoadWindowPosition()
        {
            double left = QRCodeGenerator.Properties.Settings.Default.WindowLeft;
            double top = QRCodeGenerator.Properties.Settings.Default.WindowTop;

            // The saved point is used only when both coordinates lie between zero and the virtual
            // screen size; a saved left of -10, for example, leaves the default position in place.
            if (left >= 0 && top >= 0 &&
                left <= SystemParameters.VirtualScreenWidth &&
                top <= SystemParameters.VirtualScreenHeight)
            {
                this.Left = left;
                this.Top = top;
            }
        }
        private void txtOrderNumber_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox != null)
            {
                // An empty box shows the "watermark" image brush as a placeholder background; any
                // text removes it.
                if (string.IsNullOrEmpty(textBox.Text))
                    textBox.Background = (ImageBrush)this.FindResource("watermark");
                else
                    textBox.Background = null;
            }
        }
        private void txtValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox != null)
            {
                // Same placeholder pattern as the order box, but using the "senha" brush resource.
                if (string.IsNullOrEmpty(textBox.Text))
                {
                    textBox.Background = (ImageBrush)this.FindResource("senha");
                }
                else
                {
                    textBox.Background = null;
                }

                try
                {
                    decimal amount = 0;
                    // Strips the symbol and both separators so the remaining digits are read as a
                    // count of cents. Example: typing 5 after "R$ 0,00" gives "R$ 0,005", which
                    // becomes "0005", then 5, then 5 / 100 = 0,05, shown as "R$ 0,05".
                    var value = textBox.Text.Replace("R$ ", "");
                    value = value.Replace(".", "");
                    value = value.Replace(",", "");
                    // On a failed parse amount is left at zero, so emptied or unparseable text
                    // turns back into "R$ 0,00".
                    decimal.TryParse(value, out amount);

                    // Setting Text raises this handler again, but reformatting "R$ 0,05" gives the
                    // same string, so the second pass leaves it as is. The caret is then moved
                    // back to the end.
                    textBox.Text = "R$ " + (amount / 100).ToString("N2", CultureInfo.GetCultureInfo("pt-BR"));
                    textBox.CaretIndex = textBox.Text.Length;
                
                }
                catch (Exception ex)
                {
                }
            }
        }
        private bool IsJwtTokenExpired(string token)
        {
            // ReadJwtToken only decodes the token; no signature or issuer is checked. ValidTo is
            // in UTC, and a token whose expiry equals the current moment already counts as
            // expired.
            var handler = new JwtSecurityTokenHandler();
            var jsonToken = handler.ReadJwtToken(token);
            var exp = jsonToken.ValidTo;
            return exp <= DateTime.UtcNow;
        }

        public static string EncryptString(SecureString input)
        {
            // Encrypts with DPAPI under CurrentUser scope, so only the same Windows user account
            // can decrypt it. The plain text is UTF-16 bytes, and the result is Base64 so it fits
            // in a string setting.
            byte[] encryptedData = ProtectedData.Protect(
                Encoding.Unicode.GetBytes(ToInsecureString(input)),
                entropy,
                DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(encryptedData);
        }

        public static SecureString DecryptString(string encryptedData)
        {
            try
            {
                // Any failure here yields an empty SecureString instead of an exception: bad
                // Base64, a different user account or different entropy bytes.
                byte[] decryptedData = ProtectedData.Unprotect(
                    Convert.FromBase64String(encryptedData),
                    entropy,
                    DataProtectionScope.CurrentUser);
                return ToSecureString(Encoding.Unicode.GetString(decryptedData));
            }
            catch
            {
                return new SecureString();
            }
        }

        public static SecureString ToSecureString(string input)
        {
            SecureString secure = new SecureString();
            foreach (char c in input)
            {
                secure.AppendChar(c);
            }
            // The result is sealed read-only, so callers cannot append to it.
            secure.MakeReadOnly();
            return secure;
        }

        public static string ToInsecureString(SecureString input)
        {
            string returnValue = string.Empty;
            // Copies the secret into an unmanaged BSTR and then into a managed string. The finally
            // block zeroes and frees the BSTR even if the copy throws.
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
        /// Any failure is passed on to the awaiting caller, so an expired token is never sent.
        /// </summary>
        private async Task RefreshToken()
        {
            try
            {

                // Both credentials come from settings encrypted with EncryptString. If decryption
                // fails they come back empty and the login is sent with empty values.
                var password = DecryptString(Settings.Default.Password);
                var readablepassword =ToInsecureString(password);

                var email = DecryptString(Settings.Default.Email);
                var readableemail = ToInsecureString(email);
                // The decrypted email is kept in ActiveUser so new orders can record who added
                // them.
                ActiveUser.UserEmail = readableemail;

                var client = new HttpClient();
                var request = new HttpRequestMessage(HttpMethod.Post, Settings.Default.ApiUrl + "/login");
                request.Content = new StringContent(new JObject { ["email"] = readableemail, ["password"] = readablepassword }.ToString());
                request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                var response = await client.SendAsync(request);
                // A non-success login status throws here, so ActiveUser.Token is replaced only
                // after a successful login with a parsed response.
                response.EnsureSuccessStatusCode();
                var responseBody = await response.Content.ReadAsStringAsync();
                JObject jObject = JObject.Parse(responseBody);
                string token = Convert.ToString(jObject["access_token"]);
                ActiveUser.Token = token;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        private async void generatebtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                try
                {
                    double amount = 0;
                    // Substring(3) drops the "R$ " prefix, and the pt-BR culture parses "1.234,56"
                    // as 1234.56. Text shorter than three characters throws, and the empty inner
                    // catch lets the handler go on.
                    double.TryParse(txtValue.Text.Substring(3), out amount);
                    
                    // Below 1,00 the handler returns before the button is disabled, so nothing has
                    // to be restored.
                    if(amount <1)
                    {
                       ToastService.ShowToast(this,"O valor minimo é R$1,00");
                        return;
                    }
                }catch(Exception ex)
                {

                }

                if (txtValue.Text != "R$ 0,00")
                {
                    // The button stays disabled during the request so another click cannot start a
                    // second generation. Every later return or failure path sets it back.
                    generatebtn.IsEnabled = false;
                    generatebtn.IsDefault = true;
                    List<QRCodeGenerator.Models.Order> orders = new List<QRCodeGenerator.Models.Order>();
                    if (System.IO.File.Exists(AppContext.BaseDirectory + "Data.xml"))
                    {
                        orders = XmlHelper.ReadOrdersFromXml(AppContext.BaseDirectory + "Data.xml");
                    }

                    string orderNum = "";
                    if (txtOrderNumber.Text.Length == 0)
                    {
                        var generator = new Random();
                        // An empty order number gets a random six-digit, zero-padded value; for
                        // example, Next returning 42 gives "#000042".
                        var r = generator.Next(0, 1000000).ToString("D6");
                        orderNum = "#" + r;
                        if (orders != null && orders.Count > 0)
                        {
                            // If the drawn number already exists, one replacement number is drawn
                            // from the same generator; a new one would share its time-based seed.
                            var orderexist = orders.FirstOrDefault(x => x.OrderId == orderNum);

                            if (orderexist != null)
                            {
                                r = generator.Next(0, 1000000).ToString("D6");
                                orderNum = "#" + r;
                            }
                        }
                    }
                    else
                    {
                        // A typed number is stored with a leading "#", added here if missing, so
                        // "123" and "#123" are the same order for the duplicate check.
                        if (!txtOrderNumber.Text.StartsWith("#"))
                        {
                            orderNum = "#" + txtOrderNumber.Text;
                            if (orders != null && orders.Count > 0)
                            {
                                var orderexist = orders.FirstOrDefault(x => x.OrderId == orderNum);

                                if (orderexist != null)
                                {
                                    // A duplicate typed number is rejected, not replaced, and the
                                    // user is asked to enter another.
                                    ToastService.ShowToast(this, "O número do pedido já existe, utilize outro número de pedido");
                                    generatebtn.IsEnabled = true;
                                    generatebtn.IsDefault = false;
                                    return;
                                }

                            }
                        }
                        else
                        {
                            orderNum = txtOrderNumber.Text;
                            if (orders != null && orders.Count > 0)
                            {
                                var orderexist = orders.FirstOrDefault(x => x.OrderId == orderNum);

                                if (orderexist != null)
                                {
                                    ToastService.ShowToast(this, "O número do pedido já existe, utilize outro número de pedido");
                                    generatebtn.IsEnabled = true;
                                    generatebtn.IsDefault = false;
                                    return;
                                }

                            }
                        }
                    }


                    // Keeps the pt-BR amount text, for example "1.234,56". It is used as is for
                    // display and the saved order, and reformatted below for the request.
                    var val = txtValue.Text.Substring(3);
                    // Waits one second before contacting the API.
                    await Task.Delay(1000);
                    var url = Settings.Default.ApiUrl + "/generate";
                    var token = ActiveUser.Token;
                    // The token is only decoded here to read its expiry. ReadJwtToken throws on a
                    // malformed token, and RefreshToken on a failed login; both land in the outer
                    // catch.
                    if (IsJwtTokenExpired(ActiveUser.Token))
                    {
                        await RefreshToken();
                        token = ActiveUser.Token;
                    }

                    // Converts the pt-BR text to a dot-decimal string for the JSON body:
                    // "1.234,56" becomes "1234,56" and then "1234.56". The amount is sent as a
                    // JSON string.
                    var newval = val.Replace(".", "");
                    newval = newval.Replace(",", ".");
                    string jsonContent = "{\"amount\":\"" + newval + "\"}";

                    using (var client = new HttpClient())
                    {
                        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                        var content = new StringContent(jsonContent, Encoding.UTF8, "application/json");
                        var response = await client.PostAsync(url, content);
                        // Only a success status creates an order; any other status re-enables the
                        // button and shows the same minimum-value message as the local check.
                        if (response.IsSuccessStatusCode)
                        {
                            var responseBody = await response.Content.ReadAsStringAsync();
                            JObject jObject = JObject.Parse(responseBody);
                            string transaction = Convert.ToString(jObject["transaction_id"]);
                            string imgurl = Convert.ToString(jObject["image"]);
                            string status = Convert.ToString(jObject["status"]);
                            string qr_code = Convert.ToString(jObject["qr_code"]);

                            Order order = new Order();
                            order.AddedBy = ActiveUser.UserEmail;
                            order.CreatedDate = DateTime.Now;
                            order.OrderId = orderNum;
                            order.TransactionId = transaction;
                            order.OrderStatus = status;
                            order.QrBytes = qr_code;
                            order.QrImageUrl = imgurl;
                            order.Amount = "R$ " + val;
                            order.CancelledBy = "";
                            order.CancelledDate = "";
                            // A display copy of the creation time in day.month.year -
                            // hours:minutes form, passed to QrCodeWindow as well as stored.
                            order.CreatedDateString = order.CreatedDate.ToString("dd.MM.yyyy - HH:mm");
                            order.PaymentId = "";
                            // Runs on the window's dispatcher. The order is appended to Data.xml
                            // and the position saved before the QR window opens and this window
                            // closes.
                            this.Dispatcher.Invoke(() =>
                            {
                                QRCodeGenerator.helpers.XmlHelper.AppendToXmlFile(order, AppContext.BaseDirectory + "Data.xml");
                                SaveWindowPosition();
                                QrCodeWindow qrCodeWindow = new QrCodeWindow(qr_code, imgurl, val, orderNum, order.CreatedDateString);
                                qrCodeWindow.Show();
                                Close();
                                generatebtn.IsEnabled = true;
                                generatebtn.IsDefault = false;
                            });
                        }
                        else
                        {
                            generatebtn.IsEnabled = true;
                            generatebtn.IsDefault = false;
                            ToastService.ShowToast(this, "O valor minimo é R$1,00");
                        }
                    }
                    
                }
                
                
                
            }
            catch (Exception ex)
            {
                // Reached by any exception in the flow: a failed token refresh, a malformed token,
                // a network error or an unparseable response. The button is re-enabled and a
                // generic message is shown.
                generatebtn.IsEnabled = true;
                generatebtn.IsDefault = false;
                ToastService.ShowToast(this, "algo deu errado");

            }
        }

        /// <summary>
        /// Handles the Click event of the CloseButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Handles the MouseMove event of the Button control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
        private void Button_MouseMove(object sender, MouseEventArgs e)
        {
            var imagepath = AppContext.BaseDirectory + "assets/logoutactive.png";
            // Loads the icon from the assets folder beside the executable. MouseMove sets it again
            // on each movement over the button, and MouseLeave restores the inactive icon.
            logouticon.Source = new ImageSourceConverter().ConvertFromString(imagepath) as ImageSource;

        }

        /// <summary>
        /// Handles the MouseLeave event of the Button control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
        private void Button_MouseLeave(object sender, MouseEventArgs e)
        {
            var imagepath = AppContext.BaseDirectory + "assets/logoutnotactive.png";
            logouticon.Source = new ImageSourceConverter().ConvertFromString(imagepath) as ImageSource;

        }

        private void btnlist_MouseEnter(object sender, MouseEventArgs e)
        {
            var imagepath = AppContext.BaseDirectory + "assets/dollarcircleactive.png";
            // Same hover swap for the orders-list button icon.
            dollarimg.Source = new ImageSourceConverter().ConvertFromString(imagepath) as ImageSource;
        }

        private void btnlist_MouseLeave(object sender, MouseEventArgs e)
        {
            var imagepath = AppContext.BaseDirectory + "assets/dollarcirclenotactive.png";
            dollarimg.Source = new ImageSourceConverter().ConvertFromString(imagepath) as ImageSource;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Opens the logout confirmation modally; this window waits until it closes.
            var confirmation = new confirmationpopuplogout();
            confirmation.ShowDialog();
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled discards the typed text before it reaches the box; only
            // input that IsValidNumericInput accepts gets through.
            e.Handled = !IsValidNumericInput(e.Text);
        }
        private bool IsValidNumericInput(string input)
        {
            // Text made only of ASCII letters is rejected first.
            var regex = new Regex("^[a-zA-Z]+$");

            if (regex.IsMatch(input))
            {
                return false;
            }

            if (string.IsNullOrEmpty(input)) // Allow empty input (to handle backspace)
                return true;

            // Digit-only text is always accepted. For anything else, such as "," or ".", the
            // result depends on dots: allowed while the box holds no dot, allowed when the input
            // holds more than one dot and the box has one, otherwise rejected. Example: "," into
            // "R$ 1.234,00" is rejected.
            if (input.All(char.IsDigit) == false)
            {
                var dotcount = txtValue.Text.Count(c => c == '.');
                if (dotcount == 0)
                    return true;

                int inputdotcount = input.Count(c => c == '.');
                if (inputdotcount > 1)
                    return txtValue.Text.Contains('.');

                return false;
            }

            return true;
        }

        private void btnlist_Click(object sender, RoutedEventArgs e)
        {
            // Position is saved before this window closes, so the next window reads the current
            // place from settings.
            SaveWindowPosition();
            OrdersListWindow window = new OrdersListWindow();
            window.Show();

            Close();
        }
        private void SaveWindowPosition()
        {
            // Width and height are stored too, and Save persists all four values to the user
            // settings.
            QRCodeGenerator.Properties.Settings.Default.WindowLeft = this.Left;
            QRCodeGenerator.Properties.Settings.Default.WindowTop = this.Top;
            QRCodeGenerator.Properties.Settings.Default.WindowWidth = this.Width;
            QRCodeGenerator.Properties.Settings.Default.WindowHeight = this.Height;
            QRCodeGenerator.Properties.Settings.Default.Save();
        }
        private void Window_Closed(object sender, EventArgs e)
        {
          

        }
        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove throws InvalidOperationException unless the left button is down, so it is
            // called only while the button is pressed; it then moves the window with the mouse.
            if (e.ButtonState == System.Windows.Input.MouseButtonState.Pressed)
            {
                // Drag the window
                this.DragMove();
            }
        }
    }
}
