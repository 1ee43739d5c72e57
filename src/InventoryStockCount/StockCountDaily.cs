/*
 * Tells whether today is one of the configured weekly count days.
 */
using System;
using System.Data;
using MySql.Data.MySqlClient;
using POSMySQL.POSControl;

namespace InventoryStockCount
{
    public class StockCountDaily
    {
        public bool CheckCountStockWeeklyDay(CDBUtil dbUtil, MySqlConnection conn)
        {
            DataTable table = dbUtil.List(conn, "SELECT PropertyValue FROM programproperty WHERE PropertyName = 'WeeklyStockCountDay'");
            // Days are stored as DayOfWeek numbers, with Sunday as 0. Each comma-separated entry
            // is trimmed, so "3, 5" matches both 3 and 5. With no property row the result is
            // false.
            string today = ((int)DateTime.Now.DayOfWeek).ToString();
            foreach (DataRow row in table.Rows)
            {
                foreach (string day in row["PropertyValue"].ToString().Split(','))
                {
                    if (day.Trim() == today)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
