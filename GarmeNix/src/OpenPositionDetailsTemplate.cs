/*
 * Builds, in code, the expanded body of an open-position card. LoadDataTemplate fills a two-column
 * grid: each AddRow call pairs a translated caption with a label bound to one field of the
 * position. Below these rows it places a row of buttons. Each button takes its command from the
 * binding context of root's tradeList and passes the card's own position as the parameter.
 */
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarmeNix
{
    public partial class TradeView : ContentView
    {
        /// <summary>
        /// The body of an open-position card, shown when the card is expanded: the position's
        /// ticket, time, stop loss, take profit, interest and note, and the double, inverse and
        /// details actions of the positions list.
        /// </summary>
        private sealed class OpenPositionDetailsTemplate
        {
            /// <summary>
            /// Must be set before LoadDataTemplate runs, because CreateAction reads its tradeList
            /// as the command source.
            /// </summary>
            internal TradeView root;

            /// <summary>
            /// Each call builds a new grid, with rows 0 to 5 for the details and row 6 for the
            /// actions.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var grid = new Grid
                {
                    ColumnSpacing = 10,
                    RowSpacing = 7,
                    ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Auto }, new ColumnDefinition { Width = GridLength.Star } }
                };
                // The ticket caption is a literal "#", not a translated key.
                AddRow(grid, 0, new Label { Text = "#" }, "Id");
                AddRow(grid, 1, CreateCaption("Date"), "Time");
                AddRow(grid, 2, CreateCaption("SLPrice"), "SLValues");
                AddRow(grid, 3, CreateCaption("TPPrice"), "TPValues");
                AddRow(grid, 4, CreateCaption("Interest"), "FormatedInterest");
                AddRow(grid, 5, CreateCaption("Comment"), "Note");

                var actions = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.End };
                actions.Children.Add(CreateAction("DoublePosition", "BindingContext.DoublePositionCommand"));
                actions.Children.Add(CreateAction("InversePosition", "BindingContext.InversePositionsCommand"));
                actions.Children.Add(CreateAction("Details", "BindingContext.ShowDetailsCommand"));
                // The actions sit under the six detail rows and span both columns.
                Grid.SetRow(actions, 6);
                Grid.SetColumnSpan(actions, 2);
                grid.Children.Add(actions);
                return grid;
            }

            private static void AddRow(Grid grid, int row, Label caption, string valuePath)
            {
                var value = new Label { FontSize = 12 };
                value.SetBinding(Label.TextProperty, valuePath);
                value.SetDynamicResource(Label.TextColorProperty, "TrdContentTextColor");
                caption.FontSize = 12;
                caption.SetDynamicResource(Label.TextColorProperty, "TrdAmountTextColor");
                // The row definition is appended, not placed by index, so the calls must come in
                // row order for each row to get its own Auto height.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.Children.Add(caption, 0, row);
                grid.Children.Add(value, 1, row);
            }

            private static Label CreateCaption(string key)
            {
                var caption = new Label();
                // Turns the translation markup extension into a binding, so the caption is bound
                // rather than set once.
                caption.SetBinding(Label.TextProperty, ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = key }).ProvideValue(null));
                return caption;
            }

            /// <summary>
            /// A button running one of the positions list's commands on this card's position.
            /// </summary>
            private Button CreateAction(string key, string commandPath)
            {
                var button = new Button { FontSize = 12, BackgroundColor = Color.Transparent };
                button.SetBinding(Button.TextProperty, ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = key }).ProvideValue(null));
                button.SetBinding(Button.CommandProperty, new Binding(commandPath, source: root.tradeList));
                // "." binds the parameter to the card's own binding context, the position, while
                // the command comes from the list.
                button.SetBinding(Button.CommandParameterProperty, ".");
                button.SetDynamicResource(Button.TextColorProperty, "PrimaryColor");
                return button;
            }
        }
    }
}
