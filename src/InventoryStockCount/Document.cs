/*
 * Loads the id and date of one document of a given shop into this object's properties.
 */
using System;
using System.Data;
using MySql.Data.MySqlClient;
using POSMySQL.POSControl;

namespace InventoryStockCount
{
    public class Document
    {
        public int DocumentId { get; set; }
        public DateTime DocumentDate { get; set; }

        public void DocumentData(MySqlConnection conn, int documentId, int invId)
        {
            DataTable table = new CDBUtil().List(conn, "SELECT DocumentID, DocumentDate FROM document WHERE DocumentID = @documentId AND ShopID = @invId",
                new MySqlParameter("@documentId", documentId), new MySqlParameter("@invId", invId));
            // With no matching row both properties keep their previous values; with several rows,
            // the last one read wins.
            foreach (DataRow row in table.Rows)
            {
                DocumentId = Convert.ToInt32(row["DocumentID"]);
                DocumentDate = Convert.ToDateTime(row["DocumentDate"]);
            }
        }
    }
}
