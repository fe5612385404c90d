namespace Sage.Data.Exchange.SyveVik
{
    /// <summary>
    /// The resources whose last row count is kept in the data source to detect deleted rows.
    /// </summary>
    public enum CommonDeleteRowsTransactionType
    {
        ReceivableTransaction,
        PayableTransaction,
        PayableAccount,
        ReceivableAccount,
        Expense,
        Revenue,
        NonTradePayable
    }
}
