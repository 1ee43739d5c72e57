/*
 * Inventory helpers used by the stock count: one reads the shop's current operation date, the
 * others write count lines into a document. The single-material overload of
 * StockCount_AddDocDetail wraps its values in one-element arrays and defers to the array overload,
 * which does the checking and the writing.
 */
using System;
using System.Data;
using MySql.Data.MySqlClient;
using InventoryStockCount;
using POSMySQL.POSControl;

namespace POSInventoryPOROModule
{
    public class POSInventoryPOROModule
    {
        public POSInventoryPOROModule(CDBUtil dbUtil, MySqlConnection conn, int staffId, int invId, int langId)
        {
        }

        public DateTime Inventory_GetCurrentOperationDate(CDBUtil dbUtil, MySqlConnection conn, int invId)
        {
            DataTable table = dbUtil.List(conn, "SELECT OperationDate FROM shop_data WHERE ShopID = @invId", new MySqlParameter("@invId", invId));
            // A shop without a shop_data row gives DateTime.MinValue.
            return table.Rows.Count > 0 ? Convert.ToDateTime(table.Rows[0]["OperationDate"]) : DateTime.MinValue;
        }

        public static bool StockCount_AddDocDetail(CDBUtil dbUtil, MySqlConnection conn, int documentId, int invId, int materialId,
            decimal summaryAmount, decimal countAmount, int unitLargeId, bool replace, ref string message)
        {
            return StockCount_AddDocDetail(dbUtil, conn, documentId, invId, new int[] { materialId }, new decimal[] { summaryAmount },
                new decimal[] { countAmount }, new int[] { unitLargeId }, replace, ref message);
        }

        /// <summary>
        /// Returns false with a message when the document is not in Reserve status for this shop.
        /// Otherwise it writes one docdetail line per nonzero material id, with count going to
        /// ProductAmount and summary to CurrentAmount.
        /// </summary>
        public static bool StockCount_AddDocDetail(CDBUtil dbUtil, MySqlConnection conn, int documentId, int invId, int[] materialId,
            decimal[] summaryAmount, decimal[] countAmount, int[] unitLargeId, bool replace, ref string message)
        {
            try
            {
                if (dbUtil.List(conn, "SELECT DocumentID FROM document WHERE DocumentID = @documentId AND ShopID = @invId AND DocumentStatus = @reserve",
                    new MySqlParameter("@documentId", documentId), new MySqlParameter("@invId", invId),
                    new MySqlParameter("@reserve", (int)DocumentStatus.Reserve)).Rows.Count == 0)
                {
                    message = "Document " + documentId + " of inventory " + invId + " is not a working document";
                    return false;
                }
                // The other arrays are indexed by materialId's positions, so each must be at least
                // as long as it. An entry with material id 0 is skipped.
                for (int i = 0; i < materialId.Length; i++)
                {
                    if (materialId[i] != 0)
                    {
                        dbUtil.Execute(conn, (replace ? "REPLACE" : "INSERT") + " INTO docdetail " +
                            "(DocumentID, MaterialID, ProductAmount, CurrentAmount, UnitLargeID) VALUES (@documentId, @materialId, @count, @summary, @unitLargeId)",
                            new MySqlParameter("@documentId", documentId), new MySqlParameter("@materialId", materialId[i]),
                            new MySqlParameter("@count", countAmount[i]), new MySqlParameter("@summary", summaryAmount[i]),
                            new MySqlParameter("@unitLargeId", unitLargeId[i]));
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // An exception ends the loop and its text becomes the message; lines written
                // before it are not undone by this method.
                message = ex.Message;
                return false;
            }
        }
    }
}
