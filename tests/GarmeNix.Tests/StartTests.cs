using System.Linq;
using GarmeNix.Views;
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
            Assert.IsType<LoginPage>(app.FirstPage);
            Assert.Equal(app.Server.State.Data.Brokers.Select(b => b["companyName"].ToString()), app.BrokersAtStart);
        }
    }
}
