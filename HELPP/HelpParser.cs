/*
 * Builds the help tree from a locale-specific help XML file and keeps the version file in step
 * with it. GetHelpRootItem optionally loads the XML, then AddChild walks the menu items
 * recursively. For each item it skips the page key GDPR says to hide, records versions for pages
 * not yet known to VersionManager, and flags items whose stored version is older than the help
 * file's. It also attaches plain text and version-filtered XAML from the matching Page element. An
 * update flag on any descendant passes up to its ancestors, and the version file is saved once at
 * the end if anything was added. GetCategory and GetBreadcrumbs walk back up the finished tree.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Controls;
using System.Xml;
using MagRes;

namespace HELPP
{
    internal class HelpParser
    {
        private XmlDocument _doc = new XmlDocument();
        private static HelpParser _inst;

        public static string TreeViewRootTitle = "MAGICIAN_TREE_VIEW_ROOT_TITLE";

        /// <summary>
        /// These hold the menu items and page bodies from the last LoadXML and stay null until it
        /// runs, so the first GetHelpRootItem call must pass true, or building throws and null is
        /// returned.
        /// </summary>
        private XmlNodeList _menus;
        private XmlNodeList _pages;
        private VersionManager _verMgr = VersionManager.Inst;
        private GDPR gdpr = GDPR.Inst;
        public static HelpParser Inst => _inst ?? (_inst = new HelpParser());

        private void LoadXML()
        {
            // The locale string fills the placeholder, so a locale string X gives the relative
            // path help/Help_X.xml.
            const string targetFile = @"help/Help_{0}.xml";
            var locale = LocaleManager.GetLocaleString();
            var path = string.Format(targetFile, locale);
            _doc.Load(path);
            _menus = _doc.SelectNodes("HelpContents/Menu/MenuItem");
            _pages = _doc.SelectNodes("HelpContents/Content/Page");
        }

        private bool _hasAnyUpdate = false;
        private bool _needToSaveVersionFile = false;

        public bool HasAnyUpdate => _hasAnyUpdate;

        public TreeViewItem GetHelpRootItem(bool needToLoadXMLFile)
        {
            // Both flags are reset on every build, so HasAnyUpdate reflects only the latest tree.
            _hasAnyUpdate = false;
            _needToSaveVersionFile = false;
            try
            {
                if (needToLoadXMLFile)
                    LoadXML();

                var parent = new TreeViewItem {Header = TreeViewRootTitle};

                // Build TreeView. TreeView is actually dealt with as TreeViewItem.
                AddChild(parent, _menus);

                // The version file is written at most once per build, and only when AddChild
                // recorded at least one page missing from it.
                if (_needToSaveVersionFile)
                    _verMgr.SaveVersionFile();

                return parent;
            }
            catch
            {
                // Any failure while loading or building, such as a missing or malformed help file,
                // gives null instead of a partial tree.
                return null;
            }
        }

        public string GetCategory(TreeViewItem item)
        {
            // Recursion stops at an item whose parent is the root or is not a TreeViewItem, so the
            // result is the top-level menu title: Root > Setup > Network gives Setup.
            if (!(item.Parent is TreeViewItem parent) || parent.Header.ToString() == TreeViewRootTitle)
                return item.Header.ToString();

            return GetCategory(parent);
        }

        public string GetBreadcrumbs(TreeViewItem item)
        {
            // Headers from the top-level item down are joined with " > ", and the root title never
            // appears: Root > Setup > Network gives "Setup > Network".
            if (!(item.Parent is TreeViewItem parent) || parent.Header.ToString() == TreeViewRootTitle)
                return item.Header.ToString();

            return GetBreadcrumbs(parent) + " > " + item.Header;
        }

        /// <summary>
        /// Returns true when the version stored for key is older than targetVer.
        /// </summary>
        private bool IsUpdatable(string key, string targetVer)
        {
            // Versions compare part by part as numbers, so 1.10 is newer than 1.9.
            if (Version.TryParse(_verMgr.GetVersion(key), out var current) && Version.TryParse(targetVer, out var target))
                return current < target;

            // If either side doesn't parse as a Version, a culture-sensitive string comparison
            // decides instead, so an empty stored version against a non-empty target returns true.
            if (string.Compare(_verMgr.GetVersion(key), targetVer) < 0)
                return true;

            return false;
        }

        /// <summary>
        /// Returns true if any item added under parent, or any of its descendants, is updatable.
        /// </summary>
        private bool AddChild(TreeViewItem parent, XmlNodeList childNodes)
        {
            bool isUpdatableParent = false;
            foreach (XmlElement child in childNodes)
            {
                var treeViewItem = new TreeViewItem();
                treeViewItem.Header = child.GetAttribute("Title");
                HelpItem item = new HelpItem();
                item.PageKey = child.GetAttribute("PageKey");

                // The hidden page is left out of the tree entirely, children included.
                if (item.PageKey == gdpr.PageKeyToSkipPrivateInformationAgreement())
                    continue;

                item.Ver = child.GetAttribute("Ver");

                // The first time a page key is seen, the version map is seeded with the help
                // file's version, so the stored and target versions match and a new page isn't
                // reported as updated on its first build.
                if (string.IsNullOrEmpty(_verMgr.GetVersion(item.PageKey)))
                {
                    _needToSaveVersionFile = true;
                    _verMgr.SetVersion(item.PageKey, (string) treeViewItem.Header, item.Ver);
                }

                item.IsUpdatable = IsUpdatable(item.PageKey, item.Ver);
                if (item.IsUpdatable)
                {
                    isUpdatableParent = true;
                    _hasAnyUpdate = true;
                }

                // This is a linear scan of all pages for each menu item, and the first Page whose
                // Key matches supplies the content. Items with no match keep null text and XAML,
                // which search later skips.
                foreach (XmlElement element in _pages)
                {
                    if (element.GetAttribute("Key") == item.PageKey)
                    {
                        item.InnerText = ExtractText(element);
                        item.InnerXml = ExtractXaml(element.InnerXml, _verMgr.GetVersion(element.GetAttribute("Key")));
                        break;
                    }
                }

                // Nested MenuItem children follow the same rules, and an updatable descendant
                // marks this item, and through the return value its parent, as updatable.
                if (child.ChildNodes.Count > 0 && AddChild(treeViewItem, child.ChildNodes))
                {
                    isUpdatableParent = true;
                    item.IsUpdatable = true;
                }

                // DataContext is set after the recursion, so IsUpdatable already includes the
                // children's state.
                treeViewItem.DataContext = item;
                parent.Items.Add(treeViewItem);
            }

            return isUpdatableParent;
        }

        private string _textWithNewLine;

        /// <summary>
        /// Joins the Text attribute of each MagHelpText under the page whose CurVer is empty or
        /// equals the stored version, adding a space after each one, then strips markup tags.
        /// </summary>
        private string ExtractText(XmlElement node)
        {
            var sb = new StringBuilder();
            var textNodes = node.GetElementsByTagName("mag:MagHelpText");
            foreach (XmlElement textNode in textNodes)
            {
                var pageVer = textNode.GetAttribute("CurVer");
                var verFromFile = _verMgr.GetVersion(textNode);

                // if version information is provided, compare version in ver.xml and help.xml
                if (string.IsNullOrEmpty(pageVer) || pageVer == verFromFile)
                    sb.Append(textNode.GetAttribute("Text") + " ");
            }

            // These tags are dropped, but the text between them is kept.
            string[] filterings = {"[MAGO]", "[/MAGO]", "[MAGN]", "[/MAGN]", "[HYPER]"};
            foreach (var filtering in filterings)
                sb.Replace(filtering, "");

            _textWithNewLine = sb.ToString();

            // Each span from [LINK] through the next [/HYPER] is cut out, text included, and the
            // search restarts at the cut: "see [LINK]x[/HYPER] now" becomes "see  now".
            for (var i = 0; i < sb.Length;)
            {
                var iStart = _textWithNewLine.IndexOf("[LINK]", i);
                var iEnd = _textWithNewLine.IndexOf("[/HYPER]", Math.Max(i, iStart));
                if (iStart == -1 || iEnd == -1)
                    break;
                i = iStart;
                _textWithNewLine = _textWithNewLine.Remove(iStart, iEnd + "[/HYPER]".Length - iStart);
            }

            return _textWithNewLine;
        }

        /// <summary>
        /// Parses a page body and drops every element whose CurVer is set and differs from ver.
        /// CurVer is stripped from the elements kept, and the remaining markup is returned.
        /// </summary>
        private string ExtractXaml(string orig, string ver)
        {
            var doc = new XmlDocument();
            // LoadXml needs exactly one root element, so a page body with several top-level
            // elements throws here, and GetHelpRootItem then returns null.
            doc.LoadXml(orig);

            // Removals are collected and applied after the loop, so the enumeration over
            // ChildNodes is not disturbed.
            var removed = new List<XmlNode>();
            foreach (XmlNode childNode in doc.ChildNodes)
            {
                ExtractXamlImp(childNode, ver);
                // The attribute is detached before the version check, but its Value can still be
                // read from the detached node.
                var pageVer = childNode.Attributes?["CurVer"];
                if(pageVer != null)
                    (childNode as XmlElement)?.RemoveAttributeNode(pageVer);

                // if version information is provided, compare version in ver.xml and help.xml
                if (!string.IsNullOrEmpty(pageVer?.Value) && pageVer.Value != ver)
                    removed.Add(childNode);
            }

            // If the root itself is removed, the document is left empty and InnerXml returns an
            // empty string.
            foreach (var node in removed)
                node.ParentNode?.RemoveChild(node);

            return doc.InnerXml;
        }

        /// <summary>
        /// Applies the same filtering depth-first: children are cleaned before their own CurVer is
        /// checked, so a removed element takes its already filtered subtree with it.
        /// </summary>
        private void ExtractXamlImp(XmlNode node, string ver)
        {
            var removed = new List<XmlNode>();
            foreach (XmlNode childNode in node.ChildNodes)
            {
                ExtractXamlImp(childNode, ver);
                var pageVer = childNode.Attributes?["CurVer"];
                if(pageVer != null)
                    (childNode as XmlElement)?.RemoveAttribute(pageVer.Name);

                // if version information is provided, compare version in ver.xml and help.xml
                if (!string.IsNullOrEmpty(pageVer?.Value) && pageVer.Value != ver)
                    removed.Add(childNode);
            }

            foreach (var n in removed)
                n.ParentNode?.RemoveChild(n);
        }
    }
}
