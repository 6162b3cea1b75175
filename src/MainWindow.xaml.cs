using Newtonsoft.Json.Linq;
using QRCodeGenerator.Properties;
using QRCodeGenerator.Services;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace QRCodeGenerator
{
    /// <summary>
    /// Sign-in window: the program starts here, and the logout popup opens it again.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A login saved by an earlier sign-in is used at once; after a logout there is none.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(Settings.Default.Email))
            {
                var email = GenerateQrWindow.ToInsecureString(GenerateQrWindow.DecryptString(Settings.Default.Email));
                var password = GenerateQrWindow.ToInsecureString(GenerateQrWindow.DecryptString(Settings.Default.Password));
                await Login(email, password);
            }
        }

        private async void loginbtn_Click(object sender, RoutedEventArgs e)
        {
            await Login(txtEmail.Text, txtPassword.Password);
        }

        /// <summary>
        /// On success the login is stored DPAPI-protected, with the entropy RefreshToken decrypts
        /// with, and the order screen opens. Otherwise a toast tells why and this window stays.
        /// </summary>
        private async Task Login(string email, string password)
        {
            loginbtn.IsEnabled = false;
            try
            {
                using (var client = new HttpClient())
                {
                    var content = new StringContent(new JObject { ["email"] = email, ["password"] = password }.ToString(), Encoding.UTF8, "application/json");
                    var response = await client.PostAsync(Settings.Default.ApiUrl + "/login", content);
                    if (response.IsSuccessStatusCode)
                    {
                        var obj = JObject.Parse(await response.Content.ReadAsStringAsync());
                        Settings.Default.Email = GenerateQrWindow.EncryptString(GenerateQrWindow.ToSecureString(email));
                        Settings.Default.Password = GenerateQrWindow.EncryptString(GenerateQrWindow.ToSecureString(password));
                        Settings.Default.Save();
                        ActiveUser.Token = Convert.ToString(obj["access_token"]);
                        ActiveUser.UserEmail = email;

                        new GenerateQrWindow().Show();
                        Close();
                        return;
                    }
                    ToastService.ShowToast(this, "E-mail ou senha inválidos");
                }
            }
            catch (Exception)
            {
                ToastService.ShowToast(this, "algo deu errado");
            }
            loginbtn.IsEnabled = true;
        }
    }
}
