namespace GarmeNix.Models
{
    /// <summary>
    /// A payment of a gateway order; its state is "STARTED", "FAILED", "CAPTURED" and so on.
    /// </summary>
    public class Payment
    {
        public string State { get; set; }
    }
}
