/*
 * Reads the lines of a stock-count document into material objects. Each line pairs a counted
 * amount with the book amount stored beside it, and the difference and the amount in small units
 * are derived from them. MaterialWeeklyList builds the full list; MaterialDailyAdjustList keeps
 * only lines whose count differs from the book and rescales that difference into small units for
 * an adjustment document. The instance a list method is called on supplies the document-type
 * filter and receives the document's remark.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MySql.Data.MySqlClient;
using POSMySQL.POSControl;

namespace InventoryStockCount
{
    public class Material
    {
        /// <summary>
        /// Large-to-small unit ratio of the line, set only by MaterialWeeklyList so that
        /// MaterialDailyAdjustList can rescale a difference.
        /// </summary>
        private decimal unitLargeRatio;

        public int DocumentTypeID { get; set; }
        public string DocumentTypeIdStr { get; set; }
        public int DocumentId { get; set; }
        public int DocumentStatus { get; set; }
        public string Remark { get; set; }
        public int MaterialId { get; set; }
        public string MaterialCode { get; set; }
        public string MaterialName { get; set; }
        public string MaterialUnitName { get; set; }
        public int MaterialUnitLargeId { get; set; }
        public int MaterialUnitSmallId { get; set; }
        public decimal MaterialAmount { get; set; }
        public decimal MaterialCurrAmount { get; set; }
        public decimal DiffAmount { get; set; }
        public decimal UnitSmallAmount { get; set; }

        /// <summary>
        /// The type filter takes DocumentTypeIdStr when it is set, otherwise the single
        /// DocumentTypeID. FIND_IN_SET reads it as a comma-separated list, so "31,32" accepts
        /// either type.
        /// </summary>
        public List<Material> MaterialWeeklyList(CDBUtil dbUtil, MySqlConnection conn, int invId, int documentId)
        {
            DataTable table = dbUtil.List(conn, "SELECT dd.MaterialID, m.MaterialCode, m.MaterialName, dd.ProductAmount, dd.CurrentAmount, " +
                "dd.UnitLargeID, m.UnitSmallID, u.UnitLargeName, u.UnitLargeRatio, d.DocumentStatus, d.Remark FROM docdetail dd " +
                "JOIN document d ON d.DocumentID = dd.DocumentID JOIN materials m ON m.MaterialID = dd.MaterialID " +
                "JOIN unitlarge u ON u.UnitLargeID = dd.UnitLargeID " +
                "WHERE dd.DocumentID = @documentId AND d.ShopID = @invId AND FIND_IN_SET(d.DocumentTypeID, @documentTypeIds) " +
                "ORDER BY m.MaterialCode",
                new MySqlParameter("@documentId", documentId), new MySqlParameter("@invId", invId),
                new MySqlParameter("@documentTypeIds", string.IsNullOrEmpty(DocumentTypeIdStr) ? DocumentTypeID.ToString() : DocumentTypeIdStr));
            List<Material> materials = new List<Material>();
            foreach (DataRow row in table.Rows)
            {
                Material material = new Material();
                material.DocumentId = documentId;
                material.DocumentStatus = Convert.ToInt32(row["DocumentStatus"]);
                material.MaterialId = Convert.ToInt32(row["MaterialID"]);
                material.MaterialCode = row["MaterialCode"].ToString();
                material.MaterialName = row["MaterialName"].ToString();
                material.MaterialUnitName = row["UnitLargeName"].ToString();
                material.MaterialUnitLargeId = Convert.ToInt32(row["UnitLargeID"]);
                material.MaterialUnitSmallId = Convert.ToInt32(row["UnitSmallID"]);
                // ProductAmount holds the counted amount and CurrentAmount the book amount,
                // matching how StockCount_AddDocDetail writes them.
                material.MaterialAmount = Convert.ToDecimal(row["ProductAmount"]);
                material.MaterialCurrAmount = Convert.ToDecimal(row["CurrentAmount"]);
                material.unitLargeRatio = Convert.ToDecimal(row["UnitLargeRatio"]);
                // A negative count leaves DiffAmount and UnitSmallAmount at zero. Example: count
                // 7, book 6 and ratio 12 give a difference of 1 and 84 in small units.
                if (material.MaterialAmount >= 0)
                {
                    material.DiffAmount = material.MaterialAmount - material.MaterialCurrAmount;
                    material.UnitSmallAmount = material.MaterialAmount * material.unitLargeRatio;
                }
                materials.Add(material);
                // Sets the remark on the calling instance, not on the new item. Every row carries
                // the same document's remark, and with no rows the remark stays unchanged.
                Remark = row["Remark"].ToString();
            }
            return materials;
        }

        public List<Material> MaterialDailyAdjustList(CDBUtil dbUtil, MySqlConnection conn, int invId, int documentId)
        {
            List<Material> adjustments = new List<Material>();
            foreach (Material material in MaterialWeeklyList(dbUtil, conn, invId, documentId))
            {
                // Keeps counted lines that differ from the book and overwrites UnitSmallAmount
                // with the difference in small units: count 4.5, book 5 and ratio 1000 give -500.
                if (material.MaterialAmount >= 0 && material.DiffAmount != 0)
                {
                    material.UnitSmallAmount = material.DiffAmount * material.unitLargeRatio;
                    adjustments.Add(material);
                }
            }
            return adjustments;
        }
    }
}
