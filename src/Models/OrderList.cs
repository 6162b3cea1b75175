namespace QRCodeGenerator.Models
{
    /// <summary>
    /// An order as shown in the order list: Status is the path of its status icon.
    /// </summary>
    public class OrderList : Order
    {
        public string Status { get; set; }
        public string AmountColor { get; set; }
        public bool ShouldShowOffset { get; set; }
        public bool IsVisible { get; set; }
    }
}
