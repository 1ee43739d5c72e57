/*
 * Tracks a shop's current weekly stock count document through its life: it finds the latest one,
 * creates it on first save, writes counted lines, updates its remark, and approves it with an
 * adjustment document for the differences. The constructor loads the latest non-cancelled weekly
 * document. DocumentId 0 means no count is open, and CheckDailyDocIsApprove also resets DocumentId
 * to 0 when the latest document is already approved, so the next SaveCountData inserts a fresh
 * one. ApproveStockCount acts on the DocumentId and DocumentDate held by the instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MySql.Data.MySqlClient;
using POSMySQL.POSControl;

namespace InventoryStockCount
{
    public class StockCountWeekly
    {
        public int ShopId { get; set; }
        public int DocumentTypeId { get; set; }
        public int DocumentId { get; set; }
        public DateTime DocumentDate { get; set; }
        public int DocumentStatus { get; set; }
        public string Remark { get; set; }
        public string RefResultText { get; set; }

        /// <summary>
        /// Reads at most one row, the newest by date and then by id. With no row the properties
        /// keep their defaults, including DocumentId 0.
        /// </summary>
        public StockCountWeekly(MySqlConnection conn, int invId)
        {
            ShopId = invId;
            DocumentTypeId = (int)StockCountType.Weekly;
            DataTable table = new CDBUtil().List(conn, "SELECT DocumentID, DocumentDate, DocumentStatus, Remark FROM document " +
                "WHERE ShopID = @invId AND DocumentTypeID = @documentTypeId AND DocumentStatus <> @cancel " +
                "ORDER BY DocumentDate DESC, DocumentID DESC LIMIT 1",
                new MySqlParameter("@invId", invId), new MySqlParameter("@documentTypeId", DocumentTypeId),
                new MySqlParameter("@cancel", (int)InventoryStockCount.DocumentStatus.Cancel));
            foreach (DataRow row in table.Rows)
            {
                DocumentId = Convert.ToInt32(row["DocumentID"]);
                DocumentDate = Convert.ToDateTime(row["DocumentDate"]);
                DocumentStatus = Convert.ToInt32(row["DocumentStatus"]);
                Remark = row["Remark"].ToString();
            }
        }

        /// <summary>
        /// Returns true when the loaded document is approved, and then clears DocumentId so that
        /// GetWorkingStockDocument and SaveCountData treat the shop as having no open count.
        /// </summary>
        public bool CheckDailyDocIsApprove(CDBUtil dbUtil, MySqlConnection conn)
        {
            bool approved = DocumentId != 0 && DocumentStatus == (int)InventoryStockCount.DocumentStatus.Approve;
            if (approved)
            {
                DocumentId = 0;
            }
            return approved;
        }

        /// <summary>
        /// With no open document, this takes date as DocumentDate and returns false. Otherwise it
        /// returns true only when the open document is dated on the same day as date, so a reserved
        /// count from yesterday gives false but keeps its id.
        /// </summary>
        public bool GetWorkingStockDocument(CDBUtil dbUtil, MySqlConnection conn, DateTime date)
        {
            CheckDailyDocIsApprove(dbUtil, conn);
            if (DocumentId == 0)
            {
                DocumentDate = date;
                return false;
            }
            return DocumentDate.Date == date.Date;
        }

        /// <summary>
        /// Writes the date of the newest approved transfer document into checkDate and returns
        /// true. When there is none, checkDate keeps the caller's value and the result is false.
        /// </summary>
        public bool CheckTransferDocument(CDBUtil dbUtil, MySqlConnection conn, int invId, ref DateTime checkDate)
        {
            DataTable table = dbUtil.List(conn, "SELECT DocumentDate FROM document " +
                "WHERE ShopID = @invId AND DocumentTypeID = @transfer AND DocumentStatus = @approve ORDER BY DocumentDate DESC LIMIT 1",
                new MySqlParameter("@invId", invId), new MySqlParameter("@transfer", (int)StockCountType.Transfer),
                new MySqlParameter("@approve", (int)InventoryStockCount.DocumentStatus.Approve));
            foreach (DataRow row in table.Rows)
            {
                checkDate = Convert.ToDateTime(row["DocumentDate"]);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Creates the document on first use, then writes every supplied line. RefResultText
        /// carries the message from StockCount_AddDocDetail, or the exception text if the document
        /// insert fails.
        /// </summary>
        public bool SaveCountData(CDBUtil dbUtil, MySqlConnection conn, int staffId, List<Material> materials)
        {
            try
            {
                if (DocumentId == 0)
                {
                    dbUtil.Execute(conn, "INSERT INTO document (ShopID, DocumentTypeID, DocumentDate, DocumentStatus, Remark, InputStaff) " +
                        "VALUES (@invId, @documentTypeId, NOW(), @reserve, @remark, @staffId)",
                        new MySqlParameter("@invId", ShopId), new MySqlParameter("@documentTypeId", DocumentTypeId),
                        new MySqlParameter("@reserve", (int)InventoryStockCount.DocumentStatus.Reserve),
                        new MySqlParameter("@remark", Remark), new MySqlParameter("@staffId", staffId));
                    // LAST_INSERT_ID is kept per connection, so it has to be read on the
                    // connection that ran the insert.
                    DocumentId = Convert.ToInt32(dbUtil.List(conn, "SELECT LAST_INSERT_ID()").Rows[0][0]);
                }
            }
            catch (Exception ex)
            {
                RefResultText = ex.Message;
                return false;
            }

            // The parallel arrays share one index per material. The book amount goes in as the
            // summary and the counted amount as the count, which land in CurrentAmount and
            // ProductAmount.
            int[] materialId = new int[materials.Count];
            decimal[] summaryAmount = new decimal[materials.Count];
            decimal[] countAmount = new decimal[materials.Count];
            int[] unitLargeId = new int[materials.Count];
            for (int i = 0; i < materials.Count; i++)
            {
                materialId[i] = materials[i].MaterialId;
                summaryAmount[i] = materials[i].MaterialCurrAmount;
                countAmount[i] = materials[i].MaterialAmount;
                unitLargeId[i] = materials[i].MaterialUnitLargeId;
            }
            string message = "";
            // The true argument makes each line a REPLACE INTO instead of an INSERT INTO; the
            // lines are refused unless the document is still in Reserve status.
            bool saved = POSInventoryPOROModule.POSInventoryPOROModule.StockCount_AddDocDetail(dbUtil, conn, DocumentId, ShopId,
                materialId, summaryAmount, countAmount, unitLargeId, true, ref message);
            RefResultText = message;
            return saved;
        }

        /// <summary>
        /// Changes only the remark and the update stamp, with no status condition, and records the
        /// given ids on this instance. True means at least one row was reported affected.
        /// </summary>
        public bool UpdateStockCount(CDBUtil dbUtil, MySqlConnection conn, int documentId, int invId, int staffId)
        {
            DocumentId = documentId;
            ShopId = invId;
            return dbUtil.Execute(conn, "UPDATE document SET Remark = @remark, UpdateStaff = @staffId, UpdateDate = NOW() " +
                "WHERE DocumentID = @documentId AND ShopID = @invId AND DocumentTypeID = @documentTypeId",
                new MySqlParameter("@remark", Remark), new MySqlParameter("@staffId", staffId), new MySqlParameter("@documentId", documentId),
                new MySqlParameter("@invId", invId), new MySqlParameter("@documentTypeId", DocumentTypeId)) > 0;
        }

        /// <summary>
        /// True when documentDate is earlier than midnight on the first of the current month. On
        /// the tenth, a document dated the last day of the previous month counts as overtime, and
        /// one dated the first does not.
        /// </summary>
        public bool CheckOvertimeOfThisDocument(MySqlConnection conn, int documentTypeId, DateTime documentDate)
        {
            return documentDate < new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
        }

        public bool ApproveStockCount(CDBUtil dbUtil, MySqlConnection conn, int invId, int staffId, string remark, List<Material> adjustments)
        {
            int approve = (int)InventoryStockCount.DocumentStatus.Approve;
            // The Reserve condition lets approval happen only once. A second call, or a cancelled
            // document, matches no row and returns false before any adjustment is written.
            if (dbUtil.Execute(conn, "UPDATE document SET DocumentStatus = @approve, ApproveStaff = @staffId, ApproveDate = NOW(), Remark = @remark " +
                "WHERE DocumentID = @documentId AND ShopID = @invId AND DocumentTypeID = @documentTypeId AND DocumentStatus = @reserve",
                new MySqlParameter("@approve", approve), new MySqlParameter("@staffId", staffId), new MySqlParameter("@remark", remark),
                new MySqlParameter("@documentId", DocumentId), new MySqlParameter("@invId", invId),
                new MySqlParameter("@documentTypeId", DocumentTypeId),
                new MySqlParameter("@reserve", (int)InventoryStockCount.DocumentStatus.Reserve)) == 0)
            {
                return false;
            }
            if (adjustments.Count > 0)
            {
                // The adjustment is written as an already approved WeeklyAdjust document dated
                // like the count, with the approver also recorded as the input staff.
                dbUtil.Execute(conn, "INSERT INTO document (ShopID, DocumentTypeID, DocumentDate, DocumentStatus, InputStaff, ApproveStaff, ApproveDate) " +
                    "VALUES (@invId, @adjust, @documentDate, @approve, @staffId, @staffId, NOW())",
                    new MySqlParameter("@invId", invId), new MySqlParameter("@adjust", (int)StockCountType.WeeklyAdjust),
                    new MySqlParameter("@documentDate", DocumentDate), new MySqlParameter("@approve", approve),
                    new MySqlParameter("@staffId", staffId));
                object adjustId = dbUtil.List(conn, "SELECT LAST_INSERT_ID()").Rows[0][0];
                foreach (Material adjustment in adjustments)
                {
                    // Each line stores the difference in small units as ProductAmount and zero as
                    // CurrentAmount. A difference of 1 box at ratio 12 is written as 12.
                    dbUtil.Execute(conn, "INSERT INTO docdetail (DocumentID, MaterialID, ProductAmount, CurrentAmount, UnitLargeID) " +
                        "VALUES (@adjustId, @materialId, @amount, 0, @unitLargeId)",
                        new MySqlParameter("@adjustId", adjustId), new MySqlParameter("@materialId", adjustment.MaterialId),
                        new MySqlParameter("@amount", adjustment.UnitSmallAmount),
                        new MySqlParameter("@unitLargeId", adjustment.MaterialUnitLargeId));
                }
            }
            return true;
        }
    }
}
