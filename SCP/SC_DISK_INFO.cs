/*
 * Describes one physical disk as a plain property bag: identity strings, size and flags at the
 * top, then nested lists of volumes and partitions and separate SATA and NVMe property blocks.
 * Nothing is computed or checked here, so each field is only as valid as whatever fills it.
 */
using System.Collections.Generic;

namespace SCP
{
    public class SC_DISK_INFO
    {
        public class DISK_VOLUME_INFO
        {
            /// <summary>
            /// Text-like volume fields are held as raw byte arrays, not strings, so a reader has to
            /// decode them, and the class names no encoding.
            /// </summary>
            public byte[] DRV_LETTER { get; set; }
            public byte[] VOL_NAME { get; set; }
            public byte[] FILESYSTEM { get; set; }
            public ulong TOTALSPACE { get; set; }
            public ulong FREESPACE { get; set; }
            /// <summary>
            /// Volumes and partitions both carry an int PART_NO, the only field the two types
            /// share.
            /// </summary>
            public int PART_NO { get; set; }
            public uint DRV_TYPE { get; set; }
        }

        public class DISK_PARTITION_INFO
        {
            public int PART_NO { get; set; }
            public int PART_STYLE { get; set; }
            public bool IS_BOOT_PART { get; set; }
            public byte[] PART_TYPE { get; set; }
            public ulong PART_SIZE { get; set; }
            public ulong START_OFFT { get; set; }
        }

        public class DISK_NVME_PROP
        {
            public double CUR_LINKSPD { get; set; }
            public double MAX_LINKSPD { get; set; }
            public double CUR_LINKBW { get; set; }
            public double MAX_LINKBW { get; set; }
            public double CUR_BW { get; set; }
            public double MAX_BW { get; set; }
            public byte[] CTRL_DESC { get; set; }
        }

        public class DISK_SATA_PROP
        {
            public ulong WWID { get; set; }
            public uint MUL_SEC { get; set; }
            public uint CUR_SATA_MODE { get; set; }
            public uint MAX_SATA_MODE { get; set; }
            public string ATA_STD { get; set; }
            public bool IS_AHCI { get; set; }
        }

        public string SN { get; set; }
        public string FW { get; set; }
        public string MN { get; set; }
        public string ORVER { get; set; }
        public string MANU { get; set; }
        public bool IS_SSD { get; set; }
        public ulong CAPACITY { get; set; }
        public ulong MAX_LBA { get; set; }
        public eInterface INTF_TYPE { get; set; }
        public uint PHY_DRV_NUM { get; set; }
        public bool IS_SECLOCKED { get; set; }
        public bool IS_OSDISK { get; set; }
        public bool IS_REMOVABLE { get; set; }
        public bool IS_DYNAMIC { get; set; }
        /// <summary>
        /// All four reference-typed members start as null, and nothing requires that only one of
        /// SATA_PROP and NVME_PROP is set, so readers should null-check each before use.
        /// </summary>
        public IList<DISK_VOLUME_INFO> VOL_INFO_LIST { get; set; }
        public IList<DISK_PARTITION_INFO> PART_INFO_LIST { get; set; }
        public DISK_SATA_PROP SATA_PROP { get; set; }
        public DISK_NVME_PROP NVME_PROP { get; set; }
    }
}
