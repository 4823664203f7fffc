namespace GarmeNix
{
    /// <summary>
    /// A statement kept per account in Buffers.StatementReports. The statement's figures are held
    /// in Buffers.StatementReportSummary, so nothing is stored here yet.
    /// </summary>
    public class StatementReport
    {
    }
}
