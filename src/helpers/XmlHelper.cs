using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using QRCodeGenerator.Models;

namespace QRCodeGenerator.helpers
{
    /// <summary>
    /// Reads and writes the order file (Data.xml) as one serialized list of orders.
    /// </summary>
    public static class XmlHelper
    {
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(List<Order>));

        public static List<Order> ReadOrdersFromXml(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                return (List<Order>)serializer.Deserialize(stream);
            }
        }

        /// <summary>
        /// Adds one order to the file, creating the file when it is missing.
        /// </summary>
        public static void AppendToXmlFile(Order order, string path)
        {
            var orders = File.Exists(path) ? ReadOrdersFromXml(path) : new List<Order>();
            orders.Add(order);
            WriteOrders(orders, path);
        }

        /// <summary>
        /// Replaces the stored order whose OrderId is orderId; the other orders stay as they are.
        /// </summary>
        public static void UpdateXmlFile(Order order, string path, string orderId)
        {
            var orders = ReadOrdersFromXml(path)
                .Select(x => x.OrderId == orderId ? order : x)
                .ToList();
            WriteOrders(orders, path);
        }

        private static void WriteOrders(List<Order> orders, string path)
        {
            using (var stream = File.Create(path))
            {
                serializer.Serialize(stream, orders);
            }
        }
    }
}
