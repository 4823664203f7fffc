namespace GarmeNix
{
    /// <summary>
    /// Result codes the trading server answers an SL/TP order update with; any other value is the
    /// number of the updated order. The values are those the other order replies use for the
    /// same outcomes.
    /// </summary>
    public enum ZenvoVanResultVal
    {
        BAD_CONNECTION = -51,
        BAD_CONDITION_VIOLATED = -50,
        ORDER_PENDED = -11,
        CLOSED_TRADING = -5,
        ORDER_ALREADY_DONE_OR_CANCELLED = -4,
        NOT_FOUND = -3,
        INVALID_AMOUNT = -2
    }
}
