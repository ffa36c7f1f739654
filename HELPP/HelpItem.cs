/*
 * Per-node data a help tree item carries as its DataContext, filled by HelpParser.
 */
namespace HELPP
{
    internal class HelpItem
    {
        public string PageKey { get; set; }
        public string Ver { get; set; }
        public bool IsUpdatable { get; set; }
        public string InnerText { get; set; }
        public string InnerXml { get; set; }
    }
}
