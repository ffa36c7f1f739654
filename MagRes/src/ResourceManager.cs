/*
 * The program's shared resources: the English string table that ships in this assembly
 * (Strings.resx), dummy mode (the program was started with /dummy), and the string ids of the
 * secure erase results.
 */
using System;
using System.Collections.Generic;
using System.Resources;

namespace MagRes
{
    public static class ResourceManager
    {
        private static readonly ResourceSet s_strings =
            new ResourceSet(typeof(ResourceManager).Assembly.GetManifestResourceStream("MagRes.Strings.resources"));

        private static readonly bool s_useDummy = Array.IndexOf(Environment.GetCommandLineArgs(), "/dummy") > 0;

        /// <summary>
        /// String id of each SEP.eSE_RESULT value.
        /// </summary>
        public static readonly Dictionary<int, string> DicResMsgMap = new Dictionary<int, string>
        {
            { 0, "IDS_SE_RESULT_UNKNOWN" },
            { 1, "IDS_SE_RESULT_COMPLETE" },
            { 2, "IDS_SE_RESULT_ERROR_USB" },
            { 3, "IDS_SE_RESULT_ERROR_NOT_QUAVILORBOOT" },
        };

        /// <summary>
        /// The text of a string id; an id the table does not hold comes back as it is.
        /// </summary>
        public static string GetString(string id)
        {
            return s_strings.GetString(id) ?? id;
        }

        public static bool UseDummy()
        {
            return s_useDummy;
        }
    }

    public enum eLocale
    {
        English,
        Spanish,
        LA_Spanish,
        Portuguese,
        Brazilian
    }

    /// <summary>
    /// The program ships English only.
    /// </summary>
    public static class LocaleManager
    {
        public static eLocale GetLocale()
        {
            return eLocale.English;
        }

        public static string GetLocaleString()
        {
            return GetLocale().ToString();
        }
    }

    public static class MagLogger
    {
        public static void LOG_INF(string tag, string message)
        {
            Write("INF", tag, message);
        }

        public static void LOG_ERR(string tag, string message)
        {
            Write("ERR", tag, message);
        }

        private static void Write(string level, string tag, string message)
        {
            System.Diagnostics.Trace.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} [{2}] {3}", DateTime.Now, level, tag, message));
        }
    }
}
