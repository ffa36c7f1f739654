/*
 * Describes one volume on a drive: its letter, file system and total, used and free byte counts,
 * plus read-only properties that format those counts in binary units and compute a bar width.
 * Setting TotalSizeBytes picks a display unit once and stores it in unit. TotalSizeString and
 * UsedSizeStringOnlyNumber reuse that unit, so the used and total figures in VolumeDesc share it,
 * while the other formatters pick a unit from their own value. Each instance gets an increasing
 * VolumeID from a counter shared across the process.
 */
using System;
using System.Threading;

using System.Text;

namespace DDP
{
    /// <summary>
    /// VolumeInfo 프로퍼티
    /// </summary>
    public class VolumeInfo
    {
        /// <summary>
        /// Shared by all instances. Interlocked.Increment gives concurrent constructors distinct
        /// IDs, and the first volume gets 1.
        /// </summary>
        static int id = 0;
        public VolumeInfo()
        {
            VolumeID = Interlocked.Increment(ref id);
        }

        public int VolumeID { get; set; }

        public string VolumeLetter { get; set; }

        public string FileSystem { get; set; }

        public string VolumeLetterOnly { get; set; }

        public string VolumeName { get; set; }

        public string VolumeDesc
        {
            get
            {
                // Used and total share the unit picked from the total. Example: a total of 500 ×
                // 1024² and a used size of 215 × 1024² give "D: 215 / 500" plus IDS_MB when
                // VolumeLetterOnly is "D". A null letter formats as empty.
                return string.Format("{0}: {1} / {2}",
                    VolumeLetterOnly,
                    UsedSizeStringOnlyNumber,
                    TotalSizeString
                    );
            }
        }
        public string VolumeDetailDesc
        {
            get
            {
                return string.Format("{0} ({1}) ",
                    VolumeLetter,
                    TotalSizeString);
            }
        }

        /// <summary>
        /// Static unit sizes: TB is 1024⁴ bytes, GB is 1024³ and MB is 1024². The cast keeps the
        /// product in 64 bits.
        /// </summary>
        private static ulong TB = (1024 * 1024) * (ulong)(1024 * 1024);
        private static ulong GB = TB / 1024;
        private static ulong MB = GB / 1024;

        /// <summary>
        /// Holds TB, GB or MB once TotalSizeBytes has been assigned, and 0 before that.
        /// </summary>
        private ulong unit;
        private ulong totalSizeBytes;
        public ulong TotalSizeBytes
        {
            get
            {
                return totalSizeBytes;
            }
            set
            {
                totalSizeBytes = value;
                // Example: 500 × 1024² bytes is under GB, so unit becomes MB. 240 × 1024³ bytes
                // makes unit GB.
                if(TotalSizeBytes >= TB)
                {
                    unit = TB;
                    return;
                }
                else if(TotalSizeBytes >= GB)
                {
                    unit = GB;
                    return;
                }
                else
                {
                    unit = MB;
                    return;
                }
            }
        }
        public string TotalSizeString
        {
            get
            {
                // Reads unit, so TotalSizeBytes must be set first. While unit is still 0, the MB
                // branch divides by zero and throws DivideByZeroException.
                if(unit == TB)
                {
                    return string.Format("{0:f1}" + MagRes.ResourceManager.GetString("IDS_TB"), (double)TotalSizeBytes / unit);
                }
                else if(unit == GB)
                {
                    return string.Format("{0}" + MagRes.ResourceManager.GetString("IDS_GB"), TotalSizeBytes / unit);
                }
                else
                {
                    return string.Format("{0}" + MagRes.ResourceManager.GetString("IDS_MB"), TotalSizeBytes / unit);
                }
            }
        }

        public ulong UsedSizeBytes { get; set; }
        public string UsedSizeStringOnly
        {
            get
            {
                // Picks its unit from the used value alone, so the unit can differ from the one in
                // TotalSizeString.
                if (UsedSizeBytes >= TB)
                {
                    return string.Format("{0:f1}" + MagRes.ResourceManager.GetString("IDS_TB"), (double)UsedSizeBytes / TB);
                }
                else if (UsedSizeBytes >= GB)
                {
                    return string.Format("{0}" + MagRes.ResourceManager.GetString("IDS_GB"), UsedSizeBytes / GB);
                }
                else
                {
                    return string.Format("{0}" + MagRes.ResourceManager.GetString("IDS_MB"), UsedSizeBytes / MB);
                }
            }
        }
        public string UsedSizeString
        {
            get
            {
                if (UsedSizeBytes >= TB)
                {
                    return string.Format("{0:f1}" + MagRes.ResourceManager.GetString("IDS_TB") + " " + GetUsedString(), (double)UsedSizeBytes / TB);
                }
                else if (UsedSizeBytes >= GB)
                {
                    return string.Format("{0}" + MagRes.ResourceManager.GetString("IDS_GB") + " " + GetUsedString(), UsedSizeBytes / GB);
                }
                else
                {
                    return string.Format("{0}" + MagRes.ResourceManager.GetString("IDS_MB") + " " + GetUsedString(), UsedSizeBytes / MB);
                }
            }
        }
        private string GetUsedString()
        {
            // Uses the same singular rule as the written-bytes text. About one TB, or an integer
            // quotient of exactly one by GB or by MB, takes IDS_USED. Anything else takes
            // IDS_USED_P.
            if (Math.Abs(((double)UsedSizeBytes / TB) - 1.0f) < 0.1 ||
                UsedSizeBytes / GB == 1 ||
                UsedSizeBytes / MB == 1)
            {
                return MagRes.ResourceManager.GetString("IDS_USED");
            }
            else
            {
                return MagRes.ResourceManager.GetString("IDS_USED_P");
            }
        }

        public string UsedSizeStringOnlyNumber
        {
            get
            {
                // Gives only the number, in the unit of the total. While unit is 0 the division
                // throws, as it does in TotalSizeString.
                if (unit == TB)
                {
                    return string.Format("{0:f1}", (double)UsedSizeBytes / unit);
                }
                else if (unit == GB)
                {
                    return string.Format("{0}", UsedSizeBytes / unit);
                }
                else
                {
                    return string.Format("{0}", UsedSizeBytes / unit);
                }
            }
        }

        public ulong FreeSizeBytes { get; set; }
        public string FreeSizeString
        {
            get
            {
                // Picks its own unit from the free value, followed by a space and the word from
                // GetFreeString.
                if (FreeSizeBytes >= TB)
                {
                    return string.Format("{0:f1}" + MagRes.ResourceManager.GetString("IDS_TB") + " " + GetFreeString(), (double)FreeSizeBytes / TB);
                }
                else if (FreeSizeBytes >= GB)
                {
                    return string.Format("{0}" + MagRes.ResourceManager.GetString("IDS_GB") + " " + GetFreeString(), FreeSizeBytes / GB);
                }
                else
                {
                    return string.Format("{0}" + MagRes.ResourceManager.GetString("IDS_MB") + " " + GetFreeString(), FreeSizeBytes / MB);
                }
            }
        }
        private string GetFreeString()
        {
            if (Math.Abs(((double)FreeSizeBytes / TB) - 1.0f) < 0.1 ||
                FreeSizeBytes / GB == 1 ||
                FreeSizeBytes / MB == 1)
            {
                return MagRes.ResourceManager.GetString("IDS_FREE");
            }
            else
            {
                return MagRes.ResourceManager.GetString("IDS_FREE_P");
            }
        }

        /// <summary>
        /// Plain values with no computation here. Whoever fills in the volume sets them.
        /// </summary>
        public double TotalSizeWidth { get; set; }
        public double UsedSizeWidth { get; set; }

        private static double DETAIL_VOLUME_WIDTH = 891;
        public double DetailUsedSizeWidth
        {
            get
            {
                // Scales the fixed width 891 by the used fraction. Example: 215 used of 500 gives
                // 891 × 0.43 = 383.13. The division is done in double, so a total of 0 yields NaN,
                // or infinity when the used size is nonzero.
                return DETAIL_VOLUME_WIDTH * ((double)UsedSizeBytes / TotalSizeBytes);
            }
        }
    }
}
