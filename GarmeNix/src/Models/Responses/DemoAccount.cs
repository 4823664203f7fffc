namespace GarmeNix.Models.Responses
{
    /// <summary>
    /// The demo account the broker's web service opened (the JSON inside its "d" field). The app
    /// fills the login form with the user name it was given.
    /// </summary>
    public class DemoAccount
    {
        public string UserName { get; set; }
    }
}
