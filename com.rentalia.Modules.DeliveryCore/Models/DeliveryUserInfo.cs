namespace StockTraderRI.Infrastructure.Models
{
    /// <summary>
    /// A courier's profile; the mobile number is its key in the store.
    /// </summary>
    public class DeliveryUserInfo
    {
        public string Name { get; set; }
        public string Mobile { get; set; }
        public string Logo { get; set; }
    }
}
