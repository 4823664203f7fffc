using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GarmeNix.Views;
using PhoneHost;
using Syncfusion.SfNumericTextBox.XForms;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xunit;

namespace GarmeNix.Tests
{
    /// <summary>
    /// J39–J40: a deposit by card (the gateway stand-in answers every payment unpaid; only the test's own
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
            using (var toasts = new Toasts())
            {
                var reference = PayByCard(25m);
                app.WaitFor(() => toasts.Contains(Text("OrderFailed")), "the order failed toast");
                Assert.False(toasts.Contains(Text("OrderSuccessful")));
                Assert.Equal("FAILED", app.Server.Gateway.StateOf(reference));
                Assert.False(app.Server.Gateway.SetPaid(reference));
            }
            Assert.Equal(deposit, Phone.InvokeOnMainThread(() => VertexAppManager.Instance.DataBuffer.AccountSummary.Deposit));
        }

        [Fact]
        public void PaidDepositGoesToTheAccountsSummary()
        {
            app.LogIn("demo", "demo");
            var deposit = Phone.InvokeOnMainThread(() => VertexAppManager.Instance.DataBuffer.AccountSummary.Deposit);
            using (var toasts = new Toasts())
            {
                var reference = PayByCard(40m);
                Assert.True(app.Server.Gateway.SetPaid(reference));
                app.WaitFor(() => toasts.Contains(Text("OrderSuccessful")), "the order successful toast");
                app.WaitFor(() => VertexAppManager.Instance.DataBuffer.AccountSummary.Deposit == deposit + 40m, "the deposit in the summary");
            }
            app.WaitFor(() => !Phone.App.MainPage.Navigation.NavigationStack.OfType<ChargeAccountPage>().Any(), "the deposit page closed");
        }

        [Fact]
        public void ZeroAmountIsRefusedBeforeTheGateway()
        {
            app.LogIn("demo", "demo");
            var orders = app.Server.Gateway.References().Count;
            OpenDeposit();
            Phone.InvokeOnMainThread(() =>
            {
                var page = (ChargeAccountPage)Phone.VisiblePage;
                Ui.Find<SfNumericTextBox>(page).Value = 0d;
                Assert.True(page.ChargeAccountViewModel.HasAmountError);
                var submit = Ui.Find<Button>(page);
                Assert.False(submit.IsEnabled);
                Ui.Tap(submit);
            });
            System.Threading.Thread.Sleep(500);
            Assert.Equal(orders, app.Server.Gateway.References().Count);
        }

        [Fact]
        public void DeliveryFromAGoldPositionIsSentAndRecorded()
        {
            app.LogIn("demo", "demo", "GarmeNix Bullion");
            var position = Buy("XAUUSD", 1m);
            OpenCart(position);
            using (var toasts = new Toasts())
            {
                Phone.InvokeOnMainThread(() =>
                {
                    var page = (CartPage2)Phone.VisiblePage;
                    // Add to cart shows the row's quantity box, where two pieces are chosen.
                    var row = Row(Ui.Find<CollectionView>(page), "Gold bar 1 oz");
                    Ui.Find<Syncfusion.XForms.Buttons.SfButton>(row).SendClicked();
                    Ui.Find<Syncfusion.SfNumericUpDown.XForms.SfNumericUpDown>(row).Value = 2d;
                    Assert.Equal(0.2m, page.CartViewModel.DeliveryTotal);
                    Ui.Find<Picker>(page).SelectedIndex = 0;
                    Ui.Tap(Ui.Find<Button>(page, b => b.Text == LocalizationResourceManager.Current.GetValue("Delivery")));
                });
                app.WaitFor(() => toasts.Contains(" " + Text("DeliveryOrder") + " #"), "the delivery order toast");
            }
            app.WaitFor(() => VertexAppManager.Instance.DataBuffer.PositionsBuffer.FirstOrDefault(p => p.Id == position.Id)?.Amount == 0.8m, "the delivered lots off the position");
        }

        [Fact]
        public void EmptyCartIsRefusedAndNothingDelivered()
        {
            app.LogIn("demo", "demo", "GarmeNix Bullion");
            var position = Buy("XAUUSD", 0.5m);
            OpenCart(position);
            using (var toasts = new Toasts())
            {
                Phone.InvokeOnMainThread(() =>
                {
                    var page = (CartPage2)Phone.VisiblePage;
                    Ui.Find<Picker>(page).SelectedIndex = 0;
                    Ui.Tap(Ui.Find<Button>(page, b => b.Text == LocalizationResourceManager.Current.GetValue("Delivery")));
                });
                app.WaitFor(() => toasts.Contains(Text("EmptyCartError")), "the empty cart toast");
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
        /// Buys amount of the symbol at the ask, with the chart's Buy button (J38); returns the new position.
        /// </summary>
        private Responses.OpenPosition Buy(string name, decimal amount)
        {
            var before = Phone.InvokeOnMainThread(() => VertexAppManager.Instance.DataBuffer.PositionsBuffer.Select(p => p.Id).ToList());
            Phone.InvokeOnMainThread(() =>
            {
                var chart = VertexAppManager.Instance.WebChartPage.ChartViewModel;
                chart.Symbol = VertexAppManager.Instance.DataBuffer.SymbolsBuffer.Values.First(s => s.Name == name);
                chart.Amount = amount.ToString(System.Globalization.CultureInfo.InvariantCulture);
                chart.BuyCommand.Execute(null);
            });
            app.WaitFor(() => VertexAppManager.Instance.DataBuffer.PositionsBuffer.Any(p => p.PosSymbol.Name == name && !before.Contains(p.Id)), "the new position");
            return Phone.InvokeOnMainThread(() => VertexAppManager.Instance.DataBuffer.PositionsBuffer.First(p => p.PosSymbol.Name == name && !before.Contains(p.Id)));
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

        private static string Text(string key)
        {
            return Phone.InvokeOnMainThread(() => LocalizationResourceManager.Current.GetValue(key));
        }

        /// <summary>
        /// Catches the toasts the phone prints while it lives, passing every line on to the phone's writer.
        /// </summary>
        private sealed class Toasts : TextWriter
        {
            private readonly TextWriter inner = Phone.Out;
            private readonly List<string> lines = new List<string>();

            public Toasts()
            {
                Phone.Out = this;
            }

            public List<string> Lines
            {
                get
                {
                    lock (lines)
                    {
                        return lines.ToList();
                    }
                }
            }

            public bool Contains(string toast)
            {
                return Lines.Any(line => line.StartsWith(toast, StringComparison.Ordinal));
            }

            public override System.Text.Encoding Encoding => inner.Encoding;

            public override void WriteLine(string value)
            {
                if (value != null && value.StartsWith("[phone] toast: ", StringComparison.Ordinal))
                {
                    lock (lines)
                    {
                        lines.Add(value.Substring("[phone] toast: ".Length));
                    }
                }
                inner.WriteLine(value);
            }

            public override void Flush()
            {
                inner.Flush();
            }

            protected override void Dispose(bool disposing)
            {
                Phone.Out = inner;
                base.Dispose(disposing);
            }
        }
    }
}
