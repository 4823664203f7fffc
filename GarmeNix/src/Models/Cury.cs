namespace GarmeNix.Models
{
    /// <summary>
    /// A link-relation entry ("curies") of a gateway answer. The app reads none of its fields.
    /// </summary>
    public class Cury
    {
    }
}
