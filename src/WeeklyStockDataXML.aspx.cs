/*
 * Serves the weekly stock-count screen as a page that answers each request with a JSON string,
 * chosen by the "action" request parameter. Page_Load opens one MySQL connection, loads the
 * language's format settings and culture, then dispatches to one handler; Page_Unload closes the
 * connection. The handlers share the connection, the format settings and two DataTables.
 * GetWeeklyStockCountColumn must fill the column table before GetWeeklyStockData builds the data
 * rows, and the rows must exist before RecalculateStockCount, SaveStockCountMaterial or the
 * parameterless GenerateXMLData read them. Responses are assembled by string concatenation rather
 * than a serializer.
 */
using System;
using System.Data;
using System.Globalization;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Text;
using System.IO;
using System.Collections.Generic;

using MySql.Data.MySqlClient;
using LoggingErrorMessage;
using POSMySQL.POSControl;
using InventoryStockCount;
using POSInventoryPOROModule;
using POSInventoryStockCardModule;

public partial class Inventory_DataXML_WeeklyStockDataXML : System.Web.UI.Page
{
    /// <summary>
    /// Database helper passed to almost every module call in this page, always together with conn.
    /// </summary>
    CDBUtil dbUtil = new CDBUtil();
    /// <summary>
    /// Starts as an unopened connection and is replaced in Page_Load; every handler runs its
    /// queries on this one connection.
    /// </summary>
    MySqlConnection conn = new MySqlConnection();
    /// <summary>
    /// Column layout returned by StockCardModule.StockCountColumn, passed into the weekly data
    /// query in GetWeeklyStockData.
    /// </summary>
    DataTable dtStockCountColumn = new DataTable();
    /// <summary>
    /// One row per material with MaterialID, UnitLargeID, UnitSmallID, names and a "Summary"
    /// amount; filled by GetWeeklyStockData and read by row index in several methods.
    /// </summary>
    DataTable dtStockCountData = new DataTable();
    /// <summary>
    /// Defaults to 1 but is overwritten in Page_Load from the "langId" parameter; Convert.ToInt32
    /// turns a missing parameter into 0.
    /// </summary>
    int langId = 1;
    IFormatProvider dateProvider = System.Globalization.CultureInfo.InvariantCulture;

    /// <summary>
    /// Set in Page_Load from formatClass.CultureString and used for every number and date written
    /// into responses; it stays null if setup in Page_Load throws.
    /// </summary>
    private CultureInfo culture;
    /// <summary>
    /// Filled by posUtil.FormatParam with the culture string and the date and quantity format
    /// strings used throughout.
    /// </summary>
    private FormatClass formatClass = new FormatClass();
    private UtilityFunction posUtil = new UtilityFunction();

    /// <summary>
    /// Each request runs setup and then exactly one handler chosen by "action"; handlers write
    /// their own response.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        // Request.Params.Get returns null for a missing key, which passes the check below and then
        // matches no case in the switch.
        string action = Request.Params.Get("action");
        if (action != "")
        {
            try
            {
                // The connection has to be set up before FormatParam, which reads the format
                // settings through it.
                conn = dbUtil.EstablishConnection();

                langId = Convert.ToInt32(Request.Params.Get("langId"));
                posUtil.FormatParam(ref formatClass, langId, conn);
                culture = new CultureInfo(formatClass.CultureString);

            }
            catch (Exception ex)
            {
                // The failure is only logged; execution falls through to the switch, so handlers
                // can run with default format settings and a null culture.
                LoggingErrorMessage.LoggingErrorMessage.WriteErrorLog(
                        Server.MapPath("../../LogFiles") + Path.DirectorySeparatorChar,
                        "StockCountWeekly",
                        "PageLoad",
                        ex.ToString());
            }
            // Unknown actions, including a null one, write nothing and leave the response empty.
            switch (action)
            {
                case "load":
                    LoadData();
                    break;
                case "save":
                    SaveData();
                    break;
                case "approve":
                    ApproveDocument();
                    break;
                case "history":
                    StockCountHistory();
                    break;
                case "historyDetail":
                    StockCountHistoryDetail();
                    break;
                case "getCountDate":
                    GetCountDate();
                    break;
                case "cancelDocument":
                    CancelDocument();
                    break;
                case "pageChange":
                    GetWeeklyStockCountColumn();
                    // Shows fresh, unsaved data for the current month: from the first day of this
                    // month up to now.
                    GetWeeklyStockData(new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1), DateTime.Now);
                    GenerateXMLData();
                    break;
                case "updateStockCount":
                    UpdateStockCount();
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Close is called on whatever connection the field holds, including the initial unopened one
    /// if EstablishConnection threw.
    /// </summary>
    protected void Page_Unload(object sender, EventArgs e)
    {
        conn.Close();
    }

    /// <summary>
    /// Rewrites every detail line of a document so its summary amount matches the stock data from
    /// the first of the current month to operationDate, while keeping the counts already stored in
    /// the document.
    /// </summary>
    public void RecalculateStockCount(int invId,int documentId, int staffId, DateTime operationDate)
    {
        Material blankMat = new Material();
        blankMat.DocumentTypeID = (int)StockCountType.Weekly;
        blankMat.DocumentTypeIdStr = "31,32";
        List<Material> summaryList = new List<Material>();
        // Stored lines of the document; each supplies the count and large unit for the material it
        // matches.
        summaryList = blankMat.MaterialWeeklyList(dbUtil, conn, invId, documentId);

        DateTime dateFrom, dateTo;
        DateTime nowDate = System.DateTime.Now;
        // The range always starts on the first day of the current month, whatever month
        // operationDate falls in.
        dateFrom = new DateTime(nowDate.Year, System.DateTime.Now.Month, 1);
        dateTo = operationDate;


        // Column table first, because GetWeeklyStockData passes it to the data query.
        GetWeeklyStockCountColumn();
        GetWeeklyStockData(dateFrom, dateTo);

        // The arrays are indexed by data row; a row with no matching document line keeps the
        // default 0 in all four arrays.
        int[] materialId = new int[dtStockCountData.Rows.Count];
        decimal[] summaryAmount = new decimal[dtStockCountData.Rows.Count];
        decimal[] countAmount = new decimal[dtStockCountData.Rows.Count];
        int[] unitLargeId = new int[dtStockCountData.Rows.Count];
        for (int i = 0; i < dtStockCountData.Rows.Count; i++)
        {
            try
            {
                // Linear search per row; if several lines share a MaterialId, the last one found
                // wins.
                for (int j = 0; j < summaryList.Count; j++)
                {
                    if (Convert.ToInt32(dtStockCountData.Rows[i]["MaterialID"]) == summaryList[j].MaterialId)
                    {
                        materialId[i] = summaryList[j].MaterialId;
                        // Summary comes from the fresh data row, converted to the stock-count
                        // unit, not from the stored line.
                        summaryAmount[i] = POSInventoryStockCardModule.StockCardModule.ConvertMaterialAmountInStockCountToStockCountUnit(dtStockCountData, i, "Summary");
                        // A negative stored count is written back as -1, the value the list
                        // renderer shows as a blank count; for example -5 becomes -1 while 3 stays
                        // 3.
                        countAmount[i] = summaryList[j].MaterialAmount >= 0 ? summaryList[j].MaterialAmount : -1;
                        unitLargeId[i] = summaryList[j].MaterialUnitLargeId;
                    }
                }
            }
            catch (Exception ex)
            {
                // Only this row is skipped on error; the loop continues with the next row.
                LoggingErrorMessage.LoggingErrorMessage.WriteErrorLog(Server.MapPath("../../LogFiles/"), "WeeklyStockDataXML.aspx", 
                    "Recalculate Stockcount", ex.Message);
            }
        }

        string message = "";
        // One bulk write of all four arrays; a false result is logged with the message the call
        // fills in, and nothing is written to the response.
        if (!POSInventoryPOROModule.POSInventoryPOROModule.StockCount_AddDocDetail(dbUtil, conn, documentId, invId, materialId, summaryAmount, countAmount, unitLargeId, true, ref message))
        {
            LoggingErrorMessage.LoggingErrorMessage.WriteErrorLog(Server.MapPath("../../LogFiles/"), "WeeklyStockDataXML.aspx", 
                "Recalculate Stockcount", message);
        }
    }

    /*
     *  วันที่เวลาที่ทำการนับสต๊อก
     */
    protected void GetCountDate()
    {
        // Returns the server's current time, formatted with the language's full date format, as
        // the count date shown to the user.
        Response.Clear();
        Response.ContentType = "application/json";

        Response.Write("{\"countDate\":\"" + DateTime.Now.ToString(formatClass.FullDateFormat, culture) + "\"}");
    }

    protected void StockCountHistoryDetail()
    {
        // Loads the lines of one stored document; documentStatus from the request decides whether
        // the approved or the pending figures are read.
        int invId = int.Parse(Request.Params.Get("invId"));
        bool approve = false;
        int documentStatus = int.Parse(Request.Params.Get("documentStatus"));
        // Only the Approve status sets the flag; any other value, including Reserve or System,
        // reads as not approved.
        if (documentStatus == (int)DocumentStatus.Approve)
        {
            approve = true;
        }
        else
        {
            approve = false;
        }
        int documentId = 0;
        documentId = Convert.ToInt32(Request.Params["documentId"]);

        Material blankStockCountMaterial = new Material();
        blankStockCountMaterial.DocumentTypeID = (int)StockCountType.Weekly;
        blankStockCountMaterial.DocumentTypeIdStr = "31,32";

        StockCountHistory blankHistoryDetail = new StockCountHistory();
        List<Material> materialHistoryDetailList = blankHistoryDetail.stockCountWeeklyHistoryDetail(dbUtil, conn, invId, documentId, approve);

        // The remark comes from the history object after the detail call, and the request's
        // documentStatus is echoed back in the response.
        GenerateXMLData(materialHistoryDetailList, blankHistoryDetail.Remark, documentId, documentStatus);
    }
    protected void StockCountHistory()
    {
        // The range comes as six separate integer parameters; int.Parse throws on a missing or
        // non-numeric one, and nothing here catches it.
        int dateFrom;
        dateFrom = int.Parse(Request.Params.Get("dateFrom"));
        int monthFrom;
        monthFrom = int.Parse(Request.Params.Get("monthFrom"));
        int yearFrom;
        yearFrom = int.Parse(Request.Params.Get("yearFrom"));
        int dateTo;
        dateTo = int.Parse(Request.Params.Get("dateTo"));
        int monthTo;
        monthTo = int.Parse(Request.Params.Get("monthTo"));
        int yearTo;
        yearTo = int.Parse(Request.Params.Get("yearTo"));

        // An impossible date such as day 31 of month 2 makes the DateTime constructor throw
        // ArgumentOutOfRangeException.
        DateTime historyDateFrom = new DateTime(yearFrom, monthFrom, dateFrom);
        DateTime historyDateTo = new DateTime(yearTo,monthTo,dateTo);

        int invId = int.Parse(Request.Params.Get("invId"));

        StockCountHistory blankHistory = new StockCountHistory();
        // Documents of this shop whose dates fall in the requested range, rendered as history
        // rows.
        List<StockCountHistory> stockCountHistoryList = blankHistory.stockCountWeeklyHistory(dbUtil, conn, invId, historyDateFrom, historyDateTo);

        GenerateHistoryXMLData(stockCountHistoryList);
    }
    protected void ApproveDocument()
    {
        // Approves a counted document unless its date is overtime, in which case approve is -1.
        int invId = int.Parse(Request.Params.Get("invId"));
        int staffId = int.Parse(Request.Params.Get("StaffID"));
        int documentId = 0;
        string remark = "";
        documentId = int.Parse(Request.Params.Get("documentId"));

        Document blankDocument = new Document();
        // Loads the stored document so its date can drive the overtime check and the
        // recalculation.
        blankDocument.DocumentData(conn, documentId, invId);

        WeeklyStockCheckEndday checkTransfer = new WeeklyStockCheckEndday(conn, invId, (int)StockCountType.Weekly);

        StockCountWeekly stockCountMaterial = new StockCountWeekly(conn, invId);
        stockCountMaterial.DocumentId = documentId;
        stockCountMaterial.DocumentDate = blankDocument.DocumentDate;
        // Overtime is judged from the document's own date, not today's date.
        bool isDocumentOvertime = stockCountMaterial.CheckOvertimeOfThisDocument(conn, stockCountMaterial.DocumentTypeId, stockCountMaterial.DocumentDate);
        if (!isDocumentOvertime)
        {
            // Summary amounts are refreshed first, so the adjustment list read next and the
            // approval use current figures.
            RecalculateStockCount(invId, documentId, staffId, stockCountMaterial.DocumentDate);

            Material blankMat = new Material();
            blankMat.DocumentTypeID = (int)StockCountType.Weekly;
            blankMat.DocumentTypeIdStr = "31,32";
            // The adjustment list is read after the recalculation so it reflects the rewritten
            // lines.
            List<Material> adjMatList = blankMat.MaterialDailyAdjustList(dbUtil, conn, invId, blankDocument.DocumentId);

            if (Request.Params["remark"] != null)
            {
                remark = Request.Params["remark"];
                // Single quotes are removed from the remark before it is stored.
                remark = remark.Replace("'", string.Empty);
            }

            // A result of 1 means approved and 0 means the approval call failed; these two
            // branches do not clear the response or set its content type.
            if (stockCountMaterial.ApproveStockCount(dbUtil, conn, invId, staffId, remark, adjMatList))
            {
                Response.Write("{\"approve\":\"1\", \"mesg\":\"Approve เรียบร้อย\"}");
            }
            else
            {
                Response.Write("{\"approve\":\"0\", \"mesg\":\"ไม่สามารถ Approve ได้\"}");
            }
        }
        else
        {
            Response.Clear();
            Response.ContentType = "application/json";
            // -1 tells the client that approval was refused because the document date is overtime.
            Response.Write("{\"approve\":\"-1\", \"mesg\":\"ไม่สามารถ Approve ได้\"}");
        }
    }

    protected void SaveData()
    {
        // Saves the document header with the cleaned remark and returns the document and shop ids
        // on success.
        int invId = int.Parse(Request.Params.Get("invId"));
        int staffId = int.Parse(Request.Params.Get("StaffID"));
        int documentId = int.Parse(Request.Params.Get("documentId"));

        string remark="";
        if(Request.Params.Get("remark") != null)
        {
            // Double quotes, single quotes and tabs are removed and the result trimmed, so "  it's
            // " is stored as "its".
            remark = Request.Params["remark"].Replace("\"", string.Empty)
                    .Replace("'", string.Empty)
                    .Replace("\t", string.Empty)
                    .Trim();
        }

        StockCountWeekly stockCountMaterial = new StockCountWeekly(conn, invId);
        stockCountMaterial.Remark = remark;

        // The ids written below are read from stockCountMaterial after this update call.
        if (stockCountMaterial.UpdateStockCount(dbUtil, conn, documentId, invId, staffId))
        {
            Response.Clear();
            Response.ContentType = "application/json";
            Response.Write("{\"save\":\"1\", \"documentId\":\"" + stockCountMaterial.DocumentId + 
                            "\", \"shopId\":\"" + stockCountMaterial.ShopId + "\"}");
        }
        else
        {
            Response.Clear();
            Response.ContentType = "application/json";
            Response.Write("{\"save\":\"0\"}");
        }
    }

    protected void UpdateStockCount()
    {
        // Saves a single counted material line and returns the formatted count and difference for
        // that row.
        int invId = int.Parse(Request.Params.Get("invId"));
        int staffId = int.Parse(Request.Params.Get("StaffID"));
        int documentId = int.Parse(Request.Params.Get("documentId"));
        int materialId = int.Parse(Request.Params.Get("materialId"));
        decimal summaryAmount = decimal.Parse(Request.Params.Get("summaryAmount"));
        decimal countAmount = decimal.Parse(Request.Params.Get("countAmount"));
        int unitLargeId = int.Parse(Request.Params.Get("unitLargeId"));

        string errMessage = "";

        try
        {
            // A negative count is stored as 0, so clearing a count this way saves zero, not the -1
            // "not counted" marker.
            if (countAmount < 0) countAmount = 0;
        }
        catch { }

        // Save Stock Count to document detail
        bool result = POSInventoryPOROModule.POSInventoryPOROModule.StockCount_AddDocDetail(dbUtil, conn, documentId, invId, materialId, summaryAmount, countAmount, unitLargeId, true, ref errMessage);

        if (result)
        {
            // Starts as zero in the quantity format; it changes only when the count differs from
            // the summary.
            string diffAmount = 0.ToString(formatClass.MaterialQtyFormat, culture);
            decimal diffStockCount = countAmount - summaryAmount;

            // Difference is count minus summary: a count of 8 against 10 gives -2 wrapped in a
            // span, 12 gives "+2", and 10 keeps the formatted zero.
            if (diffStockCount < 0)
            {
                diffAmount = "<span>" + diffStockCount.ToString(formatClass.MaterialQtyFormat, culture) + "</span>";
            }
            else if (diffStockCount > 0)
            {
                diffAmount = "+" + diffStockCount.ToString(formatClass.MaterialQtyFormat, culture);
            }

            // countAmount here is the value after clamping, so the client sees what was actually
            // stored.
            StringBuilder message = new StringBuilder("{");
            message.Append("\"update_status\":1,");
            message.Append("\"countAmount\":\"" + countAmount.ToString(formatClass.MaterialQtyFormat, culture) + "\", \"diffAmount\":\"" + diffAmount + "\"");
            message.Append("}");
            
            Response.Clear();
            Response.ContentType = "application/json";
            Response.Write(message);
        }
        else
        {
            Response.Clear();
            Response.ContentType = "application/json";
            // update_status 0 is sent when the detail write returns false; errMessage is not
            // included.
            Response.Write("{\"update_status\":0}");
        }
    }

    protected bool SaveStockCountMaterial()
    {
        // Creates a new weekly document from the current rows of dtStockCountData; the caller must
        // fill that table first.
        string autoCount = "0";
        try
        {
            autoCount = Request.Params["autoCount"];
        }
        catch (Exception) { }
        List<Material> materialList = new List<Material>();
        // One Material per data row, with the summary converted to the stock-count unit.
        for (int i = 0; i < dtStockCountData.Rows.Count; i++)
        {
            decimal summaryInStockCountUnit = 0;
            summaryInStockCountUnit = StockCardModule.ConvertMaterialAmountInStockCountToStockCountUnit(dtStockCountData, i, "Summary");
            Material blank = new Material();
            blank.MaterialId = int.Parse(dtStockCountData.Rows[i]["MaterialID"].ToString());
            // With autoCount "1" every count is pre-filled with its summary; otherwise it is -1,
            // which renders as a blank count.
            blank.MaterialAmount = autoCount == "1" ? summaryInStockCountUnit : -1;
            blank.MaterialCurrAmount = summaryInStockCountUnit;
            // int.Parse throws if a row's UnitLargeID is empty or not numeric.
            blank.MaterialUnitLargeId = int.Parse(dtStockCountData.Rows[i]["UnitLargeID"].ToString());
            materialList.Add(blank);
        }

        string optRemark = "";
        if (Request.Params.Get("remark") != null)
        {
            optRemark = Request.Params["remark"];
            optRemark = optRemark.Replace("'", string.Empty);
        }

        int invId = int.Parse(Request.Params.Get("invId"));
        int staffId = int.Parse(Request.Params.Get("StaffID"));

        WeeklyStockCheckEndday checkTransfer = new WeeklyStockCheckEndday(conn, invId, (int)StockCountType.Weekly);

        StockCountWeekly stockCountWeekly = new StockCountWeekly(conn, invId);

        // Runs before SaveCountData; its effect on stockCountWeekly is internal to that class.
        stockCountWeekly.CheckDailyDocIsApprove(dbUtil, conn);
        stockCountWeekly.Remark = optRemark;

        // On failure the error JSON is written here and false is returned, so the caller must not
        // write another response.
        if (!stockCountWeekly.SaveCountData(dbUtil, conn, staffId, materialList))
        {
            LoggingErrorMessage.LoggingErrorMessage.WriteErrorLog(Server.MapPath("../../LogFiles/"), "WeeklyStockDataXML.aspx",
                    "SaveCountData",
                    stockCountWeekly.RefResultText);
            Response.Clear();
            Response.ContentType = "application/json";
            Response.Write("{\"save\":\"0\", " +
                            "\"mesg\":\"Error! ไม่สามารถทำการบันทึกข้อมูลได้\", " +
                            "\"logPath\":\"" + "../../LogFiles/WeeklyStockDataXML.txt" + "\"}");
            // The caller only continues when this returns true.
            return false;
        }
        return true;
    } 
    protected void LoadData()
    {
        // Decides whether weekly counting is allowed today and, if so, opens the existing document
        // or creates one from current stock data.
        int invId = int.Parse(Request.Params.Get("invId"));
        int staffId = int.Parse(Request.Params.Get("StaffID"));
        int year = System.DateTime.Now.Year;
        int month = System.DateTime.Now.Month;
        int day = System.DateTime.DaysInMonth(year, month);

        POSInventoryPOROModule.POSInventoryPOROModule posInventoryPOROModule = new POSInventoryPOROModule.POSInventoryPOROModule(dbUtil,
                                                                                                    conn, staffId, invId, langId);

        DateTime thisDate;
        // The inventory's current operation date becomes the end of the data range and the date
        // for recalculation.
        thisDate = posInventoryPOROModule.Inventory_GetCurrentOperationDate(dbUtil, conn, invId);

        StockCountWeekly checkStockCount = new StockCountWeekly(conn, invId);

        StockCountDaily checkDailyCount = new StockCountDaily();
        // When this check fails, the client gets weeklyCount 0 and no document is opened.
        if (checkDailyCount.CheckCountStockWeeklyDay(dbUtil, conn))
        {
            // เช็คว่ามีวันที่ในการพักยอดหรือไม่
            DateTime checkDate = DateTime.Now;
            // checkDate is passed by ref and updated by the call; its month and year are compared
            // below with the document date.
            bool isTransferalDay = checkStockCount.CheckTransferDocument(dbUtil, conn, invId, ref checkDate);

            // Checked before any branch because it decides whether an open document is
            // recalculated before display.
            bool isStockDocumentWorking = checkStockCount.GetWorkingStockDocument(dbUtil, conn, thisDate);

            DateTime dateFrom, dateTo;
            DateTime nowDate = System.DateTime.Now;
            // The data range runs from the first of the current month to the operation date.
            dateFrom = new DateTime(nowDate.Year, System.DateTime.Now.Month, 1);
            dateTo = thisDate;

            // Three cases give the same approve 99 response: no transfer found, a different month,
            // or the same month in a different year.
            if (isTransferalDay)
            {
                // Month and year are tested separately, so March of one year never matches March
                // of another.
                if (checkDate.Month == checkStockCount.DocumentDate.Month)
                {
                    if (checkDate.Year == checkStockCount.DocumentDate.Year)
                    {
                        Material blankStockCountMaterial = new Material();
                        blankStockCountMaterial.DocumentTypeID = (int)StockCountType.Weekly;
                        blankStockCountMaterial.DocumentTypeIdStr = "31,32";

                        // เคยเปิดเอกสารเก่าค้างไว้ ต้องให้เด้งกลับไปเปิดเอกสารเดิม
                        if (checkStockCount.DocumentId != 0)
                        {
                            // Recalculation is skipped when a working stock document exists for
                            // the operation date, so stored figures are shown as they are.
                            if (!isStockDocumentWorking)
                            {
                                RecalculateStockCount(invId, checkStockCount.DocumentId, staffId, thisDate);
                            }

                            List<Material> materialHistoryDetailList = new List<Material>();
                            // The lines are read after any recalculation, so they carry refreshed
                            // summaries.
                            materialHistoryDetailList = blankStockCountMaterial.MaterialWeeklyList(dbUtil, conn, invId, checkStockCount.DocumentId);
                            GenerateXMLData(materialHistoryDetailList, blankStockCountMaterial.Remark, checkStockCount.DocumentId, checkStockCount.DocumentStatus);
                        }
                        // ยังไม่มีเอกสารของเดิม ให้เปิดเอกสารใหม่ได้เลย
                        else
                        {
                            // No document yet: fresh data is built so SaveStockCountMaterial can
                            // create one from it.
                            GetWeeklyStockCountColumn();
                            GetWeeklyStockData(dateFrom, dateTo);

                            // With no material rows nothing is saved and an empty result with
                            // found false is returned.
                            if (dtStockCountData.Rows.Count > 0)
                            {
                                if (SaveStockCountMaterial())
                                {
                                    // Runs the whole method again after a successful save so that
                                    // its checks are evaluated with the new document stored; a
                                    // failed save has already written its error.
                                    LoadData();
                                }
                            }
                            else
                            {
                                // found is false here because the data table is empty.
                                GenerateXMLData();
                            }
                        }
                    }
                    else
                    {
                        Response.Clear();
                        Response.ContentType = "application/json";
                        Response.Write("{\"approve\":\"99\", \"mesg\":\"" + "คุณต้องทำการยกยอดของเดือนที่แล้วก่อนจึงจะสามารถทำการนับสต๊อกของเดือนนี้ได้" + "\"}");
                    }
                }
                else
                {
                    Response.Clear();
                    Response.ContentType = "application/json";
                    Response.Write("{\"approve\":\"99\", \"mesg\":\"" + "คุณต้องทำการยกยอดของเดือนที่แล้วก่อนจึงจะสามารถทำการนับสต๊อกของเดือนนี้ได้" + "\"}");
                }
            }
            else
            {
                Response.Clear();
                Response.ContentType = "application/json";
                Response.Write("{\"approve\":\"99\", \"mesg\":\"" + "คุณต้องทำการยกยอดของเดือนที่แล้วก่อนจึงจะสามารถทำการนับสต๊อกของเดือนนี้ได้" + "\"}");
            }
        }
        // ถ้าตรวจสอบแล้วไม่ใช่วันที่ที่ต้องนับสต๊อก ให้ใส่ค่าตัวแปรเป็น 0 แล้วไม่ต้องเปิดเอกสาร
        else
        {
            Response.Clear();
            Response.ContentType = "application/json";
            // weeklyCount 0 tells the client this is not a weekly counting day.
            Response.Write("{\"weeklyCount\":0}");
        }
    }

    protected void CancelDocument()
    {
        // Cancels one weekly document for the staff member given in the request.
        int invId = int.Parse(Request.Params.Get("invId"));
        int staffId = int.Parse(Request.Params.Get("StaffID"));
        int documentId = int.Parse(Request.Params.Get("documentId"));

        CancelDocument cancelDocument = new CancelDocument(documentId, invId, (int)StockCountType.Weekly, staffId);

        StringBuilder sb = new StringBuilder();
        sb.Append("{");
        // On success the object gets cancel 1 and a message; on failure the response is just an
        // empty JSON object.
        if (cancelDocument.CancelStockCountDocument(dbUtil, conn))
        {
            sb.Append("\"cancel\":\"1\", \"msg\":\"ยกเลิกการนับสต๊อกเรียบร้อย...\"");
        }
        sb.Append("}");

        Response.Clear();
        Response.ContentType = "application/json";
        Response.Write(sb.ToString());
    }

    protected void GetWeeklyStockCountColumn()
    {
        // Must run before GetWeeklyStockData, which needs this table.
        dtStockCountColumn = StockCardModule.StockCountColumn(dbUtil, conn);
    }
    protected void GetWeeklyStockData(DateTime dateFrom, DateTime dateTo)
    {
        // invId is read from the request here, so every caller depends on that parameter too.
        int invId = int.Parse(Request.Params.Get("invId"));

        // The fixed numeric and string arguments are passed unchanged on every call.
        dtStockCountData = StockCardModule.WeeklyStockCountViewDetail(dbUtil, conn, dtStockCountColumn, invId, dateFrom, dateTo, 1, 1, 1, 1, "1");
    }

    protected void GenerateXMLData()
    {
        // Renders dtStockCountData as unsaved rows: each count starts equal to its summary and the
        // document id is 0.
        StringBuilder sb = new StringBuilder();

        sb.Append("{");
        // total and records are sent as empty strings in this variant.
        sb.Append("\"page\":\"1\",\"total\":\"\",\"records\":\"\",");
        if (dtStockCountData.Rows.Count > 0)
        {
            sb.Append("\"rows\":[");
            for (int i = 0; i <= dtStockCountData.Rows.Count - 1; i++)
            {
                decimal summaryInStockCountUnit = 0;
                string strSummaryInStockCountUnit = "";
                // Summary before conversion is shown as unitSmallAmount; the converted value
                // becomes summary, mcountremain and mcountamount.
                decimal summaryInSmallUnit = Convert.ToDecimal(dtStockCountData.Rows[i]["Summary"]);
                summaryInStockCountUnit = StockCardModule.ConvertMaterialAmountInStockCountToStockCountUnit(dtStockCountData, i, "Summary");
                strSummaryInStockCountUnit = summaryInStockCountUnit.ToString(formatClass.MaterialQtyFormat, culture);

                sb.Append("{");
                sb.Append("\"id\":\"" + (i + 1) + "\",");
                // Double quotes would end the JSON string early, so they are removed along with
                // single quotes and tabs.
                sb.Append("\"mcode\": \"" + dtStockCountData.Rows[i]["MaterialCode"].ToString().
                                            Replace("\"", string.Empty).Replace("'", string.Empty).Replace("\t", string.Empty).Trim()
                                            + "\",");
                sb.Append("\"mname\":\"" + dtStockCountData.Rows[i]["MaterialName"].ToString().
                                        Replace("\"", string.Empty).Replace("'", string.Empty).Replace("\t", string.Empty).Trim()
                                        + "\",");
                sb.Append("\"summary\":\"" + summaryInStockCountUnit.ToString(formatClass.MaterialQtyFormat, culture) + "\",");               
                sb.Append("\"unitSmallAmount\":\"" + summaryInSmallUnit.ToString(formatClass.MaterialQtyFormat, culture) + "\",");
                sb.Append("\"mcountremain\":\"" + strSummaryInStockCountUnit + "\",");
                sb.Append("\"mcountamount\":\"" + strSummaryInStockCountUnit + "\",");
                sb.Append("\"mdiffdisplay\":\"\",");
                sb.Append("\"mdiff\":\"\",");
                sb.Append("\"munit\":\"" + dtStockCountData.Rows[i]["StockCountUnitName"].ToString().
                                            Replace("\"", string.Empty).Replace("'", string.Empty).Replace("\t", string.Empty).Trim()
                                            + "\",");
                sb.Append("\"mcostperunit\":\"\",");
                sb.Append("\"mtotalcost\":\"\",");
                sb.Append("\"mid\":\"" + dtStockCountData.Rows[i]["MaterialID"].ToString() + "\",");
                sb.Append("\"munitlargeid\":\"" + dtStockCountData.Rows[i]["UnitLargeID"].ToString() + "\",");
                sb.Append("\"countunitid\":\"" + dtStockCountData.Rows[i]["UnitSmallID"].ToString() + "\",");
                // Every row is marked status 0 and document 0 because nothing has been saved yet.
                sb.Append("\"documentStatus\":\"0\",\"documentId\": 0");
                sb.Append("}");

                // A comma goes after every row but the last; with 3 rows, commas follow rows 1 and
                // 2.
                if (i < dtStockCountData.Rows.Count - 1)
                {
                    sb.Append(",");
                }
            }
            // rows, remark and found true are written only when rows exist.
            sb.Append("],\"remark\":\"\", \"found\":true");
        }
        else
        {
            sb.Append("\"found\":false");
        }

        // The top-level documentStatus and documentId are 0 in both branches.
        sb.Append(",\"documentStatus\":0,\"documentId\":0}");

        Response.Clear();
        Response.ContentType = "application/json";
        Response.Write(sb.ToString());
    }

    protected void GenerateXMLData(List<Material> materialList, string remark, int documentId, int documentStatus)
    {
        // Renders stored document lines, echoing the given remark, document id and status at the
        // top level.
        StringBuilder sb = new StringBuilder();

        sb.Append("{");
        // Unlike the other variant, page, total and records are numbers, and rows is always
        // present, even when empty.
        sb.Append("\"page\":1,\"total\":0,\"records\":0,");

        sb.Append("\"rows\":[");
        if (materialList.Count > 0)
        {
            for (int i = 0; i < materialList.Count; i++)
            {
                decimal materialAmount = materialList[i].MaterialAmount;
                string countAmount = materialAmount.ToString(formatClass.MaterialQtyFormat, culture);
                decimal diffAmount = materialList[i].DiffAmount;
                string diffDisplay = diffAmount.ToString(formatClass.MaterialQtyFormat, culture);
                // A count of -1 or less marks a material not yet counted: count and difference are
                // blanked and the small-unit amount is set to 0.
                if (materialList[i].MaterialAmount <= -1)
                {
                    countAmount = "";
                    diffDisplay = "";
                    // This changes the Material in the list passed in, not just its output.
                    materialList[i].UnitSmallAmount = 0;
                }
                else
                {
                    // Positive differences get a "+" prefix, negative ones a span, and zero stays
                    // the plain formatted number.
                    if (materialList[i].DiffAmount > 0)
                    {
                        diffDisplay = "+" + diffAmount.ToString(formatClass.MaterialQtyFormat, culture);
                    }
                    else if (materialList[i].DiffAmount < 0)
                    {
                        diffDisplay = "<span>" + diffAmount.ToString(formatClass.MaterialQtyFormat, culture) + "</span>";
                    }
                }

                sb.Append("{");
                sb.Append("\"id\":" + (i + 1) + ",");
                sb.Append("\"mcode\": \"" + materialList[i].MaterialCode.
                                            Replace("\"", string.Empty).Replace("'", string.Empty).Replace("\t", string.Empty).Trim()
                                            + "\",");
                sb.Append("\"mname\":\"" + materialList[i].MaterialName.
                                            Replace("\"", string.Empty).Replace("'", string.Empty).Replace("\t", string.Empty).Trim()
                                            + "\",");
                sb.Append("\"summary\":\"" + materialList[i].MaterialCurrAmount.ToString(formatClass.MaterialQtyFormat, 
                            culture) + "\",");
                sb.Append("\"unitSmallAmount\":\"" + materialList[i].UnitSmallAmount.ToString(formatClass.MaterialQtyFormat,
                            culture) + "\",");
                sb.Append("\"mcountremain\":\"" + materialList[i].MaterialCurrAmount.ToString(
                                            formatClass.MaterialQtyFormat, culture) + "\",");
                sb.Append("\"mcountamount\":\"" + countAmount + "\",");
                sb.Append("\"mdiffdisplay\":\"" + diffDisplay + "\",");
                // mdiff always holds the plain formatted difference, even when the display value
                // was blanked above.
                sb.Append("\"mdiff\":\"" + materialList[i].DiffAmount.ToString(formatClass.MaterialQtyFormat, culture) + "\",");
                sb.Append("\"munit\":\"" + materialList[i].MaterialUnitName.
                                            Replace("\"", string.Empty).Replace("'", string.Empty).Replace("\t", string.Empty).Trim()
                                            + "\",");
                sb.Append("\"mcostperunit\":\"\",");
                sb.Append("\"mtotalcost\":\"\",");
                sb.Append("\"mid\":\"" + materialList[i].MaterialId.ToString() + "\",");
                sb.Append("\"munitlargeid\":\"" + materialList[i].MaterialUnitLargeId.ToString() + "\",");
                sb.Append("\"countunitid\":\"" + materialList[i].MaterialUnitSmallId.ToString() + "\",");
                // Per-row status and id come from each Material, while the top-level pair below
                // comes from the parameters.
                sb.Append("\"documentStatus\":" + materialList[i].DocumentStatus + ", ");
                sb.Append("\"documentId\":" + materialList[i].DocumentId);
                sb.Append("}");

                if (i < materialList.Count - 1)
                {
                    sb.Append(",");
                }
            }
        }
        sb.Append("],");
        // A null remark is treated as empty so the Replace chain below does not throw.
        if (remark == null) remark = "";
        // Newlines are stripped here as well, since a raw newline inside a JSON string is not
        // valid.
        sb.Append("\"remark\":\"" + remark.Replace("\"", string.Empty).Replace("'", string.Empty).Replace("\t", string.Empty).Replace("\n", string.Empty).Trim()
                + "\", \"found\":true," +
                "\"documentStatus\":" + documentStatus + "," +
                "\"documentId\":" + documentId);

        sb.Append("}");

        Response.Clear();
        Response.ContentType = "application/json";
        Response.Write(sb.ToString());
    }
    protected void GenerateHistoryXMLData(List<StockCountHistory> stockCountHistoryList)
    {
        // Renders the history list as rows; an empty list gives an empty rows array.
        StringBuilder sb = new StringBuilder();
        sb.Append("{");
        sb.Append("\"page\":\"1\",\"total\":\"1\",\"records\":\"\",");
        sb.Append("\"rows\":[");
        if (stockCountHistoryList.Count >= 0)
        {
            string status = "";

            for (int i = 0; i <= stockCountHistoryList.Count - 1; i++)
            {
                // Maps the three known statuses to their codes; any other status keeps the code
                // from the previous row, or empty for the first row.
                if (stockCountHistoryList[i].DocumentStatus == (int)DocumentStatus.Reserve)//1
                    status = "1";
                else if (stockCountHistoryList[i].DocumentStatus == (int)DocumentStatus.Approve)//2
                    status = "2";
                else if (stockCountHistoryList[i].DocumentStatus == (int)DocumentStatus.System)//99
                    status = "99";

                string displayApproveDate;
                // DateTime.MinValue marks a document never approved, shown as "-".
                if (stockCountHistoryList[i].ApproveDate > DateTime.MinValue)
                {
                    displayApproveDate = stockCountHistoryList[i].ApproveDate.ToString(formatClass.FullDateTimeFormat, culture);                    
                }
                else
                {
                    displayApproveDate = "-";
                }

                sb.Append("{");
                sb.Append("\"id\" : \"" + (i + 1).ToString() + "\",");
                sb.Append("\"countdate\": \"" + stockCountHistoryList[i].DocumentDate.ToString(formatClass.FullDateFormat, culture) + "\",");
                sb.Append("\"updateDate\": \"" + displayApproveDate + "\",");
                // Code, first and last name are joined with spaces and then cleaned; trimming
                // removes edge spaces left by empty parts.
                sb.Append("\"staffname\":\"" + (stockCountHistoryList[i].StaffCode + " "
                                            + stockCountHistoryList[i].StaffFirstName + " "
                                            + stockCountHistoryList[i].StaffLastName)
                            .Replace("\"", string.Empty).Replace("'", string.Empty).Replace("\t", string.Empty).Trim() + "\",");
                sb.Append("\"approveStaffName\":\"" + (stockCountHistoryList[i].ApproveStaffCode + " "
                                            + stockCountHistoryList[i].ApproveStaffFirstName + " "
                                            + stockCountHistoryList[i].ApproveStaffLastName)
                            .Replace("\"", string.Empty).Replace("'", string.Empty).Replace("\t", string.Empty).Trim() + "\",");
                sb.Append("\"status\":\"" + status + "\",");
                sb.Append("\"documentId\":\"" + stockCountHistoryList[i].DocumentId.ToString() + "\",");
                sb.Append("\"inv\":\"" + stockCountHistoryList[i].ShopId.ToString() + "\",");
                sb.Append("\"documentStatus\":\"" + status + "\",");
                // ToShortDateString uses the server's current culture, not the language culture
                // used for countdate.
                sb.Append("\"stock_date_hide\":\"" + stockCountHistoryList[i].DocumentDate.ToShortDateString() + "\",");

                // Remark is cleaned like the document remark; a null Remark here would throw.
                sb.Append("\"remark\":\"" + stockCountHistoryList[i].Remark.Replace("\"", string.Empty).Replace("'", string.Empty).Replace("\t", string.Empty).Replace("\n", string.Empty).Trim() + "\"");
                
                sb.Append("}");

                if (i < stockCountHistoryList.Count - 1)
                {
                    sb.Append(",");
                }
            }
        }
        // The closing bracket and brace are written after the loop, so an empty list still yields
        // a valid object.
        sb.Append("]");
        sb.Append("}");

        Response.Clear();
        Response.ContentType = "application/json";
        Response.Write(sb.ToString());
    }
}
