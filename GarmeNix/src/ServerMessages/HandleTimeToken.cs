/*
 * Parses a server timestamp and recalculates the closed flags of type-1 symbols in the shared
 * symbols buffer. DoAction reads the first parameter in a fixed invariant format. For each symbol
 * it checks, in order, whether the weekly open and close are identical, whether the time lies
 * inside the weekly window (DayIsBetweenSymbolOpenCloseDay), and whether it lies outside all three
 * daily break windows (TradeIsOpen). Symbols are reopened only as far as their locked flag allows,
 * and outside the weekly window both closed flags are set. An exception stops the pass, leaves the
 * remaining symbols as they were, and is reported through TrackError.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using GarmeNix.Responses;
namespace GarmeNix.ServerMessages
{
    class HandleTimeToken : ServerResult
    {
        /// <summary>
        /// Only DoAction does the work; this returns null instead of a Task.
        /// </summary>
        public Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;

        }
        public void DoAction(List<string> ProcessParameters)
        {
            try
            {
                string strVBSServerDate = ProcessParameters[0];
                // A text that doesn't match this exact pattern throws FormatException, so no
                // symbol is updated and the error goes to the catch below.
                var date = DateTime.ParseExact(strVBSServerDate, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);

                foreach (var item in VertexAppManager.Instance.DataBuffer.SymbolsBuffer)
                {
                    // Symbols of any other type keep their flags untouched.
                    if (item.Value.Type == 1)
                    {
                        // When open and close are the same day and time, there is no weekly close,
                        // so the closed flag just follows the locked flag.
                        if ((item.Value.WeeklyOpenDay + " " + item.Value.WeeklyOpenTime.ToString()) == (item.Value.WeeklyCloseDay + " " + item.Value.WeeklyCloseTime.ToString()))
                        {
                            item.Value.SymbolIsClosed = item.Value.SymbolIsLocked;
                        }
                        else if (DayIsBetweenSymbolOpenCloseDay(date, item.Value))
                        {
                            // If the time falls in a daily break, TradeIsOpen returns false and
                            // neither flag is changed here, so the symbol keeps its previous
                            // state.
                            if (TradeIsOpen(date, item.Value))
                            {
                                item.Value.SymbolIsClosed = item.Value.SymbolIsLocked;
                            }
                        }
                        else
                        {
                            // SymbolIsClosedToday is only ever set to true in this method, never
                            // cleared.
                            item.Value.SymbolIsClosedToday = true;
                            item.Value.SymbolIsClosed = true;
                        }
                    }

                }
                // Forces a full collection after every pass, on both the success and the error
                // path.
                GC.Collect();
            }
            catch (Exception ex)
            {
                GC.Collect();
                VertexAppManager.Instance.TrackError(ex);
            }

        }
        /// <summary>
        /// Zero-length TimeSpan: a daily window whose open and close both equal this is treated as
        /// not configured.
        /// </summary>
        TimeSpan emptytimeSpan = new TimeSpan(0, 0, 0);

        /// <summary>
        /// Tests the weekly window using day strings mapped by GetDayByInt and the weekly times,
        /// compared as DayOfWeek values from Sunday=0 to Saturday=6. Example: open day "0" at 22:00
        /// and close day "5" at 21:00. A Wednesday falls between them (0 &lt;= 3 &lt;= 5), so the
        /// result is true. A Friday at 21:30 reaches the close-day check and returns false.
        /// </summary>
        private bool DayIsBetweenSymbolOpenCloseDay(DateTime Time, MWSymbol symbol)
        {

            //if the same day
            if (Time.DayOfWeek == GetDayByInt(symbol.OpenDayNumber) && Time.DayOfWeek == GetDayByInt(symbol.CloseDayNumber))
            {
                // Open and close fall on the same weekday here, so the open and close times decide
                // whether the window wraps around the week.
                if (symbol.WeeklyOpenTime <= symbol.WeeklyCloseTime)
                {
                    // close today later than open
                    if (Time.TimeOfDay >= symbol.WeeklyOpenTime && Time.TimeOfDay <= symbol.WeeklyCloseTime)
                        return true;
                    else
                        return false;
                }
                else
                {
                    // close today BEFORE open
                    if (Time.TimeOfDay >= symbol.WeeklyOpenTime || Time.TimeOfDay <= symbol.WeeklyCloseTime)
                        return true;
                    else
                        return false;
                }
            }
            //if only open day
            if (Time.DayOfWeek == GetDayByInt(symbol.OpenDayNumber))
            {
                // On the open day alone, any time at or after the weekly open counts as inside, up
                // to midnight.
                if (Time.TimeOfDay >= symbol.WeeklyOpenTime)
                    return true;
                else
                    return false;
            }

            //if only close day
            if (Time.DayOfWeek == GetDayByInt(symbol.CloseDayNumber))
            {
                // On the close day alone, the bound is inclusive: exactly WeeklyCloseTime still
                // counts as inside.
                if (Time.TimeOfDay <= symbol.WeeklyCloseTime)
                    return true;
                else
                    return false;
            }

            // between open day and close day
            if (GetDayByInt(symbol.OpenDayNumber) <= GetDayByInt(symbol.CloseDayNumber))
            {
                // close day later than open day
                if (Time.DayOfWeek >= GetDayByInt(symbol.OpenDayNumber) && Time.DayOfWeek <= GetDayByInt(symbol.CloseDayNumber))
                {
                    return true;
                }
                else
                    return false;
            }
            else
            {
                // close day BEFORE open day
                if (Time.DayOfWeek >= GetDayByInt(symbol.OpenDayNumber) || Time.DayOfWeek <= GetDayByInt(symbol.CloseDayNumber))
                {
                    return true;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// Returns true when the time lies inside daily break 1, which runs from DailyCloseTime1 to
        /// DailyOpenTime1 plus 59,999 ms, so the break lasts through the whole opening minute.
        /// Example: close 23:00 and open 01:00 wrap midnight, so 23:30 and 00:30 give true and
        /// 12:00 gives false. When close is not greater than open, the break stays within one day.
        /// A close equal to open but non-zero gives a one-minute break. Both zero means no break.
        /// </summary>
        private bool TimeIsBetweenSymbolOpenCloseTime1(TimeSpan TimeSpan, MWSymbol symbol)
        {
            if (symbol.DailyCloseTime1 == emptytimeSpan && symbol.DailyOpenTime1 == emptytimeSpan)
            {
                return false;
            }
            else if (symbol.DailyCloseTime1 > symbol.DailyOpenTime1)
            {
                //if close trade time is greater than openTime
                if (TimeSpan >= symbol.DailyCloseTime1 || TimeSpan < symbol.DailyOpenTime1.Add(new TimeSpan(0, 0, 0, 0,59999)))
                    return true;
                else
                    return false;
            }
            else
            {
                //close time IS not greater than open time
                if (TimeSpan >= symbol.DailyCloseTime1 && TimeSpan < symbol.DailyOpenTime1.Add(new TimeSpan(0, 0, 0, 0,59999)))
                    return true;
                else
                    return false;
            }

        }

        /// <summary>
        /// Same rules as window 1, applied to DailyCloseTime2 and DailyOpenTime2.
        /// </summary>
        private bool TimeIsBetweenSymbolOpenCloseTime2(TimeSpan TimeSpan, MWSymbol symbol)
        {
            if (symbol.DailyCloseTime2 == emptytimeSpan && symbol.DailyOpenTime2 == emptytimeSpan)
            {
                return false;
            }
            else if (symbol.DailyCloseTime2 > symbol.DailyOpenTime2)
            {
                //if close trade time is greater than openTime
                if (TimeSpan >= symbol.DailyCloseTime2 || TimeSpan < symbol.DailyOpenTime2.Add(new TimeSpan(0, 0, 0, 0,59999)))
                    return true;
                else
                    return false;
            }
            else
            {
                //close time IS not greater than open time
                if (TimeSpan >= symbol.DailyCloseTime2 && TimeSpan < symbol.DailyOpenTime2.Add(new TimeSpan(0, 0, 0, 0,59999)))
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Same rules as window 1, applied to DailyCloseTime3 and DailyOpenTime3.
        /// </summary>
        private bool TimeIsBetweenSymbolOpenCloseTime3(TimeSpan TimeSpan, MWSymbol symbol)
        {
            if (symbol.DailyCloseTime3 == emptytimeSpan && symbol.DailyOpenTime3 == emptytimeSpan)
            {
                return false;
            }
            else if (symbol.DailyCloseTime3 > symbol.DailyOpenTime3)
            {
                //if close trade time is greater than openTime
                if (TimeSpan >= symbol.DailyCloseTime3 || TimeSpan < symbol.DailyOpenTime3.Add(new TimeSpan(0, 0, 0, 0,59999)))
                    return true;
                else
                    return false;
            }
            else
            {
                //close time IS not greater than open time
                if (TimeSpan >= symbol.DailyCloseTime3 && TimeSpan < symbol.DailyOpenTime3.Add(new TimeSpan(0, 0, 0, 0,59999)))
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Checks the three break windows in order and returns false at the first one that contains
        /// the time. It returns true only when none of them does. Despite its name, the local ends
        /// as true exactly when trading is open.
        /// </summary>
        public bool TradeIsOpen(DateTime Time, MWSymbol symbol)
        {
            bool SymbolIsClosed = true;
            if (TimeIsBetweenSymbolOpenCloseTime1(Time.TimeOfDay, symbol))
                SymbolIsClosed = false;

            if (!SymbolIsClosed)
            {
                return false;
            }
            else
            {
                if (TimeIsBetweenSymbolOpenCloseTime2(Time.TimeOfDay, symbol))
                    SymbolIsClosed = false;
            }
            if (!SymbolIsClosed)
            {
                return false;
            }
            else
            {
                if (TimeIsBetweenSymbolOpenCloseTime3(Time.TimeOfDay, symbol))
                    SymbolIsClosed = false;
            }
            if (!SymbolIsClosed)
            {
                return false;
            }

            return SymbolIsClosed;
        }

        /// <summary>
        /// Maps "0" through "6" to Sunday through Saturday. Any other string, including null or an
        /// empty string, falls to the default and yields Monday.
        /// </summary>
        public static DayOfWeek GetDayByInt(string num)
        {
            try
            {
                switch (num)
                {
                    case "0":
                        return DayOfWeek.Sunday;
                    case "1":
                        return DayOfWeek.Monday;
                    case "2":
                        return DayOfWeek.Tuesday;
                    case "3":
                        return DayOfWeek.Wednesday;
                    case "4":
                        return DayOfWeek.Thursday;
                    case "5":
                        return DayOfWeek.Friday;
                    case "6":
                        return DayOfWeek.Saturday;
                    default:
                        return DayOfWeek.Monday;
                }
            }
            catch (Exception ex)
            {
                VertexAppManager.Instance.TrackError(ex);
                return DayOfWeek.Monday;
            }
        }
    }
}
