namespace GarmeNix.Views
{
    /// <summary>
    /// The kind of text an entry holds, as the AutofillEffect hint tells the platform.
    /// </summary>
    public enum AutofillContentType
    {
        None,
        Username,
        Password
    }
}
