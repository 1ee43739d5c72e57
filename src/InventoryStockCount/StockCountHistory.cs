/*
 * Lists a shop's weekly stock counts over a range of days, with the staff who entered and approved
 * each one, and loads the lines of one count for display. The list is read directly from the
 * document table. The detail delegates to Material.MaterialWeeklyList and copies the document's
 * remark onto this object.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MySql.Data.MySqlClient;
using POSMySQL.POSControl;

namespace InventoryStockCount
{
    public class StockCountHistory
    {
        public int DocumentId { get; set; }
        public int ShopId { get; set; }
        public DateTime DocumentDate { get; set; }
        public int DocumentStatus { get; set; }
        public DateTime ApproveDate { get; set; }
        public string Remark { get; set; }
        public string StaffCode { get; set; }
        public string StaffFirstName { get; set; }
        public string StaffLastName { get; set; }
        public string ApproveStaffCode { get; set; }
        public string ApproveStaffFirstName { get; set; }
        public string ApproveStaffLastName { get; set; }

        /// <summary>
        /// Cancelled counts are left out. DATE() on both sides makes the range inclusive whole
        /// days, so a document at any time on dateTo is included. Rows are ordered by date, then by
        /// id.
        /// </summary>
        public List<StockCountHistory> stockCountWeeklyHistory(CDBUtil dbUtil, MySqlConnection conn, int invId, DateTime dateFrom, DateTime dateTo)
        {
            // The LEFT JOINs keep documents whose input or approving staff is missing or not yet
            // set; those name columns come back as DBNull, which ToString turns into empty
            // strings.
            DataTable table = dbUtil.List(conn, "SELECT d.DocumentID, d.ShopID, d.DocumentDate, d.DocumentStatus, d.ApproveDate, d.Remark, " +
                "s.StaffCode, s.StaffFirstName, s.StaffLastName, a.StaffCode AS ApproveStaffCode, " +
                "a.StaffFirstName AS ApproveStaffFirstName, a.StaffLastName AS ApproveStaffLastName FROM document d " +
                "LEFT JOIN staffs s ON s.StaffID = d.InputStaff LEFT JOIN staffs a ON a.StaffID = d.ApproveStaff " +
                "WHERE d.ShopID = @invId AND d.DocumentTypeID = @weekly AND d.DocumentStatus <> @cancel " +
                "AND DATE(d.DocumentDate) BETWEEN DATE(@dateFrom) AND DATE(@dateTo) ORDER BY d.DocumentDate, d.DocumentID",
                new MySqlParameter("@invId", invId), new MySqlParameter("@weekly", (int)StockCountType.Weekly),
                new MySqlParameter("@cancel", (int)InventoryStockCount.DocumentStatus.Cancel),
                new MySqlParameter("@dateFrom", dateFrom), new MySqlParameter("@dateTo", dateTo));
            List<StockCountHistory> histories = new List<StockCountHistory>();
            foreach (DataRow row in table.Rows)
            {
                StockCountHistory history = new StockCountHistory();
                history.DocumentId = Convert.ToInt32(row["DocumentID"]);
                history.ShopId = Convert.ToInt32(row["ShopID"]);
                history.DocumentDate = Convert.ToDateTime(row["DocumentDate"]);
                history.DocumentStatus = Convert.ToInt32(row["DocumentStatus"]);
                // An unapproved count has no approve date, and DateTime.MinValue is kept in its
                // place.
                history.ApproveDate = row["ApproveDate"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(row["ApproveDate"]);
                history.Remark = row["Remark"].ToString();
                history.StaffCode = row["StaffCode"].ToString();
                history.StaffFirstName = row["StaffFirstName"].ToString();
                history.StaffLastName = row["StaffLastName"].ToString();
                history.ApproveStaffCode = row["ApproveStaffCode"].ToString();
                history.ApproveStaffFirstName = row["ApproveStaffFirstName"].ToString();
                history.ApproveStaffLastName = row["ApproveStaffLastName"].ToString();
                histories.Add(history);
            }
            return histories;
        }

        /// <summary>
        /// The list "31,32" holds the values of StockCountType.Weekly and WeeklyAdjust, so the
        /// document is accepted as either type. The remark that MaterialWeeklyList leaves on the
        /// helper instance is copied here, and the remark stays unchanged when the document has no
        /// lines.
        /// </summary>
        public List<Material> stockCountWeeklyHistoryDetail(CDBUtil dbUtil, MySqlConnection conn, int invId, int documentId, bool approve)
        {
            Material material = new Material();
            material.DocumentTypeID = (int)StockCountType.Weekly;
            material.DocumentTypeIdStr = "31,32";
            List<Material> materials = material.MaterialWeeklyList(dbUtil, conn, invId, documentId);
            Remark = material.Remark;
            return materials;
        }
    }
}
