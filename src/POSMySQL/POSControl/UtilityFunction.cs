/*
 * Loads the culture and format strings of a language from the languageformat table into a
 * FormatClass.
 */
using System.Data;
using MySql.Data.MySqlClient;

namespace POSMySQL.POSControl
{
    public class UtilityFunction
    {
        public void FormatParam(ref FormatClass formatClass, int langId, MySqlConnection conn)
        {
            DataTable table = new CDBUtil().List(conn, "SELECT * FROM languageformat WHERE LangID = @langId",
                new MySqlParameter("@langId", langId));
            // With no row for langId the object keeps its previous values; with several rows, the
            // first is used.
            if (table.Rows.Count > 0)
            {
                formatClass.CultureString = table.Rows[0]["CultureString"].ToString();
                formatClass.FullDateFormat = table.Rows[0]["FullDateFormat"].ToString();
                formatClass.FullDateTimeFormat = table.Rows[0]["FullDateTimeFormat"].ToString();
                formatClass.MaterialQtyFormat = table.Rows[0]["MaterialQtyFormat"].ToString();
            }
        }
    }
}
