/*
 * Applies one quote tick to the symbol buffer and, when the account summary is expanded, rebuilds
 * the account totals from the net trades. The first comma field is the server time; after it come
 * records GWStep fields wide, each starting with underscore-joined symbol ids followed by bid and
 * ask. For each known symbol whose bid or ask changed, the raw prices are stored and the spread
 * helpers rebuild the adjusted prices, pip spread and display difference. Any exception goes to
 * TrackError, so a bad tick stops where it failed without reaching the caller.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GarmeNix.Responses;
using Xamarin.Forms.Internals;

namespace GarmeNix.ServerMessages
{
	internal class MarketDataReflection : ServerResult
	{
		/// <summary>
		/// Instance field reused as the out target of every symbol lookup in a call.
		/// </summary>
		MWSymbol Symbol;
		List<MWSymbol> xxxx;
		public Task DoActionAsync(List<string> ProcessParameters)
		{
			return null;
		}
		public async void DoAction(List<string> ProcessParameters)
		{
			SetPrcies(ProcessParameters);
		}

		public void SetPrcies(List<string> ProcessParameters)
		{
			try
			{
				string[] Quotes = ProcessParameters[0].Split(',');

				var ServerTime = Quotes[0];
				DateTime t = DateTime.ParseExact(ServerTime, "dd/MM/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
				DateTime bidCalculatedTime = t;
				// Shifts server time to display time: 12:00:00 with ServerGmt 2 and GmtOffset 3
				// becomes 13:00:00 in LastQuoteTime1.
				bidCalculatedTime = bidCalculatedTime.AddHours(-VertexAppManager.Instance.DataBuffer.GlobalsBuffer.ServerGmt);
				bidCalculatedTime = bidCalculatedTime.AddHours(VertexAppManager.Instance.DataBuffer.GmtOffset);
				VertexAppManager.Instance.DataBuffer.LastTickTime = Quotes[0];

				for (long i = 1L; i < Quotes.Length; i += VertexAppManager.Instance.DataBuffer.GWStep)
				{

					// Every id in one record gets the same prices; ids missing from SymbolsBuffer
					// are skipped, and a non-numeric id throws.
					foreach (var Idss in Quotes[i].Split('_'))
					{
						if (VertexAppManager.Instance.DataBuffer.SymbolsBuffer.TryGetValue(long.Parse(Idss), out Symbol))
						{
							if (Symbol == null)
								continue;

							Symbol.LastQuote = t;
							Symbol.LastQuoteTime = ServerTime;
							Symbol.LastQuoteTime1 = bidCalculatedTime.ToString("HH:mm:ss");

							decimal ask = decimal.Parse(Quotes[i + 2], System.Globalization.NumberStyles.Float);
							decimal bid = decimal.Parse(Quotes[i + 1], System.Globalization.NumberStyles.Float);

							// Quote times are set even when prices are unchanged; only a changed
							// bid or ask triggers the spread recalculation.
							if (Symbol.Ask == ask && Symbol.Bid == bid)
							{

							}
							else
							{
								Symbol.Ask = ask;
								Symbol.Bid = bid;
								var source = Symbol.BidWithSpread;
								var tick = Symbol.AskWithSpread;
								var ask1 = CalculateAskWithSpread(Symbol);
								var bid1 = CalculatBidkWithSpread(Symbol);
								                                    
								// Keeps the spread from going negative: an ask of 1.1000 against a
								// bid of 1.1002 is raised to 1.1002.
								if (ask1 < bid1)
								{
									ask1 = bid1;
								}

								if (Symbol.AskWithSpread != ask1)
									Symbol.AskWithSpread = ask1;

								if (Symbol.BidWithSpread != bid1)
									Symbol.BidWithSpread = bid1;
								// g turns a price gap into pips: PipLocation -4 gives 10000, so
								// 1.1003 and 1.1001 yield PriceSpread "2"; OffsetType "1" shows
								// the truncated integer, otherwise the raw Spread text.
								decimal g = (decimal)Math.Pow(10, Math.Abs(Symbol.PipLocation));
								decimal priceDiff = (Symbol.AskWithSpread - Symbol.BidWithSpread) * g;
								Symbol.PriceSpread = Math.Round(priceDiff).ToString();
								Symbol.PriceDiff = Symbol.OffsetType == "1" ? ((int)((Symbol.AskWithSpread - Symbol.BidWithSpread) * g)).ToString() : Symbol.Spread;

							}
						}
					}
				}



				decimal FPL = 0;
				// When not expanded, FloatingPL, HoldingValue and the derived totals keep their
				// earlier values.
				if (VertexAppManager.Instance.DataBuffer.AccountSummary.isExpaneded)
				{
					var ReqM = VertexAppManager.Instance.DataBuffer.AccountSummary.ReqMargin;
					decimal HoldingValue = 0;
					decimal PosValue = 0;

					// Both totals are rebuilt from zero on each tick: FPL sums each net trade's
					// ProfitLoss, and HoldingValue sums the same signed value formula used for a
					// single position.
					VertexAppManager.Instance.DataBuffer.NetTradeBuffer.ForEach(a => {
                        decimal rp;
                        rp = 0;
						if (a.BuySell == 1)
						{
                          rp = a.PosSymbol.RefPriceCaseVal(a.PosSymbol.ReferenceSymbol?.BidWithSpread ?? 1);
						}
						else
						{
						  rp = a.PosSymbol.RefPriceCaseVal(a.PosSymbol.ReferenceSymbol?.AskWithSpread ?? 1);
						}
						FPL += a.ProfitLoss;
                        PosValue = a.PosSymbol.SymbolFactor
						                                        * rp
						                                        *a.Amount
						                                        * a.CurrentPrice
						                                        * a.BuySell + a.Commission;
						HoldingValue += PosValue;
					});



					VertexAppManager.Instance.DataBuffer.AccountSummary.FloatingPL = FPL;
					VertexAppManager.Instance.DataBuffer.AccountSummary.HoldingValue = HoldingValue;

					if (VertexAppManager.Instance.DataBuffer.CurrentAccount.MarginAccount)
					{
						VertexAppManager.Instance.DataBuffer.AccountSummary.Equity = VertexAppManager.Instance.DataBuffer.AccountSummary.Balance + VertexAppManager.Instance.DataBuffer.AccountSummary.Credit + VertexAppManager.Instance.DataBuffer.AccountSummary.FloatingPL;
						VertexAppManager.Instance.DataBuffer.AccountSummary.FreeMargin = VertexAppManager.Instance.DataBuffer.AccountSummary.Equity - VertexAppManager.Instance.DataBuffer.AccountSummary.ReqMargin;
						VertexAppManager.Instance.DataBuffer.AccountSummary.CalculateMarginLevel();
						

					}
					else
					{
						VertexAppManager.Instance.DataBuffer.AccountSummary.Cash = VertexAppManager.Instance.DataBuffer.AccountSummary.Balance + (VertexAppManager.Instance.DataBuffer.AccountSummary.FloatingPL - VertexAppManager.Instance.DataBuffer.AccountSummary.HoldingValue);

						VertexAppManager.Instance.DataBuffer.AccountSummary.AssetsValue = VertexAppManager.Instance.DataBuffer.AccountSummary.Balance + VertexAppManager.Instance.DataBuffer.AccountSummary.FloatingPL;
					}


				}
			}
			catch (Exception ex)
			{
				VertexAppManager.Instance.TrackError(ex);
			}

		}

		/// <summary>
		/// With PipLocation -4, Pips(1) is 0.0001 and Pips(.1m) is 0.00001.
		/// </summary>
		decimal Pips(int val, MWSymbol symbol) =>
			(decimal)(val * Math.Pow(10, symbol.PipLocation));

		decimal Pips(decimal val, MWSymbol symbol) =>
			val * (decimal)Math.Pow(10, symbol.PipLocation);

		/// <summary>
		/// Symbol id 1 is pinned at 1. With no fixed Spread, type 1 adds SpreadDifference pips to
		/// the rounded bid; other types take round(SourcePlus/2 + 0.1) pips off the bid, so
		/// SourcePlus 3 removes 2, then add SpreadDifference and a tenth of a pip. With a fixed
		/// Spread, other types subtract Spread minus Spread/2 pips from the rounded midpoint, so
		/// Spread 3 lands 2 pips below it.
		/// </summary>
		decimal CalculatBidkWithSpread(MWSymbol symbol)
		{
			int digits = Math.Abs(symbol.PipLocation);


			

			if (symbol.Id == 1)
				return 1;


			if (symbol.Spread == "")
			{
				if (symbol.SpreadType == 1)
				{
					return Math.Round(symbol.Bid, digits, MidpointRounding.AwayFromZero)
								+ symbol.SpreadDifference * Pips(1, symbol);
				}
				else
				{
					return Math.Round(symbol.Bid
						- Math.Round(symbol.SourcePlus / 2 + 0.1m, 0, MidpointRounding.AwayFromZero) * Pips(1, symbol)
						+ symbol.SpreadDifference * Pips(1, symbol) + Pips(.1m, symbol),
						Math.Abs(symbol.PipLocation), MidpointRounding.AwayFromZero);
				}
			}
			else
			{
				if (symbol.SpreadType == 1)
				{
					return Math.Round(symbol.Bid + symbol.SpreadDifference * Pips(1, symbol), Math.Abs(symbol.PipLocation), MidpointRounding.AwayFromZero);
				}
				else
				{
                    return Math.Round(
						Math.Round((symbol.Ask + symbol.Bid) / 2, Math.Abs(symbol.PipLocation), MidpointRounding.AwayFromZero)
						- (decimal)(int.Parse(symbol.Spread) - (int.Parse(symbol.Spread) / 2)) * Pips(1, symbol)
						+ symbol.SpreadDifference * Pips(1, symbol), Math.Abs(symbol.PipLocation), MidpointRounding.AwayFromZero);
				}
			}

		}

		/// <summary>
		/// Mirrors the bid helper. With no fixed Spread, type 1 adds all of SourcePlus in pips to
		/// the ask, while other types add (int)(SourcePlus/2), so SourcePlus 3 adds 1. With a fixed
		/// Spread, type 1 builds from the bid plus Spread pips; other types add Spread/2 pips to
		/// the midpoint, so Spread 3 gives 1 pip above and 3 in total with SpreadDifference 0.
		/// </summary>
		decimal CalculateAskWithSpread(MWSymbol symbol)
		{
			if (symbol.Id == 1)
				return 1;

			if (symbol.Spread == "")
			{
				if (symbol.SpreadType == 1)
				{
					return Math.Round(symbol.Ask + (symbol.SourcePlus * Pips(1, symbol)) + symbol.SpreadDifference * Pips(1, symbol), Math.Abs(symbol.PipLocation), MidpointRounding.AwayFromZero);
				}
				else
				{
					return Math.Round((symbol.Ask) + (decimal)((int)(symbol.SourcePlus / 2)) * Pips(1, symbol)
						+ symbol.SpreadDifference * Pips(1, symbol) + Pips(.1m, symbol), Math.Abs(symbol.PipLocation), MidpointRounding.AwayFromZero);
				}
			}
			else
			{
				if (symbol.SpreadType == 1)
				{
					return Math.Round(symbol.Bid + ((decimal)long.Parse(symbol.Spread) * Pips(1, symbol)) + symbol.SpreadDifference * Pips(1, symbol), Math.Abs(symbol.PipLocation), MidpointRounding.AwayFromZero);
				}
				else
				{
					return Math.Round(
						Math.Round((symbol.Ask + symbol.Bid) / 2, Math.Abs(symbol.PipLocation), MidpointRounding.AwayFromZero)
						+ ((decimal)(int.Parse(symbol.Spread) / 2) * Pips(1, symbol))
						+ symbol.SpreadDifference * Pips(1, symbol), Math.Abs(symbol.PipLocation), MidpointRounding.AwayFromZero);
				}
			}
		}

		/// <summary>
		/// Spread "2" with SpreadOffset 0.5 gives 2.5; an empty Spread gives 0.
		/// </summary>
		double SpreadFormula(MWSymbol symbol)
		{
			if (symbol.Spread == "")
				return 0;
			return double.Parse(symbol.Spread) + symbol.SpreadOffset;
		}

	}
}
