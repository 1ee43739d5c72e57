/*
 * Integration tests that drive the weekly stock count page over HTTP against a local MySQL
 * database, checking its JSON replies and the rows it writes. The constructor builds each test's
 * fixture: one shop, one staff member, and two materials counted in units of 12 and 1000 small
 * units. The fixture also adds approved carry-forward transfers of 60 and 5000 small units on the
 * first of the month. Most expected figures are amounts in the large unit.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using MySql.Data.MySqlClient;
using Xunit;

public class WeeklyStockCountTests
{
    /// <summary>
    /// Every action shares this shop and staff query; the action name and its own arguments are
    /// appended to it.
    /// </summary>
    const string Page = "http://127.0.0.1:8080/Inventory/DataXML/WeeklyStockDataXML.aspx?invId=1&StaffID=5&action=";
    /// <summary>
    /// Documents dated before this day fall in a previous month.
    /// </summary>
    static readonly DateTime FirstOfMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
    /// <summary>
    /// Today as a DayOfWeek number, the form the count-day property stores.
    /// </summary>
    static readonly int Today = (int)DateTime.Today.DayOfWeek;

    /// <summary>
    /// xUnit builds a new instance for each test, so this reset runs before every test and no test
    /// depends on the order they run in.
    /// </summary>
    public WeeklyStockCountTests()
    {
        Sql("DELETE FROM shop_data; DELETE FROM staffs; DELETE FROM unitlarge; DELETE FROM materials; DELETE FROM document; " +
            "DELETE FROM docdetail; INSERT INTO shop_data VALUES (1, 'Main', CURDATE()); INSERT INTO staffs VALUES (5, 'S05', 'Anna', 'Lee');" +
            "INSERT INTO unitlarge VALUES (1, 'Box', 12), (2, 'Kg', 1000);" +
            "INSERT INTO materials VALUES (100, 'M100', 'Milk', 11, 1), (200, 'M200', 'Sugar', 21, 2);" +
            "REPLACE INTO documenttype VALUES (20, 'Receive', 1), (21, 'Waste', -1)");
        // Today is listed after a comma and a space, next to a day three ahead, so the stored
        // value only matches today after trimming.
        SetCountDays((Today + 3) % 7 + ", " + Today);
        AddDocument(10, FirstOfMonth, 2, 100, 60);
        AddDocument(10, FirstOfMonth, 2, 200, 5000);
    }

    static object Sql(string sql, params object[] values)
    {
        using (MySqlConnection conn = new MySqlConnection("Server=127.0.0.1;Database=pos;Uid=pos;Pwd=pos"))
        {
            conn.Open();
            MySqlCommand command = new MySqlCommand(sql, conn);
            for (int i = 0; i < values.Length; i++)
            {
                command.Parameters.AddWithValue("@p" + i, values[i]);
            }
            return command.ExecuteScalar();
        }
    }

    static void SetCountDays(string days)
    {
        Sql("UPDATE programproperty SET PropertyValue = @p0 WHERE PropertyName = 'WeeklyStockCountDay'", days);
    }

    static int AddDocument(int type, DateTime date, int status, int materialId, decimal amount)
    {
        // Returns the new document's id through the trailing MAX(DocumentID), which relies on the
        // new row having the highest id.
        return Convert.ToInt32(Sql("INSERT INTO document (ShopID, DocumentTypeID, DocumentDate, DocumentStatus) VALUES (1, @p0, @p1, @p2);" +
            "INSERT INTO docdetail (DocumentID, MaterialID, ProductAmount) VALUES (LAST_INSERT_ID(), @p3, @p4); SELECT MAX(DocumentID) FROM document",
            type, date, status, materialId, amount));
    }

    static Dictionary<string, object> Ask(string query, int langId = 2)
    {
        string text = new WebClient { Encoding = Encoding.UTF8 }.DownloadString(Page + query + "&langId=" + langId);
        return (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(text);
    }

    static Dictionary<string, object> Row(Dictionary<string, object> json, int i)
    {
        return (Dictionary<string, object>)((object[])json["rows"])[i];
    }

    static int Load()
    {
        return (int)Ask("load")["documentId"];
    }

    static Dictionary<string, object> Enter(int documentId, int materialId, decimal countAmount, int unitLargeId)
    {
        // summaryAmount is always 5, the book stock of either material in large units before any
        // later movement.
        return Ask("updateStockCount&documentId=" + documentId + "&materialId=" + materialId + "&summaryAmount=5&countAmount=" +
            countAmount.ToString(CultureInfo.InvariantCulture) + "&unitLargeId=" + unitLargeId);
    }

    [Fact]
    public void Load_OpensTheWeeksCountWithItsBookStock_ThenResumesIt()
    {
        // Expected summaries: (60 + 12) / 12 = 6.00 and (5000 - 500) / 1000 = 4.50. The unapproved
        // 24 and the 120 dated before the month are not counted.
        AddDocument(20, DateTime.Today, 2, 100, 12);
        AddDocument(20, DateTime.Today, 1, 100, 24);
        AddDocument(20, FirstOfMonth.AddDays(-1), 2, 100, 120);
        AddDocument(21, DateTime.Today, 2, 200, 500);
        Dictionary<string, object> json = Ask("load");
        Assert.Equal(1, json["documentStatus"]);
        Assert.Equal("6.00", Row(json, 0)["summary"]);
        Assert.Equal("4.50", Row(json, 1)["summary"]);
        Assert.Equal("", Row(json, 0)["mcountamount"]);
        // A second load returns the same open document rather than a new one.
        Assert.Equal(json["documentId"], Ask("load")["documentId"]);
    }

    [Fact]
    public void Load_WithAutoCount_TakesTheBookStockAsTheCount()
    {
        // With autoCount the count is prefilled with the book amount, 60 / 12 = 5.00.
        Assert.Equal("5.00", Row(Ask("load&autoCount=1"), 0)["mcountamount"]);
    }

    [Fact]
    public void Load_OpensNoCount_OffTheCountDaysOrWithoutThisMonthsCarryForwardOrWhenItCannotBeSaved()
    {
        // A remark of 501 characters is expected to make saving fail.
        Assert.Equal("0", Ask("load&remark=" + new string('r', 501))["save"]);
        SetCountDays((Today + 1) % 7 + "," + (Today + 2) % 7);
        Assert.Equal(0, Ask("load")["weeklyCount"]);
        SetCountDays(Today.ToString());
        // With the carry-forward moved into the previous month, the page answers 99 for approve
        // and creates no weekly document.
        Sql("UPDATE document SET DocumentDate = @p0", FirstOfMonth.AddDays(-1));
        Assert.Equal("99", Ask("load")["approve"]);
        Assert.Equal(0L, Sql("SELECT COUNT(*) FROM document WHERE DocumentTypeID = 31"));
    }

    [Fact]
    public void UpdateStockCount_WritesTheCountAndTellsTheDifference()
    {
        int documentId = Load();
        // Counting 6 against a book of 5 gives +1.00. Counting 4.5 against 5 gives -0.50, which
        // comes wrapped in a span.
        Dictionary<string, object> more = Enter(documentId, 100, 6, 1);
        Assert.Equal(1, more["update_status"]);
        Assert.Equal("6.00", more["countAmount"]);
        Assert.Equal("+1.00", more["diffAmount"]);
        Assert.Equal("<span>-0.50</span>", Enter(documentId, 200, 4.5m, 2)["diffAmount"]);
        Assert.Equal("6.00", Row(Ask("load"), 0)["mcountamount"]);
        // An id that is not the open document is refused with update_status 0.
        Assert.Equal(0, Enter(documentId + 1, 100, 6, 1)["update_status"]);
    }

    [Fact]
    public void Save_WritesTheRemark()
    {
        int documentId = Load();
        Dictionary<string, object> json = Ask("save&documentId=" + documentId + "&remark=shelf%20two");
        Assert.Equal("1", json["save"]);
        Assert.Equal(documentId.ToString(), json["documentId"]);
        Assert.Equal("1", json["shopId"]);
        Assert.Equal("shelf two", Ask("load")["remark"]);
        Assert.Equal("0", Ask("save&documentId=" + (documentId + 1) + "&remark=x")["save"]);
    }

    [Fact]
    public void CancelDocument_EndsTheCount_AndTheNextLoadOpensANewOne()
    {
        int documentId = Load();
        Assert.Equal("1", Ask("cancelDocument&documentId=" + documentId)["cancel"]);
        // Cancelling a second time returns an empty object, since the document is no longer
        // reserved.
        Assert.Empty(Ask("cancelDocument&documentId=" + documentId));
        Assert.NotEqual(documentId, Load());
    }

    [Fact]
    public void PageChange_ListsTheStock_OrFindsNoneWithoutMaterials()
    {
        Dictionary<string, object> json = Ask("pageChange");
        Assert.Equal(true, json["found"]);
        Assert.Equal("5.00", Row(json, 0)["summary"]);
        // unitSmallAmount is the book amount in small units: 5 boxes of 12 give 60.00.
        Assert.Equal("60.00", Row(json, 0)["unitSmallAmount"]);
        Sql("DELETE FROM materials");
        Assert.Equal(false, Ask("pageChange")["found"]);
    }

    [Fact]
    public void Approve_RecalculatesAndWritesTheDifferencesAsAnAdjustment_SoTheNextCountStartsFromTheCount()
    {
        int documentId = Load();
        Enter(documentId, 100, 7, 1);
        Enter(documentId, 200, 4.5m, 2);
        // This receipt arrives after counting, so approval has to recalculate material 100's book
        // stock to (60 + 12) / 12 = 6, which the test reads back as CurrentAmount.
        AddDocument(20, DateTime.Today, 2, 100, 12);
        // A material added after counting gets no line, so the document keeps exactly 2 lines.
        Sql("INSERT INTO materials VALUES (300, 'M300', 'Salt', 31, 2)");
        Assert.Equal("1", Ask("approve&documentId=" + documentId + "&remark=ok")["approve"]);
        Assert.Equal("ok", Sql("SELECT Remark FROM document WHERE DocumentID = @p0 AND DocumentStatus = 2", documentId));
        Assert.Equal(6m, Sql("SELECT CurrentAmount FROM docdetail WHERE DocumentID = @p0 AND MaterialID = 100", documentId));
        Assert.Equal(2L, Sql("SELECT COUNT(*) FROM docdetail WHERE DocumentID = @p0", documentId));
        // Adjustment lines in small units: (7 - 6) × 12 = 12 and (4.5 - 5) × 1000 = -500.
        Assert.Equal("100:12.0000,200:-500.0000", Sql("SELECT GROUP_CONCAT(MaterialID, ':', ProductAmount ORDER BY MaterialID) " +
            "FROM docdetail JOIN document USING (DocumentID) WHERE DocumentTypeID = 32 AND DocumentStatus = 2"));
        Dictionary<string, object> next = Ask("load");
        Assert.NotEqual(documentId, next["documentId"]);
        // The next count starts from the counted figures: (60 + 12 + 12) / 12 = 7 and (5000 - 500)
        // / 1000 = 4.5.
        Assert.Equal("7.00", Row(next, 0)["summary"]);
        Assert.Equal("4.50", Row(next, 1)["summary"]);
    }

    [Fact]
    public void Approve_RefusesAnApprovedCountAndACountOfLastMonth()
    {
        int documentId = Load();
        Enter(documentId, 100, 6, 1);
        Ask("approve&documentId=" + documentId);
        AddDocument(20, DateTime.Today, 2, 100, 12);
        // Approving an approved count answers 0, leaves CurrentAmount at 5 despite the new
        // receipt, and writes no second adjustment.
        Assert.Equal("0", Ask("approve&documentId=" + documentId)["approve"]);
        Assert.Equal(5m, Sql("SELECT CurrentAmount FROM docdetail WHERE DocumentID = @p0 AND MaterialID = 100", documentId));
        Assert.Equal(1L, Sql("SELECT COUNT(*) FROM document WHERE DocumentTypeID = 32"));
        Assert.Empty(Ask("cancelDocument&documentId=" + documentId));
        // A reserved weekly count dated in the previous month answers -1.
        Assert.Equal("-1", Ask("approve&documentId=" + AddDocument(31, FirstOfMonth.AddDays(-1), 1, 100, 5))["approve"]);
    }

    [Fact]
    public void History_ListsTheRangesCounts_LeavingCancelledOnesOut()
    {
        int approved = Load();
        Ask("approve&documentId=" + approved + "&remark=done");
        // One count is approved and the next is cancelled, so the range should hold the approved
        // count and the still open one, but not the cancelled one.
        Ask("cancelDocument&documentId=" + Load());
        int working = Load();
        DateTime today = DateTime.Today;
        string range = "history&dateFrom=1&monthFrom=" + today.Month + "&yearFrom=" + today.Year;
        Dictionary<string, object> json = Ask(range + "&dateTo=" + today.Day + "&monthTo=" + today.Month + "&yearTo=" + today.Year);
        Assert.Equal(2, ((object[])json["rows"]).Length);
        Assert.Equal(approved.ToString(), Row(json, 0)["documentId"]);
        Assert.Equal("2", Row(json, 0)["status"]);
        Assert.Equal(today.ToString("dd/MM/yyyy"), Row(json, 0)["countdate"]);
        Assert.Equal("S05 Anna Lee", Row(json, 0)["approveStaffName"]);
        Assert.Equal("done", Row(json, 0)["remark"]);
        Assert.Equal(working.ToString(), Row(json, 1)["documentId"]);
        Assert.Equal("1", Row(json, 1)["status"]);
        Assert.Equal("S05 Anna Lee", Row(json, 1)["staffname"]);
        Assert.Equal("", Row(json, 1)["approveStaffName"]);
        Assert.Equal("-", Row(json, 1)["updateDate"]);
        DateTime before = FirstOfMonth.AddDays(-1);
        Assert.Empty((object[])Ask("history&dateFrom=1&monthFrom=" + before.Month + "&yearFrom=" + before.Year +
            "&dateTo=" + before.Day + "&monthTo=" + before.Month + "&yearTo=" + before.Year)["rows"]);
    }

    [Fact]
    public void HistoryDetail_ShowsTheCountsRowsAndRemark()
    {
        int documentId = Load();
        Enter(documentId, 200, 4.5m, 2);
        Ask("approve&documentId=" + documentId + "&remark=done");
        Dictionary<string, object> json = Ask("historyDetail&documentId=" + documentId + "&documentStatus=2");
        Assert.Equal("done", json["remark"]);
        // Material 100 was never counted, so its count shows as empty. Material 200's 4.5 is
        // 4,500.00 in small units.
        Assert.Equal("", Row(json, 0)["mcountamount"]);
        Assert.Equal("4.50", Row(json, 1)["mcountamount"]);
        Assert.Equal("<span>-0.50</span>", Row(json, 1)["mdiffdisplay"]);
        Assert.Equal("4,500.00", Row(json, 1)["unitSmallAmount"]);
    }

    [Fact]
    public void GetCountDate_TellsTheDateInTheLanguagesFormat_AndLogsAnUnknownLanguage()
    {
        Assert.Equal(DateTime.Now.ToString("dd/MM/yyyy", new CultureInfo("th-TH")), Ask("getCountDate", 1)["countDate"]);
        Assert.Equal(DateTime.Now.ToString("dd/MM/yyyy", new CultureInfo("en-US")), Ask("getCountDate", 2)["countDate"]);
        // The log is found relative to the test binaries, and only text appended after the
        // recorded length is searched.
        string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../src/LogFiles/StockCountWeekly.txt");
        long logged = File.Exists(log) ? new FileInfo(log).Length : 0;
        // An unknown language id still returns a countDate and is expected to log an entry naming
        // PageLoad.
        Assert.True(Ask("getCountDate", 7).ContainsKey("countDate"));
        Assert.Contains("PageLoad", File.ReadAllText(log).Substring((int)logged));
    }
}
