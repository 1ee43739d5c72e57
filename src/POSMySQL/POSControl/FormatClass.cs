/*
 * Culture, date and quantity format strings for a language, filled by UtilityFunction.FormatParam.
 */
namespace POSMySQL.POSControl
{
    public class FormatClass
    {
        public string CultureString { get; set; }
        public string FullDateFormat { get; set; }
        public string FullDateTimeFormat { get; set; }
        public string MaterialQtyFormat { get; set; }
    }
}
