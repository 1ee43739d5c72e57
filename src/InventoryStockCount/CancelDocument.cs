/*
 * Marks one reserved stock-count document as cancelled and records the cancelling staff and the
 * database's current time. The four ids fixed at construction select the document.
 */
using MySql.Data.MySqlClient;
using POSMySQL.POSControl;

namespace InventoryStockCount
{
    public class CancelDocument
    {
        private int documentId;
        private int invId;
        private int documentTypeId;
        private int staffId;

        public CancelDocument(int documentId, int invId, int documentTypeId, int staffId)
        {
            this.documentId = documentId;
            this.invId = invId;
            this.documentTypeId = documentTypeId;
            this.staffId = staffId;
        }

        /// <summary>
        /// Only a row still in Reserve status matches, so an approved or already cancelled document
        /// is left as it is and false is returned. True means at least one row was reported
        /// affected.
        /// </summary>
        public bool CancelStockCountDocument(CDBUtil dbUtil, MySqlConnection conn)
        {
            return dbUtil.Execute(conn, "UPDATE document SET DocumentStatus = @cancel, CancelStaff = @staffId, CancelDate = NOW() " +
                "WHERE DocumentID = @documentId AND ShopID = @invId AND DocumentTypeID = @documentTypeId AND DocumentStatus = @reserve",
                new MySqlParameter("@cancel", (int)DocumentStatus.Cancel), new MySqlParameter("@staffId", staffId),
                new MySqlParameter("@documentId", documentId), new MySqlParameter("@invId", invId),
                new MySqlParameter("@documentTypeId", documentTypeId), new MySqlParameter("@reserve", (int)DocumentStatus.Reserve)) > 0;
        }
    }
}
