/*
 * Numeric codes stored in the document table's DocumentTypeID and DocumentStatus columns.
 */
namespace InventoryStockCount
{
    public enum StockCountType
    {
        Transfer = 10,
        Weekly = 31,
        WeeklyAdjust = 32
    }

    public enum DocumentStatus
    {
        Reserve = 1,
        Approve = 2,
        Cancel = 3,
        System = 99
    }
}
