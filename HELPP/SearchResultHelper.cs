/*
 * Searches the help tree for a term and fills a single reused result collection. Search clears the
 * collection, then walks the tree top-down and adds one excerpt for each item whose plain text
 * contains the term. It then blanks repeated category names and shows a separator on the result
 * just before each new category.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace HELPP
{
    internal class SearchResultHelper
    {
        private static SearchResultHelper _inst;

        private HelpParser _parser = HelpParser.Inst;
        /// <summary>
        /// Every Search call returns this same instance, so views bound to it see it cleared and
        /// refilled.
        /// </summary>
        private ObservableCollection<SearchResult> _results;
        private const int MaxLength = 60;

        public static SearchResultHelper Inst => _inst ?? (_inst = new SearchResultHelper());

        public ObservableCollection<SearchResult> Results
        {
            get => _results ?? (_results = new ObservableCollection<SearchResult>());
        }

        public ObservableCollection<SearchResult> Search(TreeViewItem node, string emphasis)
        {
            Results.Clear();
            RecursiveSearch(node, emphasis.Replace("\r\n", ""));

            // Only the first result of each category keeps its name. Later ones get an empty
            // Category, even when they aren't adjacent: Setup, Setup, Network becomes Setup, "",
            // Network.
            var dict = new Dictionary<string, int>();
            foreach (var result in Results)
            {
                if (dict.ContainsKey(result.Category))
                    result.Category = "";
                else
                    dict.Add(result.Category, 1);
            }

            // A result shows its separator when the next one starts a new category. In the example
            // above, only the second result's line is visible, and the last result never gets one.
            for (var i = 0; i < Results.Count - 1; i++)
            {
                if (string.IsNullOrEmpty(Results[i + 1].Category))
                    continue;
                Results[i].SeparatedLine = Visibility.Visible;
            }

            return Results;
        }

        private void RecursiveSearch(TreeViewItem node, string emphasis)
        {
            // An item is checked before its children, so results follow tree order.
            if (node == null)
                return;

            TryFindString(node, emphasis);
            foreach (TreeViewItem item in node.Items)
                RecursiveSearch(item, emphasis);
        }

        private void TryFindString(TreeViewItem item, string emphasis)
        {
            if (!(item.DataContext is HelpItem helpItem) || string.IsNullOrEmpty(helpItem.InnerText))
                return;

            // An empty term matches at index 0, so it yields a result for every item that has
            // text.
            var i = helpItem.InnerText.IndexOf(emphasis, System.StringComparison.CurrentCultureIgnoreCase);
            if (i == -1)
                return;

            // The excerpt starts up to 30 characters before the match and runs MaxLength plus the
            // term's length from that start, clipped to the text's end. A 5-letter match at index
            // 100 in 300 characters gives characters 70 to 135.
            var left = 30;
            var start = i - left;
            if (start < 0)
            {
                start = 0;
            }

            var right = start + MaxLength + emphasis.Length;
            if (right > helpItem.InnerText.Length)
                right = helpItem.InnerText.Length;

            Results.Add(new SearchResult
            {
                Key = helpItem.PageKey,
                Category = _parser.GetCategory(item),
                Breadcrumbs = _parser.GetBreadcrumbs(item),
                Contents = helpItem.InnerText.Substring(start, right - start),
                Emphasis = emphasis,
                SeparatedLine = Visibility.Collapsed
            });
        }
    }
}
