/*
 * Keeps, for each help page key, the version and title last recorded in help/version.xml. The
 * constructor loads the file once into an in-memory map and ignores load errors, so the map can
 * start empty or partly filled. GetVersion reads the map, SetVersion adds or updates entries, and
 * SaveVersionFile rewrites the whole file from the map. Changes stay in memory until
 * SaveVersionFile is called.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace HELPP
{
    internal class VersionManager
    {
        private static VersionManager _inst;

        public static VersionManager Inst => _inst ?? (_inst = new VersionManager());

        private readonly string _path = @"help/version.xml";

        private readonly Dictionary<string, VersionData> _versionMap = new Dictionary<string, VersionData>();

        public VersionManager()
        {
            try
            {
                var doc = new XmlDocument();
                doc.Load(_path);
                var pages = doc.SelectNodes("HelpVersion/MenuItem");
                foreach (XmlElement child in pages)
                {
                    var key = child.GetAttribute("PageKey");
                    var ver = child.GetAttribute("CurVer");
                    var title = child.GetAttribute("Title");
                    // Dictionary.Add throws on a repeated PageKey, and the empty catch swallows
                    // it, so entries after the duplicate are not loaded.
                    _versionMap.Add(key, new VersionData
                    {
                        Title = title,
                        Version = ver
                    });
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// An unknown key gives an empty string rather than null, which HelpParser treats as a page
        /// not yet recorded.
        /// </summary>
        public string GetVersion(string pageKey)
        {
            if (_versionMap.TryGetValue(pageKey, out var ver))
                return ver.Version;

            return "";
        }

        /// <summary>
        /// Starting from the element's grandparent, walks up to the first node named Page and
        /// returns the version stored for its Key. Reaching the top without finding a Page, or
        /// finding an empty Key, gives an empty string.
        /// </summary>
        public string GetVersion(XmlElement element)
        {
            // 한 단계 위의 page ID를 가져온다.
            var parent = element.ParentNode;
            while (parent != null)
            {
                parent = parent.ParentNode;
                if (parent == null || parent.Name == "Page")
                    break;
            }

            if (parent?.Attributes == null)
                return "";

            var key = parent.Attributes["Key"].Value;
            if (string.IsNullOrEmpty(key))
                return "";

            return GetVersion(key);
        }

        public void SetVersion(string pageKey, string title, string version)
        {
            // An existing entry changes only when the version differs, so a new title with the
            // same version is not recorded.
            if (_versionMap.TryGetValue(pageKey, out var data))
            {
                if (data.Version != version)
                {
                    data.Title = title;
                    data.Version = version;
                    _versionMap[pageKey] = data;
                }
            }
            else
            {
                data = new VersionData
                {
                    Title = title,
                    Version = version
                };
                _versionMap.Add(pageKey, data);
            }
        }

        /// <summary>
        /// Writes one MenuItem per map entry with PageKey, CurVer and Title attributes, the same
        /// shape the constructor reads.
        /// </summary>
        public void SaveVersionFile()
        {
            var doc = new XmlDocument();

            var declaration = doc.CreateXmlDeclaration("1.0", "utf-8", null);
            // DocumentElement is still null here, so the declaration is appended as the first
            // node, ahead of the root added next.
            doc.InsertBefore(declaration, doc.DocumentElement);

            var root = doc.CreateElement("HelpVersion");
            doc.AppendChild(root);

            foreach (var pair in _versionMap)
            {
                var page = doc.CreateElement("MenuItem");
                var data = pair.Value;

                var attr = doc.CreateAttribute("PageKey");
                attr.Value = pair.Key;
                page.Attributes?.Append(attr);

                attr = doc.CreateAttribute("CurVer");
                attr.Value = data.Version;
                page.Attributes?.Append(attr);

                attr = doc.CreateAttribute("Title");
                attr.Value = data.Title;
                page.Attributes?.Append(attr);

                root.AppendChild(page);
            }

            try
            {
                // Save errors are ignored, and the in-memory map keeps its changes either way.
                doc.Save(_path);
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// This is a mutable holder, so SetVersion can change an entry's fields in place.
        /// </summary>
        private class VersionData
        {
            public string Version { get; set; }
            public string Title { get; set; }
        }
    }
}
