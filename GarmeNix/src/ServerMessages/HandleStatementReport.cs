/*
 * Builds a new Summary from the first record of a statement report and stores it as
 * DataBuffer.StatementReportSummary, replacing the previous one. HandlePosStatementReport later
 * adds the open-position totals to this object.
 */
using GarmeNix.Responses;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GarmeNix.Models;

namespace GarmeNix.ServerMessages
{
    class HandleStatementReport : ServerResult
    {
        public System.Threading.Tasks.Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(List<string> ProcessParameters)
        {
            // Field 0 is not read. Fields 2 to 8 and 13 are parsed with the current culture, and
            // field 7 is kept as text in UsedMargin while also being parsed into Cash.
            string[] StatementReportDetails = ProcessParameters[0].Split(new[] { "R,@" }, StringSplitOptions.None);             
            Summary StatementReportDetailList = new Summary();
            StatementReportDetailList.AccountId = StatementReportDetails[1];
            StatementReportDetailList.PrevMargin = decimal.Parse(StatementReportDetails[2]);
            StatementReportDetailList.Deposit = decimal.Parse(StatementReportDetails[3]);
            StatementReportDetailList.TradingPL = decimal.Parse(StatementReportDetails[4]);
            StatementReportDetailList.Commission = decimal.Parse(StatementReportDetails[5]);
            StatementReportDetailList.Interest = decimal.Parse(StatementReportDetails[6]);
            StatementReportDetailList.UsedMargin = StatementReportDetails[7];
            StatementReportDetailList.Credit = decimal.Parse(StatementReportDetails[8]);
            // led comes from the live AccountSummary.Balance, not from the report.
            StatementReportDetailList.led = VertexAppManager.Instance.DataBuffer.AccountSummary.Balance;
            StatementReportDetailList.AccountType = Int32.Parse(StatementReportDetails[13]);
            // For TradingPL 100, Commission -5 and Interest -2, TotalTradingPL is 93. Cash then
            // adds Deposit, PrevMargin and the used margin to it.
            StatementReportDetailList.TotalTradingPL = StatementReportDetailList.TradingPL + StatementReportDetailList.Commission + StatementReportDetailList.Interest;
            StatementReportDetailList.Cash = StatementReportDetailList.TotalTradingPL + StatementReportDetailList.Deposit + StatementReportDetailList.PrevMargin + Decimal.Parse(StatementReportDetails[7]);

            VertexAppManager.Instance.DataBuffer.StatementReportSummary = StatementReportDetailList;
        }
    }
}
