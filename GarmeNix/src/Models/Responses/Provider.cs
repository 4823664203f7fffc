namespace GarmeNix.Models.Responses
{
    /// <summary>
    /// A delivery provider, from the provider list and the provider pushes. The names are spelled
    /// as the handlers and the cart page use them.
    /// </summary>
    public class Provider
    {
        public long ProvidertId { get; set; }

        public string ProvidertName { get; set; }

        public string ProviderDescription { get; set; }

        public string ProviderEmail { get; set; }

        public string ProviderMobile { get; set; }

        public string ProviderAddress { get; set; }

        public bool isEnabled { get; set; }
    }
}
