using System;
using System.Linq;
using GarmeNix.Views;
using PhoneHost;
using Syncfusion.ListView.XForms;
using Syncfusion.ListView.XForms.Control.Helpers;
using Syncfusion.SfNumericTextBox.XForms;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;
using Xunit;
using static GarmeNix.Tests.Ui;

namespace GarmeNix.Tests
{
    /// <summary>
    /// A deposit by card (the gateway stand-in answers every payment unpaid; only the test's own
    /// SetPaid makes one paid) and the delivery cart.
    /// </summary>
    [Collection("App")]
    public class PaymentDeliveryTests
    {
        private readonly AppFixture app;

        public PaymentDeliveryTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void UnpaidDepositIsReportedAndNotBooked()
        {
            app.LogIn("demo", "demo");
            var deposit = Phone.InvokeOnMainThread(() => VertexAppManager.Instance.DataBuffer.AccountSummary.Deposit);
            using (var printed = new Printed())
            {
                PayByCard(25m);
                app.WaitFor(() => printed.Has("toast: " + Text("OrderFailed")), "the order failed toast");
                Assert.False(printed.Has("toast: " + Text("OrderSuccessful")));
            }
            Assert.Equal(deposit, Phone.InvokeOnMainThread(() => VertexAppManager.Instance.DataBuffer.AccountSummary.Deposit));
        }

        [Fact]
        public void PaidDepositGoesToTheAccountsSummary()
        {
            app.LogIn("demo", "demo");
            var deposit = Phone.InvokeOnMainThread(() => VertexAppManager.Instance.DataBuffer.AccountSummary.Deposit);
            using (var printed = new Printed())
            {
                var reference = PayByCard(40m);
                Assert.True(app.Server.Gateway.SetPaid(reference));
                app.WaitFor(() => printed.Has("toast: " + Text("OrderSuccessful")), "the order successful toast");
                app.WaitFor(() => VertexAppManager.Instance.DataBuffer.AccountSummary.Deposit == deposit + 40m, "the deposit in the summary");
            }
            app.WaitFor(() => !Phone.App.MainPage.Navigation.NavigationStack.OfType<ChargeAccountPage>().Any(), "the deposit page closed");
        }

        [Fact]
        public void ZeroAmountIsRefusedBeforeTheGateway()
        {
            app.LogIn("demo", "demo");
            var orders = app.Server.Gateway.References().Count;
            var message = Text("InvalidAmount");
            OpenDeposit();
            Phone.InvokeOnMainThread(() =>
            {
                var page = (ChargeAccountPage)Phone.VisiblePage;
                Ui.Find<SfNumericTextBox>(page).Value = 0d;
                var submit = Ui.Find<Button>(page);
                Assert.False(submit.IsEnabled);
                Ui.Tap(submit);
            });
            app.WaitFor(() => Ui.Find<SfTextInputLayout>(Phone.VisiblePage, l => l.HasError)?.ErrorText == message, "the invalid amount message");
            Assert.Equal(orders, app.Server.Gateway.References().Count);
        }

        [Fact]
        public void DeliveryFromAGoldPositionIsSentAndRecorded()
        {
            app.LogIn("demo", "demo", "GarmeNix Bullion");
            var position = Buy("XAUUSD", 1m);
            OpenCart(position);
            Assert.Equal(0.2m, SendCart("Gold bar 1 oz", 2));
            app.WaitFor(() => VertexAppManager.Instance.DataBuffer.PositionsBuffer.FirstOrDefault(p => p.Id == position.Id)?.Amount == 0.8m, "the delivered lots off the position");
        }

        [Fact]
        public void DeliveryFromANetPositionTakesItsPositionsLots()
        {
            // A broker with the old delivery cart (CartPage).
            app.LogIn("demo", "demo");
            Buy("XAUUSD", 0.5m);
            Buy("XAUUSD", 0.5m);
            Phone.InvokeOnMainThread(() => VertexAppManager.Instance.MainPage.CurrentPage = VertexAppManager.Instance.MainPage.Children.OfType<NetTradeLazyViewPage>().First());
            app.WaitFor(() => Ui.Find<NetTradeView>(VertexAppManager.Instance.MainPage.CurrentPage) != null, "the NetTrade tab");
            var list = Phone.InvokeOnMainThread(() => Ui.Find<SfListView>(Ui.Find<NetTradeView>(VertexAppManager.Instance.MainPage.CurrentPage)));
            Func<object, bool> bought = row => (row as Responses.OpenPosition)?.SymbolName == "XAUUSD" && ((Responses.OpenPosition)row).BuySell == 1;
            OpenCart(list, bought);
            Assert.Equal(0.7m, SendCart("Gold bar 1 oz", 7));
            // The server takes the lots off the positions, oldest first; the net row sums what is left.
            app.WaitFor(() => Ui.Rows(list).Where(bought).Sum(row => ((Responses.OpenPosition)row).Amount) == 0.3m, "the net position's remaining lots");
        }

        [Fact]
        public void DeliveryFromAFixingOrderCountsAsDelivered()
        {
            app.LogIn("demo", "demo", "GarmeNix Bullion");
            var before = Phone.InvokeOnMainThread(() => VertexAppManager.Instance.DataBuffer.FixedOrdersBuffer.Select(o => o.Id).ToList());
            // The chart's Buy on a symbol that trades by fixing places a fixing order.
            BuyAtChart("GOLDFIX", 3m);
            app.WaitFor(() => VertexAppManager.Instance.DataBuffer.FixedOrdersBuffer.Any(o => !before.Contains(o.Id)), "the new fixing order");
            var order = Phone.InvokeOnMainThread(() => VertexAppManager.Instance.DataBuffer.FixedOrdersBuffer.First(o => !before.Contains(o.Id)));
            Phone.InvokeOnMainThread(() =>
            {
                VertexAppManager.Instance.MainPage.CurrentPage = VertexAppManager.Instance.MainPage.Children.OfType<TradesLazyViewPage>().First();
            });
            app.WaitFor(() => Ui.Find<TradeView>(VertexAppManager.Instance.MainPage.CurrentPage) != null, "the Trades tab");
            var list = Phone.InvokeOnMainThread(() =>
            {
                VertexAppManager.Instance.TradeViewModel.selectedIndex = 2;
                return Ui.Find<SfListView>(Ui.Find<TradeView>(VertexAppManager.Instance.MainPage.CurrentPage), l => l.ItemsSource == VertexAppManager.Instance.TradeViewModel.FixedOrders);
            });
            OpenCart(list, row => (row as Responses.FixedOrder)?.Id == order.Id);
            Assert.Equal(2m, SendCart("Gold coin 1 oz", 2));
            app.WaitFor(() => order.RemainingAmount == 1m, "the order's remaining lots");
        }

        [Fact]
        public void EmptyCartIsRefusedAndNothingDelivered()
        {
            app.LogIn("demo", "demo", "GarmeNix Bullion");
            var position = Buy("XAUUSD", 0.5m);
            OpenCart(position);
            using (var printed = new Printed())
            {
                Phone.InvokeOnMainThread(() =>
                {
                    var page = (CartPage2)Phone.VisiblePage;
                    Ui.Find<Picker>(page).SelectedIndex = 0;
                    Ui.Tap(Ui.Find<Button>(page, b => b.Text == Text("Delivery")));
                });
                app.WaitFor(() => printed.Has("toast: " + Text("EmptyCartError")), "the empty cart toast");
            }
            Assert.True(Phone.InvokeOnMainThread(() => Phone.VisiblePage is CartPage2));
            Assert.Equal(0.5m, Phone.InvokeOnMainThread(() => VertexAppManager.Instance.DataBuffer.PositionsBuffer.First(p => p.Id == position.Id).Amount));
        }

        /// <summary>
        /// Shows the trades tab and taps the position's row, whose action sheet is answered "Delivery"; waits
        /// for the cart with the symbol's delivery items.
        /// </summary>
        private void OpenCart(Responses.OpenPosition position)
        {
            Phone.InvokeOnMainThread(() => VertexAppManager.Instance.MainPage.CurrentPage = VertexAppManager.Instance.MainPage.Children[2]);
            app.WaitFor(() => VertexAppManager.Instance.TradeViewModel != null, "the trades tab");
            // The row's tap runs ShowDetailsCommand with the row's position.
            Phone.QueueAnswer(Text("Delivery"));
            Phone.InvokeOnMainThread(() => VertexAppManager.Instance.TradeViewModel.ShowDetailsCommand.Execute(position));
            app.WaitFor(() => Phone.VisiblePage is CartPage2, "the delivery cart");
        }

        /// <summary>
        /// Taps the details part of the list's row whose item matches, answers its action sheet "Delivery"
        /// and waits for the cart.
        /// </summary>
        private void OpenCart(SfListView list, Func<object, bool> match)
        {
            app.WaitFor(() => Ui.Rows(list).Any(match), "the row");
            Phone.QueueAnswer(Text("Delivery"));
            Phone.InvokeOnMainThread(() =>
            {
                var row = SfListViewHelper.GetVisualContainer(list).Children.OfType<ListViewItem>().First(item => match(item.BindingContext));
                Ui.Tap(Ui.Find<View>(row, v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any(t => t.Command != null)));
            });
            app.WaitFor(() => Phone.VisiblePage?.BindingContext is ViewsModels.CartViewModel, "the delivery cart");
        }

        /// <summary>
        /// On the open cart, adds the item (Add to cart shows the row's quantity box, where the pieces are
        /// chosen), picks the first branch and taps Delivery; waits for the delivery order's toast and
        /// returns the lots the cart showed.
        /// </summary>
        private decimal SendCart(string itemName, int pieces)
        {
            using (var printed = new Printed())
            {
                var total = Phone.InvokeOnMainThread(() =>
                {
                    var page = Phone.VisiblePage;
                    var row = Row(Ui.Find<CollectionView>(page), itemName);
                    Ui.Find<Syncfusion.XForms.Buttons.SfButton>(row).SendClicked();
                    Ui.Find<Syncfusion.SfNumericUpDown.XForms.SfNumericUpDown>(row).Value = (double)pieces;
                    var lots = ((ViewsModels.CartViewModel)page.BindingContext).DeliveryTotal;
                    Ui.Find<Picker>(page).SelectedIndex = 0;
                    Ui.Tap(Ui.Find<Button>(page, b => b.Text == Text("Delivery")));
                    return lots;
                });
                app.WaitFor(() => printed.Has("toast: " + " " + Text("DeliveryOrder") + " #"), "the delivery order toast");
                return total;
            }
        }

        /// <summary>
        /// The list's row for the item of that name, made from the list's template as the list's renderer makes
        /// it (the phone stand-in renders nothing).
        /// </summary>
        private static View Row(CollectionView list, string itemName)
        {
            var row = (View)list.ItemTemplate.CreateContent();
            row.BindingContext = ((System.Collections.IEnumerable)list.ItemsSource).Cast<Responses.DeliveryItem>().First(i => i.ItemName == itemName);
            return row;
        }

        /// <summary>
        /// Buys amount of the symbol at the ask, with the chart's Buy button; returns the new position.
        /// </summary>
        private Responses.OpenPosition Buy(string name, decimal amount)
        {
            var before = Phone.InvokeOnMainThread(() => VertexAppManager.Instance.DataBuffer.PositionsBuffer.Select(p => p.Id).ToList());
            BuyAtChart(name, amount);
            app.WaitFor(() => VertexAppManager.Instance.DataBuffer.PositionsBuffer.Any(p => p.PosSymbol.Name == name && !before.Contains(p.Id)), "the new position");
            return Phone.InvokeOnMainThread(() => VertexAppManager.Instance.DataBuffer.PositionsBuffer.First(p => p.PosSymbol.Name == name && !before.Contains(p.Id)));
        }

        private static void BuyAtChart(string name, decimal amount)
        {
            Phone.InvokeOnMainThread(() =>
            {
                var chart = VertexAppManager.Instance.WebChartPage.ChartViewModel;
                chart.Symbol = VertexAppManager.Instance.DataBuffer.SymbolsBuffer.Values.First(s => s.Name == name);
                chart.Amount = amount.ToString(System.Globalization.CultureInfo.InvariantCulture);
                chart.BuyCommand.Execute(null);
            });
        }

        /// <summary>
        /// Opens the deposit page from the menu, types the amount, taps Submit and waits for the gateway's
        /// payment page; returns the gateway order's reference.
        /// </summary>
        private string PayByCard(decimal amount)
        {
            var orders = app.Server.Gateway.References().Count;
            OpenDeposit();
            Phone.InvokeOnMainThread(() =>
            {
                var page = Phone.VisiblePage;
                Ui.Find<SfNumericTextBox>(page).Value = (double)amount;
                Ui.Tap(Ui.Find<Button>(page));
            });
            app.WaitFor(() => Phone.VisiblePage is PaymentPage, "the payment page");
            Assert.Equal(orders + 1, app.Server.Gateway.References().Count);
            return app.Server.Gateway.References().Last();
        }

        private void OpenDeposit()
        {
            // The menu entry's tap runs the flyout's NavigateCommand with the entry's index (7, Deposit).
            Phone.InvokeOnMainThread(() => VertexAppManager.Instance.FlyoutPage1FlyoutViewModel.NavigateCommand.Execute(7));
            app.WaitFor(() => Phone.VisiblePage is ChargeAccountPage, "the deposit page");
        }
    }
}
