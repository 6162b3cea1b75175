/*
 * Round-trip tests for XmlHelper against a fresh temp file: each test starts with no file, builds
 * orders with NewOrder, writes them through AppendToXmlFile or UpdateXmlFile and reads them back
 * with ReadOrdersFromXml. xUnit makes a new instance per test, so the path is unique to each test
 * and Dispose removes the file afterwards.
 */
using System;
using System.IO;
using QRCodeGenerator.helpers;
using QRCodeGenerator.Models;
using Xunit;

namespace QRCodeGenerator.Tests
{
    public class XmlHelperTests : IDisposable
    {
        /// <summary>
        /// The GUID prefix gives each test its own file, so no test sees another's orders.
        /// </summary>
        private readonly string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + "Data.xml");

        public void Dispose()
        {
            File.Delete(path);
        }

        private static Order NewOrder(string orderId)
        {
            // A fixed timestamp makes two NewOrder calls with the same id produce equal orders,
            // which the equivalence checks in the update test rely on.
            var created = new DateTime(2026, 3, 4, 15, 6, 7);
            return new Order
            {
                AddedBy = "loja@exemplo.com",
                CreatedDate = created,
                OrderId = orderId,
                TransactionId = "tx-" + orderId,
                OrderStatus = "AWAITING_PAYMENT",
                QrBytes = "00020126pix" + orderId,
                QrImageUrl = "http://localhost:5000/qr/tx-" + orderId,
                Amount = "R$ 1.234,56",
                CancelledBy = "",
                CancelledDate = "",
                CreatedDateString = created.ToString("dd.MM.yyyy - HH:mm"),
                PaymentId = ""
            };
        }

        [Fact]
        public void AppendCreatesMissingFileAndEveryFieldReadsBack()
        {
            var order = NewOrder("#000042");

            XmlHelper.AppendToXmlFile(order, path);

            var stored = Assert.Single(XmlHelper.ReadOrdersFromXml(path));
            // Strict equivalence compares every public property, so any field that XmlSerializer
            // lost or altered, the DateTime included, fails here.
            Assert.Equivalent(order, stored, strict: true);
        }

        [Fact]
        public void SecondAppendKeepsTheFirstOrder()
        {
            XmlHelper.AppendToXmlFile(NewOrder("#000001"), path);
            XmlHelper.AppendToXmlFile(NewOrder("#000002"), path);

            var orders = XmlHelper.ReadOrdersFromXml(path);

            Assert.Equal(new[] { "#000001", "#000002" }, orders.ConvertAll(x => x.OrderId));
        }

        [Fact]
        public void UpdateReplacesOnlyTheOrderWithThatId()
        {
            XmlHelper.AppendToXmlFile(NewOrder("#000001"), path);
            XmlHelper.AppendToXmlFile(NewOrder("#000002"), path);
            XmlHelper.AppendToXmlFile(NewOrder("#000003"), path);
            var paid = NewOrder("#000002");
            paid.OrderStatus = "PAID";
            paid.PaymentId = "pix-9";

            // Only the middle order matches, so the first and third must come back unchanged and
            // in their places.
            XmlHelper.UpdateXmlFile(paid, path, "#000002");

            var orders = XmlHelper.ReadOrdersFromXml(path);
            Assert.Equal(3, orders.Count);
            Assert.Equivalent(NewOrder("#000001"), orders[0], strict: true);
            Assert.Equivalent(paid, orders[1], strict: true);
            Assert.Equivalent(NewOrder("#000003"), orders[2], strict: true);
        }
    }
}
