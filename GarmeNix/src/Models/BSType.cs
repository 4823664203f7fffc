namespace GarmeNix
{
    /// <summary>
    /// The side of an order or position, with the values of its BuySell field: 1 buy, -1 sell.
    /// </summary>
    public enum BSType
    {
        Buying = 1,
        Selling = -1
    }
}
