/*
 * Computes the book stock of every material of a shop over a range of days, using approved
 * documents of the stock-moving document types, and converts a stored small-unit amount to the
 * count unit. StockCountColumn supplies the rows from which WeeklyStockCountViewDetail builds its
 * type list.
 */
using System;
using System.Data;
using MySql.Data.MySqlClient;
using InventoryStockCount;
using POSMySQL.POSControl;

namespace POSInventoryStockCardModule
{
    public class StockCardModule
    {
        public static DataTable StockCountColumn(CDBUtil dbUtil, MySqlConnection conn)
        {
            return dbUtil.List(conn, "SELECT DocumentTypeID, DocumentTypeName, MovementInStock FROM documenttype WHERE MovementInStock <> 0");
        }

        public static DataTable WeeklyStockCountViewDetail(CDBUtil dbUtil, MySqlConnection conn, DataTable columns, int invId,
            DateTime dateFrom, DateTime dateTo, int param1, int param2, int param3, int param4, string param5)
        {
            // The list keeps a trailing comma, as in "20,21,"; FIND_IN_SET still matches 20 and
            // 21. With no columns the empty list matches no type.
            string documentTypeIds = "";
            foreach (DataRow column in columns.Rows)
            {
                documentTypeIds += column["DocumentTypeID"] + ",";
            }
            // Each material sums MovementInStock times ProductAmount, so a receipt of 12 at +1 and
            // waste of 500 at -1 keep their signs. IFNULL gives 0 to a material with no movement,
            // and every material is listed.
            return dbUtil.List(conn, "SELECT m.MaterialID, m.MaterialCode, m.MaterialName, m.UnitLargeID, m.UnitSmallID, " +
                "u.UnitLargeName AS StockCountUnitName, u.UnitLargeRatio, IFNULL((SELECT SUM(t.MovementInStock * dd.ProductAmount) " +
                "FROM docdetail dd JOIN document d ON d.DocumentID = dd.DocumentID JOIN documenttype t ON t.DocumentTypeID = d.DocumentTypeID " +
                "WHERE dd.MaterialID = m.MaterialID AND d.ShopID = @invId AND d.DocumentStatus = @approve " +
                "AND FIND_IN_SET(d.DocumentTypeID, @documentTypeIds) AND DATE(d.DocumentDate) BETWEEN DATE(@dateFrom) AND DATE(@dateTo)), 0) AS Summary " +
                "FROM materials m JOIN unitlarge u ON u.UnitLargeID = m.UnitLargeID ORDER BY m.MaterialCode",
                new MySqlParameter("@invId", invId), new MySqlParameter("@approve", (int)DocumentStatus.Approve),
                new MySqlParameter("@documentTypeIds", documentTypeIds), new MySqlParameter("@dateFrom", dateFrom),
                new MySqlParameter("@dateTo", dateTo));
        }

        public static decimal ConvertMaterialAmountInStockCountToStockCountUnit(DataTable table, int row, string column)
        {
            // Example: 72 small units at ratio 12 give 6. A ratio of 0 throws
            // DivideByZeroException.
            return Convert.ToDecimal(table.Rows[row][column]) / Convert.ToDecimal(table.Rows[row]["UnitLargeRatio"]);
        }
    }
}
