/*
 * Decodes byte arrays from service messages as UTF-8 text, returning "N/A" for null.
 */
using MagRes;
using System;
using System.Text;

namespace SEP
{
    public class Util
    {
        public static string GetUTF8StringFromBytes(Byte[] chars)
        {
            if (chars == null) return "N/A";

            return Encoding.UTF8.GetString(chars);
        }
    }
}
