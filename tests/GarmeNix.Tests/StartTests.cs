using System.Linq;
using GarmeNix.Views;
using PhoneHost;
using Xunit;

namespace GarmeNix.Tests
{
    /// <summary>
    /// The start: the app reads the broker list from the stand-in server and shows the login page.
    /// </summary>
    [Collection("App")]
    public class StartTests
    {
        private readonly AppFixture app;

        public StartTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void StartShowsTheLoginPageWithTheBrokersFromTheList()
        {
            app.WaitFor(() => Phone.VisiblePage is LoginPage, "the login page");
            var names = Phone.InvokeOnMainThread(() => VertexAppManager.Instance.Servers.ServersList.Select(s => s.CompanyName).ToList());
            Assert.Equal(app.Server.State.Data.Brokers.Select(b => b["companyName"].ToString()), names);
        }
    }
}
