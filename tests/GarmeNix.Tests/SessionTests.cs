using PhoneHost;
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
            app.LogIn("demo", "demo");
            Assert.True(Phone.InvokeOnMainThread(() => VertexAppManager.Instance.DataBuffer.SymbolsBuffer.Count) >= app.Server.State.Data.Symbols.Count - 1);
        }
    }
}
