/*
 * Static helpers that turn decimals and server date strings into display text, and map day numbers
 * to localized day names and back. FormatNumber is the shared formatter; SetAmmount and SetPrice
 * are decimal extension methods that choose its decimal count from a global lots setting or from a
 * symbol's PipLocation. Most helpers catch their exceptions, report them through the app manager's
 * TrackError, and return a fallback string instead of throwing.
 */
using System;
using System.Globalization;
using GarmeNix.Responses;
using Xamarin.CommunityToolkit.Helpers;

namespace GarmeNix
{
    public static class VFXUtils
    {
        /// <summary>
        /// Zero returns "0.00" whatever decimals is; otherwise the sign of decimals is ignored and
        /// the value is rounded to that many places, so 1.23456m gives "1.23" with 2 and "1.235"
        /// with -3. Output uses the current culture's decimal separator.
        /// </summary>
        public static string FormatNumber(decimal amount,long decimals)
        {
            try
            {
                if (amount == 0)
                    return "0.00";
                var xdeci = Math.Abs(decimals);
                switch (xdeci)
                {
                    // Plain ToString keeps the decimal's own scale, so 1.50m prints "1.50".
                    case 0:
                        return amount.ToString();

                    case 1:
                        return amount.ToString("0.0");

                    case 2:
                        return amount.ToString("0.00");

                    case 3:
                        return amount.ToString("0.000");

                    case 4:
                        return amount.ToString("0.0000");

                    case 5:
                        return amount.ToString("0.00000");

                    case 6:
                        return amount.ToString("0.000000");

                    case 7:
                        return amount.ToString("0.0000000");

                    case 8:
                        return amount.ToString("0.00000000");

                    case 9:
                        return amount.ToString("0.000000000");
                    // Counts above nine land here and get eight places.
                    default:
                        return amount.ToString("0.00000000");
                }
            }
            catch(Exception ex)
            {
                VertexAppManager.Instance.TrackError(ex);
                return amount.ToString();
            }
        }

        /// <summary>
        /// Replaces "SS" with "00" and every "-" with "/" before parsing, so format must match the
        /// slash form; the parsed time is moved from the server's offset to the client's, in hours
        /// (server 2 and client 3 move it forward one hour), and written back with the same
        /// pattern.
        /// </summary>
        public static string FormatDate(string date, double serverGMtOffset, double clientGmtOffset, string format, string Caller)
        {
            try
            {
                date = date.Replace("SS", "00");
                date = date.Replace("-", "/");
                CultureInfo provider = new CultureInfo("en-US");
                DateTime dd = DateTime.ParseExact(date, format, CultureInfo.InvariantCulture);
                dd = dd.AddHours(-serverGMtOffset);
                dd = dd.AddHours(clientGmtOffset);
                return dd.ToString(format, CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                // On failure returns the date text as far as it was rewritten and logs every input
                // with Caller in one message; a null date makes Replace throw and comes back as
                // null.
                var ozEx = new Exception("Exception:" + ex.Message + "---" + "Date:" + date + "---" + "serverGMtOffset" + serverGMtOffset + "---" + "clientGmtOffset:" + clientGmtOffset + "---" +
                    "format:" + format + "---" + "Caller" + Caller);
                VertexAppManager.Instance.TrackError(ozEx);
                return date;
            }

        }

        /// <summary>
        /// Same conversion as the overload above, also writing the shifted DateTime to datetime;
        /// when parsing fails datetime keeps the caller's value.
        /// </summary>
        public static string FormatDate(string date, double serverGMtOffset, double clientGmtOffset, string format, ref DateTime datetime, string Caller)
        {
            try
            {
                date = date.Replace("SS", "00");
                date = date.Replace("-", "/");
                CultureInfo provider = new CultureInfo("en-US");
                DateTime dd = DateTime.ParseExact(date, format, CultureInfo.InvariantCulture);
                dd = dd.AddHours(-serverGMtOffset);
                dd = dd.AddHours(clientGmtOffset);
                datetime = dd;
                return dd.ToString(format, CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                var ozEx = new Exception("Exception:" + ex.Message + "---" + "Date:" + date + "---" + "serverGMtOffset" + serverGMtOffset + "---" + "clientGmtOffset:" + clientGmtOffset + "---" +
                    "format:" + format + "---" + "Caller" + Caller);
                VertexAppManager.Instance.TrackError(ozEx);
                return date;
            }

        }

        /// <summary>
        /// sym is not used; the decimal count comes from the global ValidLotsLocation setting.
        /// </summary>
        public static string SetAmmount(this decimal value, MWSymbol sym)
        {
            var dlocation = VertexAppManager.Instance.DataBuffer.GlobalsBuffer.ValidLotsLocation;
            var formattedNumber = VFXUtils.FormatNumber(value, dlocation);
            return formattedNumber;
        }

        /// <summary>
        /// Uses the symbol's PipLocation as the decimal count; with no symbol the value is printed
        /// with its own scale.
        /// </summary>
        public static string SetPrice(this decimal value, MWSymbol sym)
        {
            try
            {
                var dlocation = (long)0;
                if (sym != null)
                {
                    dlocation = sym.PipLocation;
                    var formattedNumber = VFXUtils.FormatNumber(value, dlocation).ToString();
                    return formattedNumber;
                }
                else
                    return value.ToString();
            }
            catch (Exception ex)
            {
                VertexAppManager.Instance.TrackError(ex);
                return value.ToString();
            }
        }

        /// <summary>
        /// Maps "0" through "6" to localized Sunday through Saturday; any other text, including
        /// null, gives Sunday.
        /// </summary>
        public static string GetDayOfWeekByNumber(string dayname)
        {
            try
            {
                switch (dayname)
                {
                    case "0":
                        return LocalizationResourceManager.Current.GetValue("Sunday");
                    case "1":
                        return LocalizationResourceManager.Current.GetValue("Monday");
                    case "2":
                        return LocalizationResourceManager.Current.GetValue("Tuesday");
                    case "3":
                        return LocalizationResourceManager.Current.GetValue("Wednesday");
                    case "4":
                        return LocalizationResourceManager.Current.GetValue("Thursday");
                    case "5":
                        return LocalizationResourceManager.Current.GetValue("Friday");
                    case "6":
                        return LocalizationResourceManager.Current.GetValue("Saturday");
                    default:
                        return LocalizationResourceManager.Current.GetValue("Sunday");
                }

            }
            catch (Exception ex)
            {
                VertexAppManager.Instance.TrackError(ex);
                return LocalizationResourceManager.Current.GetValue("Sunday");
            }
        }

        /// <summary>
        /// Inverse mapping, matched without regard to case through ToUpper, giving "0" through "6";
        /// unknown names give "0". A null name throws in Trim and the catch returns "1".
        /// </summary>
        public static string GetDayOfWeekNumberByString(string dayname)
        {
            try
            {
                if (string.IsNullOrEmpty(dayname.Trim()))
                {
                    return LocalizationResourceManager.Current.GetValue("Sunday");
                }
                switch (dayname.ToUpper())
                {
                    case "SUNDAY":
                        return "0";
                    case "MONDAY":
                        return "1";
                    case "TUESDAY":
                        return "2";
                    case "WEDNESDAY":
                        return "3";
                    case "THURSDAY":
                        return "4";
                    case "FRIDAY":
                        return "5";
                    case "SATURDAY":
                        return "6";
                    default:
                        return "0";
                }
            }
            catch (Exception ex)
            {
                VertexAppManager.Instance.TrackError(ex);
                return "1";
            }
        }
    }
}
