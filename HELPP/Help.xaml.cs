/*
 * Runs the help view: a category tree, a content pane that builds each selected page from its
 * stored XAML, and a search box whose matches appear in a popup list. Each selection change in the
 * search box queues Search at Render priority. Search queries SearchResultHelper from the tree
 * root and fills lbResult. Enter, a click on a result or a page link calls SelectNode, which
 * selects and expands the matching tree item and clears the search; the tree's selection change
 * then loads the page with the search text set as Emphasis. _isShown and _previousItem record
 * whether an updatable page has been seen, so its version is saved and the tree reloaded when the
 * user leaves it. _toast and _isGlobalToastExists together set svContents' height. The tree stays
 * empty until DriveListScanNotice fills it, and many handlers read tvCategory.Items[0].
 */
using static CLI.UIMPW;
using MagRes;
using MagRes.Themes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Xml;

namespace HELPP
{
    public partial class Help : MagUserControlBase, IMagCommon
    {
        /// <summary>
        /// Shared parser that builds the tree root items and reports HasAnyUpdate.
        /// </summary>
        HelpParser _parser = HelpParser.Inst;
        /// <summary>
        /// Shared version store; a seen updatable page's version is written here and saved to file.
        /// </summary>
        VersionManager _verMgr = VersionManager.Inst;

        /// <summary>
        /// Format string for the single placeholder result; the search text fills its {0}.
        /// </summary>
        string _noSearchResult;
        /// <summary>
        /// Text used by the last Search call; a new query runs only when the box text differs from
        /// it.
        /// </summary>
        string _prevText = "";
        /// <summary>
        /// Last key pressed in the search box, kept even while the popup is closed, so
        /// tbSearch_OnSelectionChanged can tell a Right-key selection.
        /// </summary>
        Key _key;
        
        /// <summary>
        /// Range in pixels that the custom caret's Canvas.Left is clamped to.
        /// </summary>
        const double MinimumWidth = 40, MaximumWidth = 300;
        /// <summary>
        /// CaretIndex seen at the previous selection change; an unchanged index after Right with
        /// text selected means the selection grew to the right.
        /// </summary>
        int _prevIndex = 0;
        /// <summary>
        /// False after keyboard or wheel navigation, so the first mouse move only sets it and does
        /// not select the item under the pointer.
        /// </summary>
        bool _mouseMoved = false;

        /// <summary>
        /// Set once the svResult scroll-bar parts have handlers, so later layout passes do not
        /// attach them again.
        /// </summary>
        bool _isRegistered = false;

        /// <summary>
        /// Item matched by the latest SelectNode pass; cleared before each pass so a miss leaves
        /// nothing to focus.
        /// </summary>
        TreeViewItem _selectedItem = null;

        /// <summary>
        /// Fixed step in pixels per wheel notch in the results list, whatever e.Delta is.
        /// </summary>
        double _delta = 50;
        /// <summary>
        /// Smallest vertical change that makes svResult_ScrollChanged force-draw result texts;
        /// upward scrolls have a negative change and never reach it.
        /// </summary>
        double _threshold = 100;

        /// <summary>
        /// Tree item whose page was loaded last; read when leaving the page to save its version,
        /// and by ShowView to rebuild the content.
        /// </summary>
        TreeViewItem _previousItem = null;

        // for Sticky Note Banner
        const double _margin = -30;

        /// <summary>
        /// True once an updatable page counts as seen: it has no content, it was scrolled to the
        /// bottom, or its banner was closed. CheckUpdatableAndReloadHelpTree consumes and clears
        /// it.
        /// </summary>
        bool _isShown = false;
        /// <summary>
        /// Banner for the GDPR page; null or IsClosed means none is showing.
        /// </summary>
        ToastPopup _toast = null;
        /// <summary>
        /// Scroll viewer inside the search popup. It is fetched in popup_OnLayoutUpdated as visual
        /// child 1 of popup.Child and stays null until then.
        /// </summary>
        MagScrollViewer _scrollViewer = null;
        /// <summary>
        /// True while a blocking operation's global toast is up.
        /// </summary>
        bool _isGlobalToastExists = false;

        /// <summary>
        /// Content heights: 450 with no banner, 450-72=378 with the global toast, 450-82=368 with
        /// the GDPR banner, and 450-82-72=296 with both.
        /// </summary>
        const double _defaultScrollHeight = 450;
        const double _toastHeight_GDPR = 82;
        const double _toastHeight_Global = 72;
        const double _scrollHeight_GDPR = 368;
        const double _scrollHeight_Global = 378;
        const double _scrollHeight_Both = 296;

        /// <summary>
        /// Only its GDPRPageKey is used, to tell whether the current page gets the banner.
        /// </summary>
        GDPR gdpr = GDPR.Inst;
        /// <summary>
        /// Turns page XAML into bytes for XamlReader.Load.
        /// </summary>
        UTF8Encoding _encoder = new UTF8Encoding();

        /// <summary>
        /// Search text captured when a page loads. svContents_LayoutUpdated uses it once to scroll
        /// to the first match, then clears it.
        /// </summary>
        string _searchedText = "";
        /// <summary>
        /// Offset last handled by popup_OnLayoutUpdated; -1 makes the next pass run, and Search
        /// resets it for each new query.
        /// </summary>
        double _prevOffset = -1.0;

        /// <summary>
        /// Sets only the localized static text; the tree and its content arrive later through
        /// DriveListScanNotice.
        /// </summary>
        public Help()
        {
            InitializeComponent();
            txtTitle.Text = ResourceManager.GetString("IDS_HELP_TITLE");
            txtDesc.Text = ResourceManager.GetString("IDS_HELP_DESC");

            txtCopyright.Text = ResourceManager.GetString("IDS_COPYRIGHT_QUAVILOR_PART");

            txtSearchEmpty.Text = ResourceManager.GetString("IDS_HELP_SEARCH");

            _noSearchResult = ResourceManager.GetString("IDS_HELP_NO_RESULT_SEARCH");
        }

        #region LoadedEvent

        private void Help_OnLoaded(object sender, RoutedEventArgs e)
        {
            Window window = Window.GetWindow(this);
            // With no host window, none of the window handlers below are attached.
            if (window == null)
            {
                return;
            }

            // Search results are drawn lazily as the popup lays out; see popup_OnLayoutUpdated.
            popup.Child.LayoutUpdated += popup_OnLayoutUpdated;

            // A WPF popup does not follow its owner window when the window moves; moving
            // HorizontalOffset by one pixel and back makes it recompute its position.
            window.LocationChanged += delegate
            {
                if (!popup.IsOpen) { return; }

                double offset = popup.HorizontalOffset;

                popup.HorizontalOffset = offset + 1;
                popup.HorizontalOffset = offset;
            };

            // The popup reopens on activation only while the search box has text, and it closes on
            // deactivation.
            window.Activated += delegate
            {
                if (tbSearch.Text.Length > 0)
                {
                    popup.IsOpen = true;
                }
            };

            window.Deactivated += delegate
            {
                popup.IsOpen = false;
            };

            // Minimizing closes the popup; restoring reopens it only while the box has text.
            window.StateChanged += delegate
            {
                if(window.WindowState == WindowState.Minimized)
                {
                    if (popup.IsOpen)
                    {
                        popup.IsOpen = false;
                    }
                }
                else if (tbSearch.Text.Length > 0 && !popup.IsOpen)
                {
                    popup.IsOpen = true;
                }
            };

            // Makes each MagHelpText in the category layout render again once the control has
            // loaded.
            foreach (var item in FindVisualChildren<MagHelpText>(layoutCategory))
            {
                item.InvalidateVisual();
            }
        }

        private void btnClear_OnClick(object sender, RoutedEventArgs e)
        {
            // The empty text closes the popup and shows the placeholder in tbSearch_OnTextChanged.
            tbSearch.Text = "";
            tbSearch.Focus();
        }

        #endregion LoadedEvent

        #region Search

        /// <summary>
        /// Only the placeholder and the popup are toggled here. The query runs later in Search, so
        /// selecting index 0 here acts on the previous result list.
        /// </summary>
        private void tbSearch_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbSearch.Text.Length == 0)
            {
                txtSearchEmpty.Visibility = Visibility.Visible;
                popup.IsOpen = false;
            }
            else
            {
                txtSearchEmpty.Visibility = Visibility.Hidden;
                popup.IsOpen = true;

                if (lbResult.Items.Count > 0)
                {
                    lbResult.SelectedIndex = 0;
                    lbResult.ScrollIntoView(lbResult.SelectedItem);
                }
            }
        }

        private void tbSearch_OnGotFocus(object sender, RoutedEventArgs e)
        {
            // The visible caret is a Border named Caret in the TextBox template, shown while the
            // box has focus.
            if (tbSearch.Template.FindName("Caret", tbSearch) is Border caret)
            {
                caret.Visibility = Visibility.Visible;
            }

            if (tbSearch.Text.Length > 0)
            {
                popup.IsOpen = true;
            }
        }

        private void tbSearch_OnLostFocus(object sender, RoutedEventArgs e)
        {
            // Losing focus hides the caret and closes the popup; the scroll-bar handlers return
            // focus to keep the popup up.
            HideCaret();
            popup.IsOpen = false;
        }

        private void HideCaret()
        {
            if (tbSearch.Template.FindName("Caret", tbSearch) is Border caret)
            {
                caret.Visibility = Visibility.Collapsed;
            }
        }

        private void tbSearch_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Stored before the popup check, so the selection handler sees every key.
            _key = e.Key;

            if (!popup.IsOpen)
            {
                return;
            }

            switch (_key)
            {
                case Key.Up:
                    // Resets mouse tracking, so a pointer resting over a row does not take back
                    // the keyboard selection on its next move.
                    _mouseMoved = false;
                    ResultItemMoveUp();
                    break;

                case Key.Down:
                    _mouseMoved = false;
                    ResultItemMoveDown();
                    break;

                case Key.Enter:
                    // The placeholder result carries no Key of its own.
                    MoveToSelectedItem(lbResult.SelectedItem as SearchResult);
                    break;

                case Key.Escape:
                    // Emptying the text closes the popup through tbSearch_OnTextChanged.
                    tbSearch.Text = "";
                    break;
            }
        }

        private void tbSearch_OnSelectionChanged(object sender, RoutedEventArgs e)
        {
            if (tbSearch.Template.FindName("Caret", tbSearch) is Border caret)
            {
                int index = tbSearch.CaretIndex;

                // Example: caret index 3 with a selection of length 2 after Right places the caret
                // at index 5, the end of the selection.
                if (_key == Key.Right && _prevIndex == tbSearch.CaretIndex && tbSearch.SelectionLength > 0)
                {
                    index += tbSearch.SelectionLength;
                }

                // caret 이동시킴
                Point pos = tbSearch.GetRectFromCharacterIndex(index).Location;

                // GetRectFromCharacterIndex can return an empty rect with infinite coordinates
                // before layout; the caret then stays where it was.
                if (!double.IsInfinity(pos.X))
                {
                    // Example: an x of 320 is drawn at 300, and an x of 12 is drawn at 40.
                    if (pos.X > MaximumWidth) { pos.X = MaximumWidth; }
                    if (pos.X < MinimumWidth) { pos.X = MinimumWidth; }

                    Canvas.SetLeft(caret, pos.X);
                }

                _prevIndex = tbSearch.CaretIndex;
                // The caret is hidden while any text is selected.
                caret.Visibility = tbSearch.SelectionLength > 0 ? Visibility.Collapsed : Visibility.Visible;

                // Every selection change, including caret moves, queues a Search after the edit
                // has been processed; Search skips unchanged text.
                Dispatcher?.BeginInvoke(DispatcherPriority.Render, new Action(delegate
                {
                    Search();
                }));
            }
        }

        private void Search()
        {
            if (!string.IsNullOrEmpty(tbSearch.Text))
            {
                if (tbSearch.Text != _prevText) // 현재 검색어가 이전 검색어와 다른가
                {
                    // A new query sets the offset back to -1, so the popup's next layout pass
                    // draws the visible results.
                    _prevOffset = -1.0;

                    ObservableCollection<SearchResult> resultList = SearchResultHelper.Inst.Search(tvCategory.Items[0] as TreeViewItem, tbSearch.Text);

                    // With no match, the list holds one placeholder entry: the formatted message
                    // with its separator hidden. Nothing is selected.
                    if (resultList.Count == 0)
                    {
                        ObservableCollection<SearchResult> list = new ObservableCollection<SearchResult>
                        {
                            new SearchResult
                            {
                                Search = string.Format(this._noSearchResult, tbSearch.Text),
                                SeparatedLine = Visibility.Collapsed
                            }
                        };
                        lbResult.ItemsSource = list;
                    }
                    else
                    {
                        lbResult.ItemsSource = resultList;

                        lbResult.SelectedIndex = 0;
                    }
                }
            }

            // This runs even for unchanged or empty text, so each caret move scrolls the popup
            // list back to the top.
            _scrollViewer?.ScrollToVerticalOffset(0);

            _prevText = tbSearch.Text;
        }

        private void svResult_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            _mouseMoved = false;

            if (_scrollViewer == null) { return; }

            double pos;
            // Example with a step of 50: offset 120 scrolled up goes to 70, and offset 30 goes to
            // 0. Scrolling down stops at ScrollableHeight.
            if (e.Delta > 0)
            {
                // up
                pos = _scrollViewer.VerticalOffset - _delta;
                if (pos < 0) { pos = 0; }
                _scrollViewer.ScrollToVerticalOffset(pos);
            }
            else
            {
                // down
                pos = _scrollViewer.VerticalOffset + _delta;
                if (pos > _scrollViewer.ScrollableHeight) { pos = _scrollViewer.ScrollableHeight; }
                _scrollViewer.ScrollToVerticalOffset(pos);
            }
        }

        private void svResult_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Only downward jumps of 100 pixels or more get here; smaller moves leave drawing to
            // popup_OnLayoutUpdated.
            if (e.VerticalChange < _threshold || _scrollViewer == null) { return; }

            // lbResult의 의존형객체중 MagSearchText 찾아서 강제로 ready 상태로 만듦, 사용자가 휠을 빨리 돌려도
            for (int i = 0; i < lbResult.Items.Count; i++)
            {
                // Items with no generated container give null, and FindVisualChildren yields
                // nothing for null.
                UIElement item = lbResult.ItemContainerGenerator.ContainerFromIndex(i) as UIElement;
                foreach (var hyperText in FindVisualChildren<MagSearchText>(item))
                {
                    if (!hyperText.Drawn && !hyperText.Ready)
                    {
                        hyperText.Ready = true;
                        hyperText.InvalidateVisual();
                    }
                }
            }
        }

        private void ResultItemMoveUp()
        {
            // Selection stays at index 0; it does not wrap.
            if (lbResult.SelectedIndex > 0)
            {
                lbResult.SelectedIndex -= 1;
            }

            lbResult.ScrollIntoView(lbResult.SelectedItem);
        }

        private void ResultItemMoveDown()
        {
            // Selection stays on the last item; it does not wrap.
            if (lbResult.SelectedIndex < lbResult.Items.Count - 1)
            {
                lbResult.SelectedIndex += 1;
            }

            lbResult.ScrollIntoView(lbResult.SelectedItem);
        }

        /// <summary>
        /// Hooks the named parts of the vertical scroll-bar template once. If any part is missing,
        /// the method returns with _isRegistered still false, so the next layout pass tries again.
        /// </summary>
        private void svResult_OnLayoutUpdated(object sender, EventArgs e)
        {
            if (!_isRegistered)
            {
                if (svResult.Template.FindName("PART_VerticalScrollBar", svResult) is ScrollBar scrollBar)
                {
                    Thumb thumb = FindVisualChildByName<Thumb>(scrollBar, "thumb");
                    if (thumb == null) return;

                    RepeatButton btnLineUp = FindVisualChildByName<RepeatButton>(scrollBar, "btnLineUp");
                    if (btnLineUp == null) return;

                    RepeatButton btnLineDown = FindVisualChildByName<RepeatButton>(scrollBar, "btnLineDown");
                    if (btnLineDown == null) return;

                    RepeatButton btnPageUp = FindVisualChildByName<RepeatButton>(scrollBar, "btnPageUp");
                    if (btnPageUp == null) return;

                    RepeatButton btnPageDown = FindVisualChildByName<RepeatButton>(scrollBar, "btnPageDown");
                    if (btnPageDown == null) return;

                    // Dragging the thumb or clicking a page button gives focus back to the search
                    // box, because losing focus closes the popup.
                    thumb.DragCompleted += delegate
                    {
                        tbSearch.Focus();
                    };

                    // The line buttons move the selection by one result rather than scroll by a
                    // line.
                    btnLineUp.Click += delegate
                    {
                        ResultItemMoveUp();
                    };

                    btnLineDown.Click += delegate
                    {
                        ResultItemMoveDown();
                    };

                    btnPageUp.Click += delegate
                    {
                        tbSearch.Focus();
                    };

                    btnPageDown.Click += delegate
                    {
                        tbSearch.Focus();
                    };

                    _isRegistered = true;
                }
            }
        }

        private void svCategory_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // e.Delta is used as pixels: a notch of +120 scrolls up 120. Setting Handled keeps
            // outer scroll viewers from also scrolling.
            svCategory.ScrollToVerticalOffset(svCategory.VerticalOffset - e.Delta);
            e.Handled = true;
        }

        private void lbResult_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a press on a Rectangle whose DataContext is a SearchResult navigates; presses
            // on other elements fall through.
            Rectangle rect = e.OriginalSource as Rectangle;
            if (rect == null) { return; }

            SearchResult result = rect.DataContext as SearchResult;
            if (result != null)
            {
                MoveToSelectedItem(result);
            }
        }

        private void lbResult_MouseMove(object sender, MouseEventArgs e)
        {
            // The first move after keyboard or wheel navigation is swallowed.
            if (!_mouseMoved)
            {
                _mouseMoved = true;
                return;
            }

            // The handler expects the ListBoxItem as sender; any other sender is ignored.
            ListBoxItem item = sender as ListBoxItem;
            if (item == null) { return; }

            item.IsSelected = true;
        }

        private void MoveToSelectedItem(SearchResult result)
        {
            if (result == null) { return; }

            TreeViewItem rootItem = tvCategory.Items[0] as TreeViewItem;
            // Cleared so that a key with no match leaves nothing to focus.
            _selectedItem = null;
            SelectNode(rootItem, result.Key);

            _selectedItem?.Focus();
        }

        /// <summary>
        /// Depth first: children are searched before each item's own check. Every visited item is
        /// deselected and the item whose PageKey equals key is selected. Its ancestors are expanded
        /// and the search text is cleared, which closes the popup. An item whose context is not a
        /// HelpItem ends the loop for the rest of its siblings. The content scroll is reset at each
        /// level.
        /// </summary>
        private void SelectNode(TreeViewItem node, string key)
        {
            if (node == null) { return; }

            svContents.ScrollToVerticalOffset(0.0);

            foreach (TreeViewItem item in node.Items)
            {
                SelectNode(item, key);

                HelpItem element = item.DataContext as HelpItem;
                if (element == null) { return; }

                item.IsSelected = false;

                if (element.PageKey == key)
                {
                    _selectedItem = item;

                    item.IsSelected = true;

                    ExpandNode(item);

                    tbSearch.Text = "";
                }
            }
        }

        private void ExpandNode(TreeViewItem node)
        {
            TreeViewItem parentNode = node.Parent as TreeViewItem;
            // Stops at an item with no TreeViewItem parent or at the root titled
            // TreeViewRootTitle, so the root keeps its own expansion state.
            if (parentNode == null || parentNode.Header.ToString() == HelpParser.TreeViewRootTitle) { return; }

            parentNode.IsExpanded = true;

            ExpandNode(parentNode);
        }

        #endregion Search

        #region HelpTree

        /// <summary>
        /// Depth-first search for the first T whose Name matches. When no child matches, the last
        /// recursive call returns null, so the method yields null; a node with no children yields
        /// default(T).
        /// </summary>
        private T FindVisualChildByName<T>(DependencyObject parent, string name) where T : FrameworkElement
        {
            T result = default(T);

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);

                result = child as T;
                if (result != null && result.Name == name)
                {
                    break;
                }

                result = FindVisualChildByName<T>(child, name);

                if (result != null)
                {
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Walks the freshly built tree from the parser. Each node's HelpItem replaces the context
        /// of the displayed item with the same PageKey, so the displayed TreeViewItems stay and
        /// only their data changes.
        /// </summary>
        private void UpdateTreeViewItem(TreeViewItem node)
        {
            if (node == null) { return; }

            foreach (TreeViewItem item in node.Items)
            {
                UpdateTreeViewItem(item);

                HelpItem element = item.DataContext as HelpItem;
                if (element == null) { return; }

                // The search always starts from the displayed tree's root, not from node.
                UpdateItemContext(tvCategory.Items[0] as TreeViewItem, element);
            }
        }

        /// <summary>
        /// Depth-first search of the displayed tree for context.PageKey. A match ends the loop at
        /// that level, after the deeper levels have already been searched.
        /// </summary>
        private void UpdateItemContext(TreeViewItem node, HelpItem context)
        {
            if (node == null) { return; }

            foreach (TreeViewItem item in node.Items)
            {
                UpdateItemContext(item, context);

                HelpItem element = item.DataContext as HelpItem;
                if (element == null) { return; }

                if (element.PageKey == context.PageKey)
                {
                    item.DataContext = context;
                    break;
                }
            }
        }

        /// <summary>
        /// Acts only when the last page was marked seen. It stores that page's version under its
        /// PageKey and header and saves the file. It then rebuilds the tree from the parser, copies
        /// the new contexts into the displayed items and refreshes the update indicator.
        /// </summary>
        private void CheckUpdatableAndReloadHelpTree()
        {
            if (_isShown)
            {
                if (_previousItem != null)
                {
                    HelpItem element = _previousItem.DataContext as HelpItem;

                    if (element != null)
                    {
                        // Cleared only when the item has a HelpItem context; otherwise the flag
                        // stays set for the next check.
                        _isShown = false;

                        // The header must be a string here or the cast throws.
                        _verMgr.SetVersion(element.PageKey, (string)_previousItem.Header, element.Ver);
                        _verMgr.SaveVersionFile();

                        TreeViewItem helpRoot = _parser.GetHelpRootItem(false);
                        UpdateTreeViewItem(helpRoot);

                        ShowHelpUpdateIndicator(_parser.HasAnyUpdate);
                    }

                }
            }
        }

        private void tvCategory_OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Must run before _previousItem is overwritten below, so the version saved belongs to
            // the page being left.
            CheckUpdatableAndReloadHelpTree();

            layoutContents.Children.Clear();
            // A page that needed no scrolling left its scroll handler waiting; it ends with the page.
            svContents.LayoutUpdated -= svContents_LayoutUpdated;
            // Closes the previous page's banner and restores the height for the current toast
            // state.
            CloseToast();

            svContents.ScrollToVerticalOffset(0.0);

            TreeViewItem newValue = e.NewValue as TreeViewItem;
            HelpItem element = newValue?.DataContext as HelpItem;

            // A selection without a HelpItem context leaves the pane empty and _previousItem
            // unchanged.
            if (element == null) { return; }

            _previousItem = newValue;
            // An updatable page with no content counts as seen at once.
            if (string.IsNullOrEmpty(element.InnerXml))
            {
                if (element.IsUpdatable)
                {
                    _isShown = true;
                }

                return;
            }

            // Copies the current search text into each MagHelpText as Emphasis before parsing.
            string xaml = GetContents(element.InnerXml);

            // The parsed root is shown only if it is a UIElement.
            if (System.Windows.Markup.XamlReader.Load(new MemoryStream(_encoder.GetBytes(xaml))) is UIElement uiElement)
            {
                layoutContents.Children.Add(uiElement);
                HookHyperTexts();

                // The GDPR banner waits for the page's first layout; see
                // LayoutContents_LayoutUpdated.
                if (element.PageKey == gdpr.GDPRPageKey() && element.IsUpdatable)
                {
                    layoutContents.LayoutUpdated += LayoutContents_LayoutUpdated;
                }

                _searchedText = tbSearch.Text;
                // With search text present, the pane scrolls to the first matching text once it
                // can scroll.
                if (!string.IsNullOrEmpty(_searchedText))
                {
                    svContents.LayoutUpdated += svContents_LayoutUpdated;
                }
            }
        }

        /// <summary>
        /// Attaches link handling to the elements named HyperText0, HyperText1 and so on, stopping
        /// at the first missing number. With HyperText0, 1 and 3 present, only 0 and 1 are hooked.
        /// </summary>
        private void HookHyperTexts()
        {
            int i = 0;
            while (true)
            {
                if (!(LogicalTreeHelper.FindLogicalNode(layoutContents, $"HyperText{i}") is MagHelpText target))
                {
                    break;
                }

                target.Navigate += MagHelpText_Navigate;

                i++;
            }
        }

        private void LayoutContents_LayoutUpdated(object sender, EventArgs e)
        {
            // Detached first, so the banner is shown only once per page load.
            layoutContents.LayoutUpdated -= LayoutContents_LayoutUpdated;
            ShowToast();
        }

        private void svContents_LayoutUpdated(object sender, EventArgs e)
        {
            // While the page needs no scrolling, the handler stays attached and does nothing.
            if (svContents.ScrollableHeight == 0) { return; }

            svContents.LayoutUpdated -= svContents_LayoutUpdated;

            foreach (var hyperText in FindVisualChildren<MagHelpText>(layoutContents))
            {
                if(hyperText.Text.IndexOf(_searchedText, StringComparison.CurrentCultureIgnoreCase) != -1)
                {
                    // Example: a match whose top is 400 pixels down scrolls to 370 because of the
                    // -30 margin. The value is then clamped to the scrollable range.
                    double pos = hyperText.TranslatePoint(new Point(0, 0), layoutContents).Y + _margin;
                    if (pos > svContents.ScrollableHeight) { pos = svContents.ScrollableHeight; }
                    if (pos < 0) { pos = 0; }

                    var dispatcher = Dispatcher;
                    if (dispatcher == null) { break; }

                    // The scroll is queued at Render priority rather than done inside the layout
                    // pass.
                    dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(delegate
                    {
                        svContents.ScrollToVerticalOffset(pos);
                    }));

                    break;
                }
            }

            // Cleared even without a match, so later layouts do not scroll again.
            _searchedText = "";
        }

        /// <summary>
        /// Parses the page XAML as XML with no resolver, so external resources are not fetched. It
        /// sets Emphasis on every mag:MagHelpText element to the current search text and returns
        /// the XAML as text.
        /// </summary>
        private string GetContents(string xaml)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(xaml);

            foreach (XmlNode node in doc.ChildNodes)
            {
                SetEmphasis(doc, node);
            }

            return doc.InnerXml;
        }

        private void SetEmphasis(XmlDocument doc, XmlNode node)
        {
            foreach (XmlNode child in node)
            {
                // The match is on the qualified name, so the element must use the mag prefix
                // exactly.
                if (child.Name == "mag:MagHelpText")
                {
                    XmlAttribute at = child.Attributes?["Emphasis"];
                    if (at == null)
                    {
                        at = doc.CreateAttribute("Emphasis");
                        at.Value = "";

                        child.Attributes?.Append(at);
                    }

                    // An existing Emphasis value is overwritten; an empty search box sets it to
                    // "".
                    at.Value = tbSearch.Text;
                }

                SetEmphasis(doc, child);
            }
        }

        private void svContents_OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Asks each MagHelpText that is not drawn but can be drawn now to render.
            foreach (var hyperText in FindVisualChildren<MagHelpText>(layoutContents))
            {
                if(!hyperText.Drawn && hyperText.Drawable())
                {
                    hyperText.InvalidateVisual();
                }
            }

            // Also true when the page fits without scrolling, since both values are then 0.
            if (svContents.VerticalOffset == svContents.ScrollableHeight)
            {
                if (_previousItem == null) { return; }

                HelpItem element = _previousItem.DataContext as HelpItem;
                if (element == null) { return; }

                if (element.IsUpdatable)
                {
                    // On the GDPR page, reaching the bottom only arms the open banner; the page
                    // counts as seen when that banner is closed.
                    if (element.PageKey == gdpr.GDPRPageKey())
                    {
                        // when GDPR popup is showing
                        if (_toast != null && !_toast.IsClosed)
                        {
                            _toast.IsReady = true;
                        }
                    }
                    else
                    {
                        _isShown = true;
                    }
                }
            }
        }

        /// <summary>
        /// Lazy pre-order walk of the visual tree yielding every descendant of type T. A null root
        /// yields nothing.
        /// </summary>
        private IEnumerable<T> FindVisualChildren<T>(DependencyObject obj) where T : DependencyObject
        {
            if (obj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(obj, i);

                    if (child is T)
                        yield return (T)child;

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                        yield return childOfChild;
                }
            }
        }

        #endregion HelpTree

        #region Sticky Note Banner

        private void ShowToast()
        {
            // Only one GDPR banner at a time.
            if (_toast != null && !_toast.IsClosed)
            {
                return;
            }

            _toast = new ToastPopup(this);
            _toast.CloseToast += Toast_OnClose;
            _toast.Show();

            // With the global toast already up, the banner is moved aside and the content area
            // shrinks by both toast heights.
            if (_isGlobalToastExists)
            {
                _toast.IsAnotherToast = true;
                _toast.MovePopup();
                svContents.Height = _scrollHeight_Both;
            }
            else
            {
                svContents.Height = _scrollHeight_GDPR;
            }
        }

        private void Toast_OnClose(object sender, RoutedEventArgs e)
        {
            // Closing the banner counts as having seen the page.
            _isShown = true;

            SetFeatureUsage(eFeatureUsage.MAG_USAGE_HELP_UPDATE_CLOSE);

            CloseToast();
        }

        /// <summary>
        /// Runs whether or not a banner is open, because it also restores the height: 378 with the
        /// global toast, otherwise 450.
        /// </summary>
        private void CloseToast()
        {
            if (_toast != null && !_toast.IsClosed)
            {
                // The close handler is removed before Close, and _toast is set to null after it.
                _toast.CloseToast -= Toast_OnClose;
                _toast.Close();
                _toast = null;
            }

            if (_isGlobalToastExists)
            {
                svContents.Height = _scrollHeight_Global;
            }
            else
            {
                svContents.Height = _defaultScrollHeight;
            }
        }

        /// <summary>
        /// Draws search results lazily. Starting from the first item, each item not yet drawn gets
        /// its ready-pending texts marked Ready and redrawn, as long as they lie inside the popup's
        /// visible band. The first text outside the band stops the whole walk. Example: with offset
        /// 0 and height 200, a text at y 250 ends the pass.
        /// </summary>
        private void popup_OnLayoutUpdated(object sender, EventArgs e)
        {
            if (_scrollViewer == null)
            {
                _scrollViewer = VisualTreeHelper.GetChild(popup.Child, 1) as MagScrollViewer;
                if (_scrollViewer == null) { return; }
            }

            double offset = _scrollViewer.VerticalOffset;
            double height = _scrollViewer.ActualHeight;

            // LayoutUpdated fires often; a move of less than one pixel since the last pass is
            // ignored.
            if (Math.Abs(_prevOffset - offset) < 1) { return; }
            _prevOffset = offset;

            // lbResult의 의존형객체중 MagSearchText 찾아서 ready 표시되면 강제로 그림
            for (int i = 0; i < lbResult.Items.Count; i++)
            {
                SearchResult result = lbResult.Items[i] as SearchResult;

                if (result == null || !result.IsDrawn)
                {
                    UIElement item = lbResult.ItemContainerGenerator.ContainerFromIndex(i) as UIElement;

                    bool isEmpty = false;

                    foreach (var hyperText in FindVisualChildren<MagSearchText>(item))
                    {
                        if (!hyperText.Ready)
                        {
                            Point pos = hyperText.TransformToAncestor(popup.Child).Transform(new Point(0, 0));
                            if (pos.Y < offset || pos.Y > offset + height)
                            {
                                isEmpty = true;
                                break;
                            }

                            hyperText.Ready = true;
                            hyperText.InvalidateVisual();
                        }
                    }

                    if (isEmpty) { break; }

                    // The item is flagged as drawn so later passes skip it.
                    if (result != null)
                    {
                        result.IsDrawn = true;
                    }
                }
            }
        }

        #endregion Sticky Note Banner

        private void MagHelpText_Navigate(object sender, RoutedEventArgs e)
        {
            // The handler expects a MagHelpText as sender.
            MagHelpText item = sender as MagHelpText;
            if (item.LinkAddr != null)
            {
                if(item.LinkAddr.ToLower().StartsWith("https://") || item.LinkAddr.ToLower().StartsWith("http://"))
                {
                    Process.Start(new ProcessStartInfo(item.LinkAddr) { UseShellExecute = true });
                    return;
                }

                TreeViewItem rootItem = tvCategory.Items[0] as TreeViewItem;
                SelectNode(rootItem, item.LinkAddr);
            }
        }

        #region IMagCommon

        public void RegisterCallback()
        {
        }

        public void DriveSelectedNotice(int arrangedIndex)
        {

        }

        /// <summary>
        /// A blocking operation's toast is showing: an open banner moves beside it and the height
        /// drops to 296; otherwise it drops to 378.
        /// </summary>
        public void BlockingOperationStartedNotice(uint featId)
        {
            _isGlobalToastExists = true;
            if (_toast != null && !_toast.IsClosed)
            {
                _toast.IsAnotherToast = _isGlobalToastExists;
                _toast.MovePopup();

                svContents.Height = _scrollHeight_Both;
            }
            else
            {
                try
                {
                    svContents.Height = _scrollHeight_Global;
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Acts only if a global toast was recorded. The height goes back to 368 with the banner,
        /// or to 450 without it.
        /// </summary>
        public void BlockingOperationCompletedNotice(uint featId)
        {
            if (_isGlobalToastExists)
            {
                _isGlobalToastExists = false;

                if (_toast != null && !_toast.IsClosed)
                {
                    _toast.IsAnotherToast = _isGlobalToastExists;

                    _toast.MovePopup();

                    svContents.Height = _scrollHeight_GDPR;
                }
                else
                {
                    try
                    {
                        svContents.Height = _defaultScrollHeight;
                    }
                    catch
                    {

                    }
                }
            }
        }

        public void DriveListScanNotice(UIMPW_DeviceAndFeatInfo drivelist)
        {
            // Invoke blocks the caller until the tree is rebuilt on the UI thread.
            Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate
            {
                // Cleared so the version check does not use an item from the old tree.
                _previousItem = null;
                tvCategory.Items.Clear();
                tvCategory.Items.Add(_parser.GetHelpRootItem(true));

                ShowHelpUpdateIndicator(_parser.HasAnyUpdate);
            }));
        }
        #endregion IMagCommon

        #region IMagAction

        /// <summary>
        /// Resets the search, records usage, animates in and sets the height for the global-toast
        /// state. It then rebuilds the last shown page from _previousItem, since the pane may have
        /// been cleared.
        /// </summary>
        public void ShowView(bool alreadyFullScanned)
        {
            tbSearch.Text = "";
            HideCaret();

            SetFeatureUsage(eFeatureUsage.MAG_USAGE_HELP);

            ShowViewAnim(layout);

            try
            {
                if (_isGlobalToastExists)
                {
                    svContents.Height = _scrollHeight_Global;
                }
                else
                {
                    svContents.Height = _defaultScrollHeight;
                }
            }
            catch
            {

            }

            layoutContents.Children.Clear();
            svContents.ScrollToVerticalOffset(0);

            HelpItem element = _previousItem?.DataContext as HelpItem;

            if (element != null && !string.IsNullOrEmpty(element.InnerXml))
            {
                string xaml = GetContents(element.InnerXml);

                if (System.Windows.Markup.XamlReader.Load(new MemoryStream(_encoder.GetBytes(xaml))) is UIElement uiElement)
                {
                    layoutContents.Children.Add(uiElement);
                    HookHyperTexts();
                }


                // The GDPR banner is shown again after the rebuilt page lays out.
                if (element.PageKey == gdpr.GDPRPageKey() && element.IsUpdatable)
                {
                    layoutContents.LayoutUpdated += LayoutContents_LayoutUpdated;
                }
            }
        }

        /// <summary>
        /// Closes the banner and animates out, then saves the version of a page seen during this
        /// visit.
        /// </summary>
        public void HideView()
        {
            CloseToast();

            HideViewAnim(layout);
            CheckUpdatableAndReloadHelpTree();
        }

        /// <summary>
        /// Clears the global-toast state without checking it first. The height goes to 368 with the
        /// banner, or to 450 without it.
        /// </summary>
        public void BlockingOperationToastClosed()
        {
            _isGlobalToastExists = false;

            if (_toast != null && !_toast.IsClosed)
            {
                _toast.IsAnotherToast = false;

                _toast.MovePopup();

                svContents.Height = _scrollHeight_GDPR;
            }
            else
            {
                svContents.Height = _defaultScrollHeight;
            }
        }

        #endregion IMagAction
    }
}
