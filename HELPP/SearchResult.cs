/*
 * One search hit for display: page key, category, breadcrumbs, a text excerpt, the searched term
 * and the visibility of its separator line.
 */
using System.Windows;

namespace HELPP
{
    internal class SearchResult
    {
        public string Key { get; set; }
        public string Category { get; set; }
        public string Breadcrumbs { get; set; }
        public string Contents { get; set; }
        public string Emphasis { get; set; }
        public Visibility SeparatedLine { get; set; }
        public string Search { get; set; }
        public bool IsDrawn { get; set; }
    }
}
