using GarmeNix.Views;
using PhoneHost;
using Xamarin.Forms;
using Xunit;

namespace GarmeNix.Tests
{
    /// <summary>
    /// J1–J9: choosing a broker, logging in and out.
    /// </summary>
    [Collection("App")]
    public class SessionTests
    {
        private readonly AppFixture app;

        public SessionTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void LoginShowsTheMenuWithTheAccountsQuotes()
        {
            app.TypeLogin("demo", "demo");
            app.WaitFor(() => Phone.App.MainPage is NavigationPage nav && nav.CurrentPage is FlyoutPage1, "the menu");
            app.WaitFor(() => VertexAppManager.Instance.DataBuffer.SymbolsBuffer?.Count > 0, "the quotes");
        }
    }
}
