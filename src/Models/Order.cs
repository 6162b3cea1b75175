/*
 * Flat record of one order. Its public get/set properties and implicit parameterless constructor
 * let XmlSerializer write and read it as one element of the order list.
 */
using System;

namespace QRCodeGenerator.Models
{
    /// <summary>
    /// One order as stored in Data.xml.
    /// </summary>
    public class Order
    {
        public string OrderId { get; set; }
        public string TransactionId { get; set; }
        public string Amount { get; set; }
        public string OrderStatus { get; set; }
        public string PaymentId { get; set; }
        public string QrBytes { get; set; }
        public string QrImageUrl { get; set; }
        public string AddedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        /// <summary>
        /// Stored as separate text; this class never derives it from CreatedDate.
        /// </summary>
        public string CreatedDateString { get; set; }
        public string CancelledBy { get; set; }
        public string CancelledDate { get; set; }
    }
}
