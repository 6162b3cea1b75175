/*
 * Lists the orders stored in Data.xml in the application folder and binds them, newest first, to
 * cardListView. Each Order becomes an OrderList with an icon, an amount colour and visibility
 * flags. A five-second refresh loop re-reads the file. While any order awaits payment, it asks the
 * service for the live status of each awaiting order in the range shown and writes the answer back
 * to the file. An hourly timer cancels awaiting orders at the service. OrdersList is replaced
 * whole under exportLock, which the hover, click, filter and export handlers also take, and
 * fromdate and todate choose between a last-ten-days view and a fixed range.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using CsvHelper;
using Newtonsoft.Json.Linq;
using QRCodeGenerator.helpers;
using QRCodeGenerator.Models;
using QRCodeGenerator.Properties;
using QRCodeGenerator.Services;

namespace QRCodeGenerator
{
    /// <summary>
    /// Interaction logic for OrdersListWindow.xaml
    /// </summary>
    public partial class OrdersListWindow : Window
    {
        #region private fields

        /// <summary>
        /// Passed as the extra entropy to both ProtectedData.Protect and Unprotect. Data protected
        /// with one set of bytes cannot be unprotected with another, and DecryptString then returns
        /// an empty SecureString.
        /// </summary>
        private static byte[] entropy =
            Encoding.Unicode.GetBytes("ENTROPY_PLACEHOLDER");
        /// <summary>
        /// DateTime.MinValue, the default, in both fields means no range was chosen, and
        /// RefreshListView then shows the last ten days. Only ApplyDateRangeFilter assigns them,
        /// and nothing in this class clears them again.
        /// </summary>
        private DateTime fromdate;
        private DateTime todate;
        /// <summary>
        /// Created in the constructor. It is stopped before any move to another window and again
        /// when the window closes.
        /// </summary>
        private DispatcherTimer orderCancellationTimer;
        /// <summary>
        /// Assigned only after the first RefreshListView finishes, so it is still null during the
        /// first load. The try around its Stop in generateqrbtn_Click catches that case.
        /// </summary>
        private DispatcherTimer refreshTimer;

        // File global para operações de exportação
        private static object exportLock = new object();

        #endregion

        #region properties
        /// <summary>
        /// Null until the first refresh finishes, then replaced as a whole by each refresh.
        /// CancelOrder and CancelOrderList change its items in place.
        /// </summary>
        public List<OrderList> OrdersList { get; set; }

        public bool isOpen { get; set; }

        #endregion

        #region constructor

        /// <summary>
        /// Runs on the UI thread. InitializeComponent comes first because LoadWindowPosition reads
        /// the Width and Height set by the XAML. The first load is started without being awaited,
        /// so the hourly timer starts whether or not that load succeeds.
        /// </summary>
        public OrdersListWindow()
        {
            InitializeComponent();
            LoadWindowPosition(); // Load window position
            // Placeholder label in dd.MM.yy form (day, month, two-digit year), running from ten
            // days back to ten days ahead. The first refresh replaces it.
            dates.Text = DateTime.Now.AddDays(-10).ToString("dd.MM.yy") + " - " + DateTime.Now.AddDays(10).ToString("dd.MM.yy");
            // Not awaited. RefreshListView reads Data.xml here on the UI thread, then returns at
            // its Task.Run, and the rest runs on a pool thread while the constructor carries on.
            LoadDataAndUpdateUI();

            // inicia o tempo de cancelamento de ordens

            StartOrderCancellationTimer();

            DataContext = this;

        }

        #endregion


        #region methods
        private void StartOrderCancellationTimer()
        {
            orderCancellationTimer = new DispatcherTimer();
            // The first tick comes an hour after the window opens, so nothing is cancelled at
            // start-up.
            orderCancellationTimer.Interval = TimeSpan.FromMinutes(60);
            // Ticks run on the UI thread. Unlike the refresh timer, this one keeps running while
            // the handler awaits.
            orderCancellationTimer.Tick += async (sender, e) =>
            {
                await CancelAwaitingPaymentOrders();
            };
            orderCancellationTimer.Start();
        }

        /// <summary>
        /// Re-reads Data.xml and finds the order by id. It cancels the order at the service through
        /// CancelOrderList and, on success, writes CANCELLED to the file. An id missing from the
        /// file does nothing. Every exception is caught here, so one failing order does not stop
        /// the loop in CancelAwaitingPaymentOrders.
        /// </summary>
        private async Task CancelOrderAsync(string orderId)
        {
            try
            {
                var orders = LoadCardsWithOrders(); // Call your function to load orders

                // FirstOrDefault takes the first entry when an id appears more than once in the
                // file.
                var orderToUpdate = orders.FirstOrDefault(order => order.OrderId == orderId);

                if (orderToUpdate != null)
                {
                    // CancelOrderList looks the order up in OrdersList, not in the list loaded
                    // here. It throws when the order is not shown or the request fails, so then
                    // nothing is written below.
                    await CancelOrderList(orderId);
                    // Uppercase CANCELLED is what reaches the file. On later refreshes that value
                    // is neither AWAITING_PAYMENT nor paid, so the row gets the cancelled icon and
                    // the red amount.
                    orderToUpdate.OrderStatus = "CANCELLED"; // Update the order status
                    XmlHelper.UpdateXmlFile(orderToUpdate, AppContext.BaseDirectory + "Data.xml",
                        orderToUpdate.OrderId); // Update the order in the XML file
                } 
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Takes the AWAITING_PAYMENT orders from one read of the file and cancels them one after
        /// another. The status match is exact and case-sensitive. Each cancellation first waits a
        /// second inside CancelOrderList, so three such orders take at least three seconds.
        /// </summary>
        private async Task CancelAwaitingPaymentOrders()
        {
            try
            {
                var orders = LoadCardsWithOrders(); // Load your orders
                var awaitingPaymentOrders =
                    orders.Where(x => x.OrderStatus == "AWAITING_PAYMENT").ToList();

                foreach (var order in awaitingPaymentOrders)
                {
                    // Awaited one at a time, so this loop sends one cancel request at a time. Each
                    // call reloads the file before acting.
                    await CancelOrderAsync(order.OrderId);                    
                }

              
            }
            catch (Exception ex)
            {
             
            }
        }

        /// <summary>
        /// The refresh timer is created only after the first load completes, so its first tick
        /// comes five seconds after that load ends.
        /// </summary>
        private async Task LoadDataAndUpdateUI()
        {
            // Load data asynchronously
            await RefreshListView();

            // Start the timer for refreshing the UI when data is ready
            StartRefreshTimer();
        }

        private void StartRefreshTimer()
        {
            refreshTimer = new DispatcherTimer();
            refreshTimer.Interval = TimeSpan.FromSeconds(5);
            refreshTimer.Tick += async (sender, e) =>
            {

                // The timer is stopped while a refresh runs and started again after it. Refreshes
                // from it therefore never overlap, and the five seconds count from the end of one
                // pass; a pass taking three seconds puts starts eight seconds apart.
                refreshTimer.Stop();
                // Update the UI when data is ready
                await RefreshListView();

                // RefreshListView catches its own exceptions, so the loop goes on after a failed
                // pass.
                refreshTimer.Start();
            };
            refreshTimer.Start();
        }

        private async void RefreshTimer_Tick(object sender, EventArgs e)
        {
            // Update the UI when data is ready
            await RefreshListView();
        }
        /// <summary>
        /// Restores the saved Left and Top only when the whole window, at its current Width and
        /// Height, fits inside the virtual screen. Otherwise the XAML position stays. With a
        /// virtual screen 1920 wide, a 400-wide window saved at left 1600 would reach 2000, so it
        /// is not moved. Negative saved coordinates are rejected too, and the saved width and
        /// height are not read.
        /// </summary>
        private void LoadWindowPosition()
        {
            // Load and restore the saved window position and size
            double left = Settings.Default.WindowLeft;
            double top = Settings.Default.WindowTop;
            double screenWidth = SystemParameters.VirtualScreenWidth;
            double screenHeight = SystemParameters.VirtualScreenHeight;

            if (left >= 0 && top >= 0 && left + Width <= screenWidth && top + Height <= screenHeight)
            {
                Left = left;
                Top = top;             
            }
        }

        /// <summary>
        /// Rebuilds OrdersList and the list view in one of four branches, chosen by whether any
        /// order in the file awaits payment and whether a date range was chosen. Only the awaiting
        /// branches call the service, write statuses back to Data.xml and disable the list while
        /// they work. The file is read on the calling thread, and everything inside Task.Run
        /// touches controls only through Dispatcher.Invoke.
        /// </summary>
        private async Task RefreshListView()
        {
            try
            {
                var Orders = LoadCardsWithOrders();
                // A lazy query, evaluated by Count() inside the Task.Run. It covers every order in
                // the file, not just those in the range shown.
                var pending = Orders.Where(x => x.OrderStatus == "AWAITING_PAYMENT");

                await Task.Run(() =>
                {
                    // One awaiting order anywhere in the file is enough to choose the
                    // service-checking branches.
                    if (pending.Count() > 0)
                    {
                        Dispatcher.Invoke(() =>
                        {
                            // Disabled so rows can't be clicked while statuses may change. The end
                            // of either branch below, or the catch, enables it again.
                            cardListView.IsTabStop = true;
                            cardListView.IsEnabled = false;
                        });
                       
                        // Check if fromdate and todate have values

                        if (fromdate == DateTime.MinValue && todate == DateTime.MinValue)
                        {
                            // Keeps today and the ten days before it, compared by date only. There
                            // is no upper bound, so orders dated after today stay in.
                            var filteredOrders = Orders
                                .Where(x => x.CreatedDate.Date >= DateTime.Now.AddDays(-10).Date)
                                .OrderByDescending(x => x.CreatedDate);

                            var ordersList = new List<OrderList>();

                            foreach (var order in filteredOrders)
                            {
                                // A fresh display object for each order. The Order read from the
                                // file is copied into it rather than shown itself.
                                var orderlist = new OrderList();

                                // Check the order status and update UI or XML file if needed
                                if (order.OrderStatus == "AWAITING_PAYMENT")
                                {
                                    // One blocking request per awaiting order in the range. A
                                    // failed request throws out of the whole pass to the catch,
                                    // and orders already written to the file keep their new
                                    // status.
                                    var statusAndPaymentId = GetOrderStatus(order.TransactionId);

                                    // Index 0 is the status and index 1 the payment id, in the
                                    // order GetOrderStatus builds them.
                                    orderlist.OrderStatus = statusAndPaymentId[0];

                                    // AWAITING_PAYMENT is matched case-sensitively anywhere in the
                                    // string, while paid must be the whole string in any case.
                                    // Every other value falls to the cancelled look, including the
                                    // empty string a missing status gives. A reply of PAID gives
                                    // the paid icon; EXPIRED gives the cancelled one.
                                    if (statusAndPaymentId[0].Contains("AWAITING_PAYMENT"))
                                    {
                                        orderlist.Status = ("/assets/pending.png");
                                        orderlist.AmountColor = "Black";
                                        orderlist.ShouldShowOffset = false;
                                        orderlist.IsVisible = true;
                                    }
                                    else if (statusAndPaymentId[0].ToLower() == "paid")
                                    {
                                        // ShouldShowOffset is not set for paid rows, so it keeps
                                        // the value a new OrderList has.
                                        orderlist.Status = ("/assets/paid.png");
                                        orderlist.AmountColor = "#02B966";
                                        orderlist.IsVisible = false;

                                    }
                                    else
                                    {
                                        orderlist.Status = ("/assets/cancelled.png");
                                        orderlist.AmountColor = "#FF5252";
                                        orderlist.ShouldShowOffset = true;
                                        orderlist.IsVisible = false;

                                    }

                                    orderlist.PaymentId = statusAndPaymentId[1];
                                    // The service's answer is copied onto the Order and written to
                                    // Data.xml. Once the order has left AWAITING_PAYMENT, later
                                    // passes take the branch below and no longer ask the service
                                    // about it.
                                    order.OrderStatus = statusAndPaymentId[0];
                                    order.PaymentId = statusAndPaymentId[1];
                                    XmlHelper.UpdateXmlFile(order, AppContext.BaseDirectory + "Data.xml", order.OrderId);
                                }
                                else
                                {
                                    // Orders not awaiting payment are shown from the file alone. A
                                    // null OrderStatus throws at Contains and ends the pass in the
                                    // catch.
                                    orderlist.OrderStatus = order.OrderStatus;
                                    orderlist.PaymentId = order.PaymentId;

                                    // Contains is used here, while the branch above needs an exact
                                    // match. A file value holding AWAITING_PAYMENT inside a longer
                                    // string therefore still shows as pending.
                                    if (orderlist.OrderStatus.Contains("AWAITING_PAYMENT"))
                                    {
                                        orderlist.Status = ("/assets/pending.png");
                                        orderlist.AmountColor = "Black";
                                        orderlist.ShouldShowOffset = false;
                                        orderlist.IsVisible = true;
                                    }
                                    else if (orderlist.OrderStatus.ToLower() == "paid")
                                    {
                                        orderlist.Status = ("/assets/paid.png");
                                        orderlist.AmountColor = "#02B966";
                                        orderlist.IsVisible = false;

                                    }
                                    else
                                    {
                                        orderlist.Status = ("/assets/cancelled.png");
                                        orderlist.AmountColor = "#FF5252";
                                        orderlist.ShouldShowOffset = true;
                                        orderlist.IsVisible = false;

                                    }
                                }

                                // The same copy appears in all four branches, so a field added to
                                // OrderList has to be copied in each of them.
                                orderlist.OrderId = order.OrderId;
                                orderlist.TransactionId = order.TransactionId;
                                orderlist.AddedBy = order.AddedBy;
                                orderlist.CreatedDate = order.CreatedDate;
                                orderlist.CreatedDateString = order.CreatedDateString;
                                orderlist.Amount = order.Amount;
                                orderlist.QrImageUrl = order.QrImageUrl;
                                orderlist.QrBytes = order.QrBytes;
                                orderlist.CancelledDate = order.CancelledDate;
                                orderlist.CancelledBy = order.CancelledBy;

                                // Add the order to the new list
                                ordersList.Add(orderlist);
                            }
                            // Built in full, then swapped in under the lock that the hover, click,
                            // filter and export handlers take, so they never see a partial list.
                            lock (exportLock)
                            {
                                OrdersList = ordersList;
                            }

                            Dispatcher.Invoke(() =>
                            {
                                // ItemsSource is a sorted sequence over OrdersList, newest first,
                                // built again on each refresh.
                                cardListView.ItemsSource = OrdersList.OrderByDescending(x => x.CreatedDate);
                                // The end of the range shown is the CreatedDate of the newest
                                // listed order, or today when none is listed.
                                dates.Text = DateTime.Now.AddDays(-10).ToString("dd.MM.yy") + " - " + (OrdersList.OrderByDescending(x =>x.CreatedDate).FirstOrDefault()?.CreatedDate ?? DateTime.Now).ToString("dd.MM.yy");
                                cardListView.IsTabStop = false;
                                cardListView.IsEnabled = true;
                            }
                            );

                        }
                        else
                        {
                            // Data.xml is read again here, so this branch works on the file as it
                            // stands now rather than on the read made before Task.Run.
                            Orders = LoadCardsWithOrders();
                            // Filter the orders by dates
                            var filteredOrders = Orders
                                .Where(x => x.CreatedDate.Date >= fromdate.Date && x.CreatedDate.Date <= todate.Date);

                            // The range is inclusive at both ends by date: with fromdate on day 1
                            // and todate on day 5, an order created late on day 5 is kept. This
                            // list follows the file's order, and sorting happens only when
                            // ItemsSource is set.
                            var ordersList = new List<OrderList>();

                            foreach (var order in filteredOrders)
                            {
                                var orderlist = new OrderList();

                                // Check the order status and update UI or XML file if needed
                                if (order.OrderStatus == "AWAITING_PAYMENT")
                                {
                                    var statusAndPaymentId = GetOrderStatus(order.TransactionId);

                                    orderlist.OrderStatus = statusAndPaymentId[0];

                                    if (statusAndPaymentId[0].Contains("AWAITING_PAYMENT"))
                                    {
                                        orderlist.Status = ("/assets/pending.png");
                                        orderlist.AmountColor = "Black";
                                        orderlist.ShouldShowOffset = false;
                                        orderlist.IsVisible = true;
                                    }
                                    else if (statusAndPaymentId[0].ToLower() == "paid")
                                    {
                                        orderlist.Status = ("/assets/paid.png");
                                        orderlist.AmountColor = "#02B966";
                                        orderlist.IsVisible = false;

                                    }
                                    else
                                    {
                                        orderlist.Status = ("/assets/cancelled.png");
                                        orderlist.AmountColor = "#FF5252";
                                        orderlist.ShouldShowOffset = true;
                                        orderlist.IsVisible = false;

                                    }

                                    orderlist.PaymentId = statusAndPaymentId[1];
                                    order.OrderStatus = statusAndPaymentId[0];
                                    order.PaymentId = statusAndPaymentId[1];
                                    XmlHelper.UpdateXmlFile(order, AppContext.BaseDirectory + "Data.xml", order.OrderId);
                                }
                                else
                                {
                                    orderlist.OrderStatus = order.OrderStatus;
                                    orderlist.PaymentId = order.PaymentId;

                                    if (orderlist.OrderStatus.Contains("AWAITING_PAYMENT"))
                                    {
                                        orderlist.Status = ("/assets/pending.png");
                                        orderlist.AmountColor = "Black";
                                        orderlist.ShouldShowOffset = false;
                                        orderlist.IsVisible = true;
                                    }
                                    else if (orderlist.OrderStatus.ToLower() == "paid")
                                    {
                                        orderlist.Status = ("/assets/paid.png");
                                        orderlist.AmountColor = "#02B966";
                                        orderlist.IsVisible = false;

                                    }
                                    else
                                    {
                                        orderlist.Status = ("/assets/cancelled.png");
                                        orderlist.AmountColor = "#FF5252";
                                        orderlist.ShouldShowOffset = true;
                                        orderlist.IsVisible = false;

                                    }
                                }

                                orderlist.OrderId = order.OrderId;
                                orderlist.TransactionId = order.TransactionId;
                                orderlist.AddedBy = order.AddedBy;
                                orderlist.CreatedDate = order.CreatedDate;
                                orderlist.CreatedDateString = order.CreatedDateString;
                                orderlist.Amount = order.Amount;
                                orderlist.QrImageUrl = order.QrImageUrl;
                                orderlist.QrBytes = order.QrBytes;
                                orderlist.CancelledDate = order.CancelledDate;
                                orderlist.CancelledBy = order.CancelledBy;

                                // Add the order to the new list
                                ordersList.Add(orderlist);
                            }
                            lock (exportLock)
                            {
                                OrdersList = ordersList;
                            }

                            Dispatcher.Invoke(() =>
                            {
                                cardListView.ItemsSource = OrdersList.OrderByDescending(x => x.CreatedDate);
                                // The label shows the chosen range as it is, whatever orders fall
                                // inside it.
                                dates.Text = fromdate.ToString("dd.MM.yy") + " - " + todate.ToString("dd.MM.yy");
                                cardListView.IsTabStop = false;
                                cardListView.IsEnabled = true;
                            }
                            );
                        }
                    }
                    else
                    {
                        // Check if fromdate and todate have values
                        if (fromdate == DateTime.MinValue && todate == DateTime.MinValue)
                        {
                            // Filter the orders by dates
                            var filteredOrders = Orders
                                .Where(x => x.CreatedDate.Date >= DateTime.Now.AddDays(-10).Date);

                            // No order awaits payment, so rows come from the file with no service
                            // calls and nothing written back. Unlike the awaiting branch, the
                            // filtered orders are not sorted here.
                            var ordersList = new List<OrderList>();

                            foreach (var order in filteredOrders)
                            {
                                var orderlist = new OrderList();

                                // A null status throws at Contains below, as in the other
                                // branches.
                                orderlist.OrderStatus = order.OrderStatus;

                                orderlist.PaymentId = order.PaymentId;

                                if (orderlist.OrderStatus.Contains("AWAITING_PAYMENT"))
                                {
                                    orderlist.Status = ("/assets/pending.png");
                                    orderlist.AmountColor = "Black";
                                    orderlist.ShouldShowOffset = false;
                                    orderlist.IsVisible = true;
                                }
                                else if (orderlist.OrderStatus.ToLower() == "paid")
                                {
                                    orderlist.Status = ("/assets/paid.png");
                                    orderlist.AmountColor = "#02B966";
                                    orderlist.IsVisible = false;

                                }
                                else
                                {
                                    orderlist.Status = ("/assets/cancelled.png");
                                    orderlist.AmountColor = "#FF5252";
                                    orderlist.ShouldShowOffset = true;
                                    orderlist.IsVisible = false;

                                }

                                orderlist.OrderId = order.OrderId;
                                orderlist.TransactionId = order.TransactionId;
                                orderlist.AddedBy = order.AddedBy;
                                orderlist.CreatedDate = order.CreatedDate;
                                orderlist.CreatedDateString = order.CreatedDateString;
                                orderlist.Amount = order.Amount;
                                orderlist.QrImageUrl = order.QrImageUrl;
                                orderlist.QrBytes = order.QrBytes;
                                orderlist.CancelledDate = order.CancelledDate;
                                orderlist.CancelledBy = order.CancelledBy;

                                // Add the order to the new list
                                ordersList.Add(orderlist);
                            }
                            lock (exportLock)
                            {
                                OrdersList = ordersList;
                            }

                            // Update the UI in the main thread
                            Dispatcher.Invoke(() =>
                            {
                                cardListView.ItemsSource = OrdersList.OrderByDescending(x => x.CreatedDate);
                                dates.Text = DateTime.Now.AddDays(-10).ToString("dd.MM.yy") + " - " + (OrdersList.OrderByDescending(x => x.CreatedDate).FirstOrDefault()?.CreatedDate ?? DateTime.Now).ToString("dd.MM.yy");
                                // This branch never disabled the list. Enabling it anyway also
                                // undoes a disable left by CancelOrderList.
                                cardListView.IsTabStop = false;
                                cardListView.IsEnabled = true;
                            }
                            );
                        }
                        else
                        {
                            // Filter the orders by dates
                            var filteredOrders = Orders
                                .Where(x => x.CreatedDate.Date >= fromdate.Date && x.CreatedDate.Date <= todate.Date);

                            // Chosen range with no awaiting order. This uses the same inclusive
                            // date filter, applied to the single read made before Task.Run.
                            var ordersList = new List<OrderList>();

                            foreach (var order in filteredOrders)
                            {
                                var orderlist = new OrderList();

                                orderlist.OrderStatus = order.OrderStatus;

                                orderlist.PaymentId = order.PaymentId;

                                if (orderlist.OrderStatus.Contains("AWAITING_PAYMENT"))
                                {
                                    orderlist.Status = ("/assets/pending.png");
                                    orderlist.AmountColor = "Black";
                                    orderlist.ShouldShowOffset = false;
                                    orderlist.IsVisible = true;
                                }
                                else if (orderlist.OrderStatus.ToLower() == "paid")
                                {
                                    orderlist.Status = ("/assets/paid.png");
                                    orderlist.AmountColor = "#02B966";
                                    orderlist.IsVisible = false;

                                }
                                else
                                {
                                    orderlist.Status = ("/assets/cancelled.png");
                                    orderlist.AmountColor = "#FF5252";
                                    orderlist.ShouldShowOffset = true;
                                    orderlist.IsVisible = false;

                                }

                                orderlist.OrderId = order.OrderId;
                                orderlist.TransactionId = order.TransactionId;
                                orderlist.AddedBy = order.AddedBy;
                                orderlist.CreatedDate = order.CreatedDate;
                                orderlist.CreatedDateString = order.CreatedDateString;
                                orderlist.Amount = order.Amount;
                                orderlist.QrImageUrl = order.QrImageUrl;
                                orderlist.QrBytes = order.QrBytes;
                                orderlist.CancelledDate = order.CancelledDate;
                                orderlist.CancelledBy = order.CancelledBy;

                                // Add the order to the new list
                                ordersList.Add(orderlist);
                            }
                            lock (exportLock)
                            {
                                OrdersList = ordersList;
                            }

                            // Update the UI in the main thread
                            Dispatcher.Invoke(() =>
                            {
                                cardListView.ItemsSource = OrdersList.OrderByDescending(x => x.CreatedDate);
                                dates.Text = fromdate.ToString("dd.MM.yy") + " - " + todate.ToString("dd.MM.yy");
                                cardListView.IsTabStop = false;
                                cardListView.IsEnabled = true;
                            }
                            );
                        }
                    }
                }
                );
            }
            catch (Exception ex)
            {
                // Shows whatever OrdersList held before this pass and re-enables the list. On a
                // failed first load that is null, which leaves the list empty. When no range was
                // chosen, the label shows the DateTime.MinValue date at both ends.
                Dispatcher.Invoke(() =>
                {
                    cardListView.ItemsSource = OrdersList;                  
                    dates.Text = fromdate.ToString("dd.MM.yy") + " - " + todate.ToString("dd.MM.yy");
                    cardListView.IsTabStop = false;
                    cardListView.IsEnabled = true;
                }
                            );
            }
        }

        /// <summary>
        /// Blocks the calling thread until the service replies. It renews the token first if
        /// expired, sends GET ApiUrl/status/{transactionId} with the token as a Bearer header, and
        /// returns two items: the status, then pix_id as the payment id. A non-success code throws
        /// HttpRequestException. A key missing from the reply becomes an empty string through
        /// Convert.ToString.
        /// </summary>
        private List<string> GetOrderStatus(string transactionId)
        {
            // RefreshToken has no await inside, so it runs to completion here and ActiveUser.Token
            // already holds the new value when the request below reads it.
            if (IsJwtTokenExpired(ActiveUser.Token))
            {
                RefreshToken();
            }

            var client = new HttpClient();
            // The transaction id is appended to the path as given.
            var request = new HttpRequestMessage(HttpMethod.Get, Settings.Default.ApiUrl + "/status/" + transactionId);
            request.Headers.Add("Authorization", "Bearer " + ActiveUser.Token);

            var response = client.SendAsync(request).Result;
            response.EnsureSuccessStatusCode();
            var responseBody = response.Content.ReadAsStringAsync().Result;

            // JObject.Parse throws when the body is not a JSON object.
            var obj = JObject.Parse(responseBody);
            string status = Convert.ToString(obj["status"]);
            string paymentId = Convert.ToString(obj["pix_id"]);

            var statusAndPaymentId = new List<string>();
            statusAndPaymentId.Add(status);
            statusAndPaymentId.Add(paymentId);
            return statusAndPaymentId;
        }

        /// <summary>
        /// Any failure to read Data.xml, such as a missing or malformed file, gives an empty list
        /// instead of an exception. A refresh then shows no orders, and the cancellation pass finds
        /// nothing to do.
        /// </summary>
        private List<Order> LoadCardsWithOrders()
        {
            try
            {
                return XmlHelper.ReadOrdersFromXml(AppContext.BaseDirectory + "Data.xml");
            }
            catch (Exception ex)
            {
                return new List<Order>();
            }
        }

        /// <summary>
        /// Reads the token without checking its signature and compares its expiry, a UTC time from
        /// the exp claim, with the current UTC time. A token expiring this very moment counts as
        /// expired, and so does one with no exp claim, whose ValidTo is DateTime.MinValue. A null,
        /// empty or malformed token makes ReadJwtToken throw.
        /// </summary>
        private bool IsJwtTokenExpired(string token)
        {
            var tokenHandler = new JwtSecurityTokenHandler();
            var jwtToken = tokenHandler.ReadJwtToken(token);
            DateTime expiration = jwtToken.ValidTo;
            return expiration <= DateTime.UtcNow;
        }


        /// <summary>
        /// Turns a SecureString into Base64 text. The plain string's UTF-16 bytes are protected
        /// with DPAPI for the current Windows user and the entropy bytes, so only that user account
        /// can reverse it through DecryptString.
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
        /// Reverses EncryptString. Bad Base64, data protected for another user or with other
        /// entropy, and any other failure all give an empty SecureString instead of an exception.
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
        /// Appends the string one character at a time, then makes the result read-only so any later
        /// AppendChar on it throws. A null input throws at the foreach.
        /// </summary>
        public static System.Security.SecureString ToSecureString(string input)
        {
            System.Security.SecureString secure = new System.Security.SecureString();
            foreach (char c in input)
            {
                secure.AppendChar(c);
            }
            secure.MakeReadOnly();
            return secure;
        }


        /// <summary>
        /// Copies the SecureString into an unmanaged BSTR and reads it back as a managed string.
        /// The finally block zeroes and frees the BSTR even when the read throws. The returned
        /// value is an ordinary managed string.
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
        /// Logs in again with the email and password stored encrypted in the settings, then stores
        /// the returned access_token in ActiveUser.Token. Every exception is swallowed, which
        /// leaves the old token in place for the request that follows. If decryption fails, both
        /// values are empty strings and the login is sent with them.
        /// </summary>
        private async void RefreshToken()
        {
            try
            {
                System.Security.SecureString password = DecryptString(Properties.Settings.Default.Password);
                string readablepassword = ToInsecureString(password);

                System.Security.SecureString email = DecryptString(Properties.Settings.Default.Email);
                string readableemail = ToInsecureString(email);

                // The email is stored on ActiveUser even when the login below fails.
                ActiveUser.UserEmail = readableemail;

                var client = new System.Net.Http.HttpClient();

                var request = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Post,
                    Settings.Default.ApiUrl + "/login");

                // JObject builds the body, so quotes or backslashes in the credentials are escaped
                // in the JSON.
                request.Content = new System.Net.Http.StringContent(new JObject { ["email"] = readableemail, ["password"] = readablepassword }.ToString());

                request.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

                var response = client.SendAsync(request).Result;

                // A rejected login throws here, and the catch then leaves ActiveUser.Token
                // unchanged.
                response.EnsureSuccessStatusCode();

                var responseBody = response.Content.ReadAsStringAsync().Result;

                var obj = Newtonsoft.Json.Linq.JObject.Parse(responseBody);

                // A reply without access_token stores an empty string, which the next
                // IsJwtTokenExpired call cannot read.
                string token = Convert.ToString(obj["access_token"]);

                ActiveUser.Token = token;

            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Only a Button whose CommandParameter is a string does anything. The popup gets this
        /// window and the order id and is shown modally, so the handler waits until it closes.
        /// </summary>
        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            var cancelButton = sender as Button;
            if (cancelButton != null && cancelButton.CommandParameter is string orderId)
            {
                // Cancel the order or show a confirmation message
                confirmationpopup _confirmationpopup = new confirmationpopup(this,orderId);
                _confirmationpopup.ShowDialog();

            }
        }

        /// <summary>
        /// Cancels at the service and updates only the in-memory OrderList. Writing to Data.xml is
        /// left to the caller, so any failure is passed on to it. The list stays disabled
        /// afterwards because this method never re-enables it.
        /// </summary>
        public async Task CancelOrderList(string orderId)
        {
            // Every call starts one second late, which adds a second per order to the hourly pass.
            await Task.Delay(1000);

            Dispatcher.Invoke(() =>
            {
            cardListView.IsTabStop = true;
            cardListView.IsEnabled = false;
            });

            try
            {
                await Task.Run(async () =>
                {
                    // Looked up in the current OrdersList. An order outside the shown range gives
                    // null, and the NullReferenceException is passed on by the catch below.
                    var data = OrdersList.FirstOrDefault(x => x.OrderId == orderId);

                    if (IsJwtTokenExpired(ActiveUser.Token))
                    {
                        RefreshToken();
                    }

                    var client = new HttpClient();
                    var request = new HttpRequestMessage(HttpMethod.Post, Settings.Default.ApiUrl + "/cancel");
                    request.Headers.Add("Authorization", "Bearer " + ActiveUser.Token);
                    // The body is built by concatenation, with the transaction id inserted as it
                    // is. The request carries the content type set on the next line.
                    request.Content = new StringContent("{\n\"transaction_id\" : \"" + data.TransactionId + "\"}");
                    request.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/x-www-form-urlencoded");

                    var response = await client.SendAsync(request);
                    // A non-success reply throws before any field of the OrderList item changes.
                    response.EnsureSuccessStatusCode();
                    var responseContent = await response.Content.ReadAsStringAsync();

                    // Mixed-case Cancelled is set in memory, while CancelOrderAsync writes
                    // uppercase CANCELLED to the file. No Items.Refresh is done here, so how soon
                    // the row changes depends on OrderList itself.
                    data.OrderStatus = "Cancelled";

                    data.Status = ("/assets/cancelled.png");
                    data.AmountColor = "#FF5252";
                    data.ShouldShowOffset = true;


                }
            );
            }
            catch (Exception ex)
            {
                // A bare throw passes the exception on to the caller with its stack trace.
                throw;
            }
        }

        /// <summary>
        /// Sends the same request and makes the same in-memory changes as CancelOrderList. On
        /// success it re-enables the list, refreshes its items and shows a toast. Failures are
        /// swallowed, and the list stays disabled until the next refresh enables it. Data.xml is
        /// not written here; for an order in the range shown, the next refresh still reads
        /// AWAITING_PAYMENT, asks the service and writes back its answer.
        /// </summary>
        public async Task CancelOrder(string orderId)
        {
            await Task.Delay(1000);

            Dispatcher.Invoke(() =>
            {
                cardListView.IsTabStop = true;
                cardListView.IsEnabled = false;
            });

            try
            {
                await Task.Run(async () =>
                {
                    var data = OrdersList.FirstOrDefault(x => x.OrderId == orderId);

                    if (IsJwtTokenExpired(ActiveUser.Token))
                    {
                        RefreshToken();
                    }

                    var client = new HttpClient();
                    var request = new HttpRequestMessage(HttpMethod.Post, Settings.Default.ApiUrl + "/cancel");
                    request.Headers.Add("Authorization", "Bearer " + ActiveUser.Token);
                    request.Content = new StringContent("{\n\"transaction_id\" : \"" + data.TransactionId + "\"}");
                    request.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/x-www-form-urlencoded");

                    var response = await client.SendAsync(request);
                    response.EnsureSuccessStatusCode();
                    var responseContent = await response.Content.ReadAsStringAsync();

                    data.OrderStatus = "Cancelled";

                    data.Status = ("/assets/cancelled.png");
                    data.AmountColor = "#FF5252";
                    data.ShouldShowOffset = true;


                    // Update the UI in the main thread
                    Dispatcher.Invoke(() =>
                    {
                        cardListView.IsTabStop = false;
                        cardListView.IsEnabled = true;
                        // Items.Refresh redraws the rows so the changed status, icon and colour
                        // appear.
                        cardListView.Items.Refresh();
                        ToastService.ShowToast(this,"Cancelado");
                    }
                    );


                }
            );
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// On hover, shows the hidden amount in place of the date and amount, and shows the cancel
        /// button unless the row's order is cancelled or paid. The order is looked up in OrdersList
        /// by the cancel button's CommandParameter while exportLock is held, so a refresh cannot
        /// swap the list mid-lookup. Any exception, such as a missing button or order, is swallowed
        /// before the row changes.
        /// </summary>
        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                lock (exportLock) // Acessa o lock para evitar conflitos de threads
                {
                    // The cursor becomes a hand for the whole window, and Grid_MouseLeave sets it
                    // back to the arrow.
                    Cursor = System.Windows.Input.Cursors.Hand;

                    if (sender is Grid grid)
                    {
                        // Find the Button within the selected Grid
                        Button cancelButton = FindChild<Button>(grid, "cancelhidden");
                        var orderId = cancelButton.CommandParameter;


                        var order = OrdersList.FirstOrDefault(x => x.OrderId == orderId);

                        // CANCELED and CANCELLED must match exactly in upper case, while paid
                        // matches in any case.
                        if (order.OrderStatus == "CANCELED" || order.OrderStatus == "CANCELLED" || order.OrderStatus.ToLower() == "paid")
                        {
                            // The handler already runs on the UI thread, so Invoke runs this block
                            // at once.
                            Dispatcher.Invoke(() =>
                            {
                                if (cancelButton != null)
                                {
                                    cancelButton.Visibility = Visibility.Hidden;
                                }

                                // Find the TextBlock within the selected Grid
                                TextBlock lateramounttextBlock = FindChild<TextBlock>(grid, "amounthidden");

                                if (lateramounttextBlock != null)
                                {
                                    lateramounttextBlock.Visibility = Visibility.Visible;
                                }

                                TextBlock datedisplayed = FindChild<TextBlock>(grid, "datedisplayed");

                                if (datedisplayed != null)
                                {
                                    datedisplayed.Visibility = Visibility.Hidden;
                                }

                                TextBlock amountdisplayed = FindChild<TextBlock>(grid, "amountdisplayed");

                                if (amountdisplayed != null)
                                {
                                    amountdisplayed.Visibility = Visibility.Hidden;
                                }

                            }
                            );
                        }
                        else
                        {
                            Dispatcher.Invoke(() =>
                            {
                                if (cancelButton != null)
                                {
                                    cancelButton.Visibility = Visibility.Visible;
                                }

                                // Find the TextBlock within the selected Grid
                                TextBlock textBlock = FindChild<TextBlock>(grid, "amounthidden");

                                if (textBlock != null)
                                {
                                    textBlock.Visibility = Visibility.Visible;
                                }

                                TextBlock datedisplayed = FindChild<TextBlock>(grid, "datedisplayed");

                                if (datedisplayed != null)
                                {
                                    datedisplayed.Visibility = Visibility.Hidden;
                                }

                                TextBlock amountdisplayed = FindChild<TextBlock>(grid, "amountdisplayed");

                                if (amountdisplayed != null)
                                {
                                    amountdisplayed.Visibility = Visibility.Hidden;
                                }

                            }
                            );
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Undoes Grid_MouseEnter whatever the order's status: it hides the cancel button and the
        /// hidden amount and shows the date and amount again. OrdersList is not read here.
        /// </summary>
        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                lock (exportLock) // Acessa o lock para evitar conflitos de threads
                {
                    Cursor = System.Windows.Input.Cursors.Arrow;

                    if (sender is Grid grid)
                    {
                        // Find the Button within the selected Grid
                        Dispatcher.Invoke(() =>
                        {
                            Button cancelButton = FindChild<Button>(grid, "cancelhidden");
                            if (cancelButton != null)
                            {
                                cancelButton.Visibility = Visibility.Hidden;
                            }

                            // Find the TextBlock within the selected Grid
                            TextBlock lateramounttextBlock = FindChild<TextBlock>(grid, "amounthidden");

                            if (lateramounttextBlock != null)
                            {
                                lateramounttextBlock.Visibility = Visibility.Hidden;
                            }

                            TextBlock datedisplayed = FindChild<TextBlock>(grid, "datedisplayed");

                            if (datedisplayed != null)
                            {
                                datedisplayed.Visibility = Visibility.Visible;
                            }

                            TextBlock amountdisplayed = FindChild<TextBlock>(grid, "amountdisplayed");

                            if (amountdisplayed != null)
                            {
                                amountdisplayed.Visibility = Visibility.Visible;
                            }

                        }
                        );
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree. Each child is checked before its own children,
        /// and the first element of type T with the given Name is returned, or null if none
        /// matches. It only finds elements already in the visual tree, such as a row's template
        /// once it has been applied.
        /// </summary>
        private T FindChild<T>(DependencyObject parent, string childName) where T : FrameworkElement
        {
            var childrenCount = System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent);

            for (int i = 0; i < childrenCount; i++)
            {
                var child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i) as FrameworkElement;

                if (child != null && child is T && child.Name == childName)
                {
                    return (T)child;
                }

                var foundChild = FindChild<T>(child, childName);

                if (foundChild != null)
                {
                    return foundChild;
                }
            }

            return null;
        }

    /// <summary>
    /// Estilizar botões UI
    /// </summary>
    private void Button_MouseMove(object sender, MouseEventArgs e)
        {
            // Loads the active logout image from the assets folder beside the executable on every
            // move; Button_MouseLeave puts the inactive one back.
            string path = AppContext.BaseDirectory + "assets/logoutactive.png";
            ImageSourceConverter imgs = new ImageSourceConverter();
            logouticon.Source = imgs.ConvertFromString(path) as ImageSource;           

        }

        private void Button_MouseLeave(object sender, MouseEventArgs e)
        {
            string path = AppContext.BaseDirectory + "assets/logoutnotactive.png";
            ImageSourceConverter imgs = new ImageSourceConverter();
            logouticon.Source = imgs.ConvertFromString(path) as ImageSource;           
        }

        private void generateqrbtn_MouseLeave(object sender, MouseEventArgs e)
        {

            // The QR button's two icons are swapped the same way as the logout ones.
            string path = AppContext.BaseDirectory + "assets/generateqriconnotactive.png";
            ImageSourceConverter imgs = new ImageSourceConverter();
            qricon.Source = imgs.ConvertFromString(path) as ImageSource;

        }

        private void generateqrbtn_MouseMove(object sender, MouseEventArgs e)
        {
            string path = AppContext.BaseDirectory + "assets/generateqriconactive.png";
            ImageSourceConverter imgs = new ImageSourceConverter();
            qricon.Source = imgs.ConvertFromString(path) as ImageSource;
        }

        /// <summary>
        /// Saves the position, opens the QR window, stops both timers, then closes this one. Any
        /// failure before Show leaves this window open.
        /// </summary>
        private void generateqrbtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Saved here so LoadWindowPosition can restore it when this window is created
                // again.
                SaveWindowPosition();
                // Open the second window
                GenerateQrWindow generateQrWindow = new GenerateQrWindow();             

                try
                {
                    // Stop the cancellation and refresh time while app is away from order list
                    orderCancellationTimer.Stop();
                    refreshTimer.Stop();
                }
                catch (Exception)
                {

                }

                // The new window is shown before this one closes. At least one window stays open,
                // which matters under WPF's default shutdown on closing the last window.
                generateQrWindow.Show();

                // Close the current window
                Close();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Opens the detail view of the clicked row. The lookup and the status call run under
        /// exportLock on the UI thread, so a refresh waiting to swap OrdersList waits for the
        /// reply. A paid order opens PaidOrderWindow and an awaiting one opens the QR window. Any
        /// other status leaves the click without effect.
        /// </summary>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            lock (exportLock) // Acessa o lock para evitar conflitos de threads
            {
                // Check if sender is a Grid control
                if (sender is Grid grid)
                {
                    // Find the descriptionTB TextBlock inside the Grid

                    var orderIdTextBlock = FindChild<TextBlock>(grid, "orderIdlbl");

                    // The orderIdlbl text must equal the stored OrderId exactly, since this is a
                    // plain string comparison.
                    var order = OrdersList.FirstOrDefault(x => x.OrderId == orderIdTextBlock.Text);

                    // The status is fetched live on every click, so the window opened matches the
                    // service, not the cached list. If the order is gone or the service can't be
                    // reached, the click does nothing.
                    List<string> status;
                    try
                    {
                        status = GetOrderStatus(order.TransactionId);
                    }
                    catch (Exception ex)
                    {
                        return;
                    }

                    if (status[0].ToLower() == "paid")
                    {
                        SaveWindowPosition();
                        // The paid view gets the live pix_id from the reply, not the payment id
                        // held in the cached list.
                        PaidOrderWindow paidOrderWindow = new PaidOrderWindow(order.OrderId, order.Amount, order.CreatedDateString, order.TransactionId, status[1],
                            "PAGO", "#02B966","/assets/paid.png");

                        orderCancellationTimer.Stop();

                        try
                        {
                            // Stop the cancellation and refresh time while app is away from order list
                            orderCancellationTimer.Stop();
                            refreshTimer.Stop();
                        }
                        catch (Exception)
                        {

                        }

                        paidOrderWindow.Show();

                        // Close the current window
                        Close();
                    }
                    else if(status[0].Contains("AWAITING_PAYMENT"))
                    {
                        SaveWindowPosition();
                        // Substring(2) drops the first two characters of Amount, so an Amount of
                        // six characters passes its last four. An Amount shorter than two
                        // characters throws.
                        var qr = new QrCodeWindow(order.QrBytes, order.QrImageUrl, order.Amount.Substring(2), order.OrderId, order.CreatedDateString);
                        orderCancellationTimer.Stop();

                        try
                        {
                            // Stop the cancellation and refresh time while app is away from order list
                            orderCancellationTimer.Stop();
                            refreshTimer.Stop();
                        }
                        catch (Exception)
                        {

                        }

                        qr.Show();

                        // Close the current window
                        Close();
                    }
                }
            }
        }

        /// <summary>
        /// Writes the loaded OrdersList to ExportedOrders.csv, replacing any earlier file. This is
        /// the whole list from the last refresh, not the subset ApplyDateRangeFilter may be
        /// showing. Rows follow OrdersList's order: newest first in the default view, file order
        /// for a chosen range.
        /// </summary>
        private void btnExportOrders_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                lock (exportLock) // Acessa o lock para evitar conflitos de threads
                {
                    // A null or empty list only shows a toast, and no file is touched.
                    if (OrdersList != null && OrdersList.Count > 0)
                    {
                        // Environment.SpecialFolder.Personal resolves to the user's Documents
                        // folder on Windows.
                        var exportpath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ExportedOrders.csv");

                        // Create a configuration for CsvWriter
                        var csvConfig = new CsvHelper.Configuration.CsvConfiguration(System.Globalization.CultureInfo.InvariantCulture)
                        {
                            ShouldQuote = field => true
                        };

                        // Keys are OrderList property names and values are the column headers. The
                        // header row and every data row walk this same dictionary, so the columns
                        // line up. A key with no matching property makes GetProperty return null,
                        // and the export fails into the catch.
                        var propertyTranslations = new Dictionary<string, string>
                        {
                            { "OrderId", "Número do Pedido" },
                            { "TransactionId", "ID da transação" },
                            { "Amount", "Valor" },
                            { "OrderStatus", "Status" },
                            { "CreatedDateString", "Horário" },
                            { "PaymentId", "PIX ID" }
                        };

                        // Specify the full path to the CSV file
                        using (var writer = new System.IO.StreamWriter(exportpath))
                        using (var csv = new CsvWriter(writer, csvConfig))
                        {
                            // Write the translated header manually
                            foreach (var property in propertyTranslations)
                            {
                                csv.WriteField(property.Value);
                            }

                            // Write the data
                            csv.NextRecord();
                            foreach (var order in OrdersList)
                            {
                                foreach (var property in propertyTranslations)
                                {
                                    // Read by reflection from each order, one column per
                                    // dictionary entry.
                                    var value = order.GetType().GetProperty(property.Key).GetValue(order);
                                    csv.WriteField(value);
                                }

                                csv.NextRecord();
                            }

                            ToastService.ShowToast(this, "Pedidos exportados com sucesso para:" + exportpath);
                        }


                    }
                    else
                    {
                        ToastService.ShowToast(this, "Não há pedidos para exportar.");
                    }
                }
            }
            catch (Exception ex)
            {

                // A failure part-way can leave a partly written file behind.
                ToastService.ShowToast(this, "Ocorreu um erro ao exportar pedidos");

            }
        }

        private void cardListView_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// filtro de pesquisa por data 
        /// </summary>
        public void ApplyDateRangeFilter(DateTime startDate, DateTime endDate)
        {
            // Holds exportLock so a refresh cannot swap OrdersList while it is being filtered.
            lock (exportLock) // Acessa o lock para evitar conflitos de threads
            {
                // Storing the range here makes every later refresh re-read Data.xml for it instead
                // of the last ten days.
                fromdate = startDate;
                todate = endDate;

                dates.Text = fromdate.ToString("dd.MM.yy") + " - " + todate.ToString("dd.MM.yy");

                // Filter the loaded data based on the date range
                var filteredData = OrdersList.Where(order => order.CreatedDate.Date >= startDate.Date && order.CreatedDate.Date <= endDate.Date).ToList();               

                // Shown at once from the list already loaded, unsorted and both ends inclusive by
                // date. The next refresh replaces it with a freshly read, sorted list, and an
                // order created since the last refresh appears only then.
                cardListView.ItemsSource = filteredData;
            }
        }

        private void logoutbtn_Click(object sender, RoutedEventArgs e)
        {

            // Shown modally, so the handler returns only after the popup closes.
            confirmationpopuplogout _confirmationpopup = new confirmationpopuplogout();

            _confirmationpopup.ShowDialog();

        }
        #endregion

        /// <summary>
        /// The filter window gets this window and runs modally, so isOpen is set only after it
        /// closes.
        /// </summary>
        private void dates_MouseDown(object sender, MouseButtonEventArgs e)
        {

            // Open the second window

            filterwindow filterwindow = new filterwindow(this);
            filterwindow.ShowDialog();
            isOpen = true;


        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Function to close the window
            Close();
        }

        // Function to save the window position
        private void SaveWindowPosition()
        {
            // Save the window position and size
            Settings.Default.WindowLeft = Left;
            // Width and Height are saved too, though LoadWindowPosition reads back only the
            // position.
            Settings.Default.WindowTop = Top;
            Settings.Default.WindowWidth = Width;
            Settings.Default.WindowHeight = Height;
            // Settings.Save persists the values for the current user so they outlast this run.
            Settings.Default.Save();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // A logout closes this window without the buttons above, so both timers stop here too.
            // The refresh timer does not exist until the first load has finished.
            orderCancellationTimer.Stop();
            refreshTimer?.Stop();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so the check comes first.
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }
        private void cancelhidden_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
