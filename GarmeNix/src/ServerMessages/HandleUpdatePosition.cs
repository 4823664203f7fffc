/*
 * Applies a server update for one position of the signed-in account and patches the matching
 * closed-trade history. Index 1 holds the account id, 2 the ticket, 4 an "R,@"-separated position
 * record and 5 comma-separated history records. On the main thread the old open position is
 * swapped for the rebuilt one, and the account summary totals move by the new position's P/L and
 * value. History rows found by ticket are edited in place and re-added while the history page
 * exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GarmeNix.Responses;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GarmeNix.ServerMessages
{
	internal class HandleUpdatePosition : ServerResult
	{
		public Task DoActionAsync(List<string> ProcessParameters)
		{
			return null;
		}
		public void DoAction(List<string> ProcessParameters)
		{

			long Account_ID = long.Parse(ProcessParameters[1]);
			string Position_Ticket = ProcessParameters[2];
			string HistoryString = ProcessParameters[3];

			// Messages for another account return here, before any buffer or summary changes.
			if (Account_ID != VertexAppManager.Instance.DataBuffer.CurrentAccount.AccountId)
				return;

			string[] History = HistoryString.Split(new[] { "R,@" }, StringSplitOptions.None);

			// Fields read below are 2 id, 3 time, 4 side, 5 amount, 6 symbol, 7 open price, 13
			// interest and 15 note, so the record needs at least 16 fields.
			string[] TickDetails = ProcessParameters[4].Split(new[] { "R,@" }, StringSplitOptions.None);

			// Queued ahead of the add below, so the stale entry leaves PositionsBuffer before its
			// replacement arrives; when the new amount is zero or less, the position is only
			// removed and the summary is left as it was.
			MainThread.BeginInvokeOnMainThread(() =>
			{
				VertexAppManager.Instance.DataBuffer.PositionsBuffer.Remove(VertexAppManager.Instance.DataBuffer.GetOpenPosition(Position_Ticket));
				if (VertexAppManager.Instance.TradePage != null)
				{
					VertexAppManager.Instance.TradePage.TradeListDataSource.Refresh();
				}
			});

			int Buy_Sell;
			// Only the exact text "Buy" gives 1; anything else gives -1, which flips the sign of
			// the position value.
			if (TickDetails[4] == "Buy")
			{
				Buy_Sell = 1;
			}
			else
			{
				Buy_Sell = -1;
			}

			OpenPosition NewPosition = new OpenPosition
			{
				Id = long.Parse(TickDetails[2]),
				Note = TickDetails[15],
				BuySell = Buy_Sell,
				BuySellDesc = TickDetails[4],
				SymbolId = long.Parse(TickDetails[6]),
				OpenPrice = decimal.Parse(TickDetails[7], System.Globalization.NumberStyles.Float),
				Time = TickDetails[3],
				Interest = decimal.Parse(TickDetails[13], System.Globalization.NumberStyles.Float),
				Amount = decimal.Parse(TickDetails[5], System.Globalization.NumberStyles.Float)
			};


			if (NewPosition.Amount > 0)
			{
				MainThread.BeginInvokeOnMainThread(() =>
				{
					VertexAppManager.Instance.DataBuffer.PositionsBuffer.Add(NewPosition);
					if (VertexAppManager.Instance.TradePage != null)
					{
						VertexAppManager.Instance.TradePage.TradeListDataSource.Refresh();
					}


					decimal FPL = VertexAppManager.Instance.DataBuffer.AccountSummary.FloatingPL;
					FPL = FPL + NewPosition.ProfitLoss;
					var ReqM = VertexAppManager.Instance.DataBuffer.AccountSummary.ReqMargin;
                    decimal pv;
                    pv = 0;
                    // Buys use the reference symbol's bid and sells use its ask; with no reference
                    // symbol, RefPriceCaseVal gets 1.
                    if (NewPosition.BuySell == 1)
                    {
                        pv = NewPosition.PosSymbol.RefPriceCaseVal(NewPosition.PosSymbol.ReferenceSymbol?.BidWithSpread ?? 1);
                    }
                    else
                    {
                        pv = NewPosition.PosSymbol.RefPriceCaseVal(NewPosition.PosSymbol.ReferenceSymbol?.AskWithSpread ?? 1);
                    }
                    // Commission is added after the signed product: factor 1, amount 2, pv 1,
                    // price 1.5 and commission -0.5 give 2.5 for a buy and -3.5 for a sell.
                    decimal PositionVal = NewPosition.PosSymbol.SymbolFactor
                                        * NewPosition.Amount
                                        * pv
                                        * NewPosition.CurrentPrice
                                        * NewPosition.BuySell + NewPosition.Commission;
                    var HoldingV = VertexAppManager.Instance.DataBuffer.AccountSummary.HoldingValue;
					var HoldingVal = HoldingV + PositionVal;
					VertexAppManager.Instance.DataBuffer.AccountSummary.HoldingValue = HoldingVal;
					VertexAppManager.Instance.DataBuffer.AccountSummary.FloatingPL = FPL;
					// For example, Balance 1000, Credit 100, FloatingPL 50 and ReqMargin 200 give
					// Equity 1150 and FreeMargin 950, both set before CalculateMarginLevel is
					// called.
					if (VertexAppManager.Instance.DataBuffer.CurrentAccount.MarginAccount)
					{
						VertexAppManager.Instance.DataBuffer.AccountSummary.Equity = VertexAppManager.Instance.DataBuffer.AccountSummary.Balance + VertexAppManager.Instance.DataBuffer.AccountSummary.Credit + VertexAppManager.Instance.DataBuffer.AccountSummary.FloatingPL;
						VertexAppManager.Instance.DataBuffer.AccountSummary.FreeMargin = VertexAppManager.Instance.DataBuffer.AccountSummary.Equity - VertexAppManager.Instance.DataBuffer.AccountSummary.ReqMargin;
						VertexAppManager.Instance.DataBuffer.AccountSummary.CalculateMarginLevel();
					
					}
					else
					{
						// For example, Balance 1000, FloatingPL 50 and HoldingValue 300 give Cash
						// 750 and AssetsValue 1050.
						VertexAppManager.Instance.DataBuffer.AccountSummary.Cash = VertexAppManager.Instance.DataBuffer.AccountSummary.Balance + (VertexAppManager.Instance.DataBuffer.AccountSummary.FloatingPL - VertexAppManager.Instance.DataBuffer.AccountSummary.HoldingValue);

						VertexAppManager.Instance.DataBuffer.AccountSummary.AssetsValue = VertexAppManager.Instance.DataBuffer.AccountSummary.Balance + VertexAppManager.Instance.DataBuffer.AccountSummary.FloatingPL;
					}
				});
			}

			if (ProcessParameters[5] != "")
			{
				List<AccountHistory> items;
				// With no HistoryBuffer the search list is empty, so no record matches and the
				// main-thread update below never runs.
				if (VertexAppManager.Instance.DataBuffer.HistoryBuffer == null)
				{
					items = new List<AccountHistory>();
				}
				else
				{
					items = VertexAppManager.Instance.DataBuffer.HistoryBuffer.ToList();
				}

				string[] HistoryPosition = ProcessParameters[5].Split(new[] { "," }, StringSplitOptions.None);

				// Records are 12 fields wide, so the second record's ticket sits at index 13; a
				// trailing partial record makes the indexing run past the end.
				for (int i = 0; i < HistoryPosition.Length; i += 12)
				{
					var CloseTicket = (HistoryPosition[i + 1]);
					var Amount = (HistoryPosition[i + 2]);
					var CloseTP = (HistoryPosition[i + 3]);
					var Time = (HistoryPosition[i + 5]);
					var Commission = (HistoryPosition[i + 6]);
					var Interest = (HistoryPosition[i + 7]);
					var ProfitLoss = (HistoryPosition[i + 8]);
					var OpenTime = (HistoryPosition[i + 9]);
					var Note = (HistoryPosition[i + 11]);

					// A record whose ticket has no existing row is ignored, not added.
					var HistoryRow = items.FirstOrDefault(x => x.Ticket == long.Parse(CloseTicket));
					if (HistoryRow != null)
					{
						HistoryRow.CloseTp = decimal.Parse(CloseTP);
						HistoryRow.Amount = decimal.Parse(Amount);
						HistoryRow.DateTime = Time;
						HistoryRow.OpenSl = (decimal)NewPosition.OpenPrice;
						HistoryRow.Type = HistoryRow.Type;

						// A commission that fails to parse becomes 0; any other value is stored as
						// non-positive, so 3.5 and -3.5 both become -3.5.
						decimal.TryParse(Commission, out var parsedComm);

						parsedComm = Math.Abs(parsedComm) * -1;

						HistoryRow.Commission = parsedComm.ToString();

						decimal.TryParse(Interest, out var parsedInt);
						HistoryRow.Interest = parsedInt.ToString();
						HistoryRow.OpenTime = OpenTime;
						HistoryRow.Note = Note;

						// These order types clear the price text and keep ProfitLoss; in the other
						// branch an empty P/L field also keeps it.
						if (HistoryRow.Type == "SL/TP" || HistoryRow.Type == "SS" || HistoryRow.Type == "BS" || HistoryRow.Type == "BL" || HistoryRow.Type == "SL")
						{
							HistoryRow.OpenAndClosePrice = "";
						}
						else
						{
							if (ProfitLoss != "")
							{
								decimal.TryParse(ProfitLoss, out var parsedPL);
								// ON_CLOSE_TYPE folds in commission and interest: P/L 100,
								// commission -3.5 and interest 1 store 97.5; other types store the
								// raw P/L.
								if (VertexAppManager.Instance.DataBuffer.CurrentAccount.ComCalcType == Account.CommCalTypeEnum.ON_CLOSE_TYPE)
								{
									HistoryRow.ProfitLoss = parsedPL;
									HistoryRow.ProfitLoss = HistoryRow.ProfitLoss + parsedComm + parsedInt;
								}
								else
								{
									HistoryRow.ProfitLoss = parsedPL;
								}
							}
						}
						HistoryRow.OpenTicket = HistoryRow.OpenTicket;
						HistoryRow.Type = HistoryRow.Type;




						// Removing and then adding moves the row to the end of HistoryBuffer
						// before the list refreshes; without a history page, the buffer is left
						// alone.
						MainThread.BeginInvokeOnMainThread(() =>
						{
							if (VertexAppManager.Instance.HistoryPage != null)
							{
								VertexAppManager.Instance.DataBuffer.HistoryBuffer.Remove(HistoryRow);
								VertexAppManager.Instance.DataBuffer.HistoryBuffer.Add(HistoryRow);
								VertexAppManager.Instance.HistoryPage.HistoryListDataSource.Refresh();
							}
						});

					}
				}
			}

        }
	}
}
