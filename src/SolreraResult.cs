namespace SoldeVex.ZentaRa.Product.Core.DataContract
{
    /// <summary>
    /// The outcome of a business call: whether it succeeded, its message and any data it returns.
    /// </summary>
    public class SolreraResult
    {
        public bool success { get; set; }
        public MessageResult message { get; set; }
        public object data { get; set; }
    }

    /// <summary>
    /// A message for the caller: its type ("S" success, "E" error) and its text.
    /// </summary>
    public class MessageResult
    {
        public string type { get; set; }
        public string text { get; set; }
    }
}
