using System.Globalization;
using GarmeNix.Responses;
using Xunit;

namespace GarmeNix.Tests
{
    /// <summary>
    /// The rules every price and time on the quote, trade and history pages are shown by (in the app's
    /// collection: a symbol reads its texts from the app's resources).
    /// </summary>
    [Collection("App")]
    public class FormattingTests
    {
        public FormattingTests(AppFixture app)
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        }

        [Fact]
        public void PriceIsShownWithItsSymbolsPipLocation()
        {
            Assert.Equal("1.23457", 1.2345678m.SetPrice(new MWSymbol { PipLocation = -5 }));
            Assert.Equal("1950.5", 1950.46m.SetPrice(new MWSymbol { PipLocation = -1 }));
            Assert.Equal("0.00", 0m.SetPrice(new MWSymbol { PipLocation = -5 }));
            Assert.Equal("1.2345678", 1.2345678m.SetPrice(null));
        }

        [Fact]
        public void ServerTimeIsMovedToTheClientsZone()
        {
            Assert.Equal("2024/01/05 13:00", VFXUtils.FormatDate("2024-01-05 10:00", 2, 5, "yyyy/MM/dd HH:mm", "test"));
        }
    }
}
