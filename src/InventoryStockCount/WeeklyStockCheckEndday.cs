/*
 * Class constructed from a connection, an inventory id and a document type id.
 */
using MySql.Data.MySqlClient;

namespace InventoryStockCount
{
    public class WeeklyStockCheckEndday
    {
        public WeeklyStockCheckEndday(MySqlConnection conn, int invId, int documentTypeId)
        {
        }
    }
}
