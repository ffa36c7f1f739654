/*
 * Gathers a snapshot of the host machine as nested property bags: board, processor, memory,
 * desktop, OS, sound, network, display, USB, IDE and SCSI controllers, optical drives, cache,
 * computer and DMI data. Most descriptive fields are raw byte arrays that a reader must decode,
 * with a few strings, ints and flags mixed in. Members that can occur several times, such as
 * adapters and controllers, are lists, and the rest are single objects. Like the disk record it
 * holds no logic, and every reference member is null until it is filled.
 */
using System.Collections.Generic;

namespace SCP
{
    public class SC_SYSTEM_INFO
    {
        /// <summary>
        /// Every DMI field is a byte array, SYS_UUID included, so none of them can be read as text
        /// or as a GUID without decoding.
        /// </summary>
        public class SYSTEM_DMIInfo
        {
            public byte[] BIOS_VENDOR { get; set; }
            public byte[] BIOS_VERSION { get; set; }
            public byte[] BIOS_SERIALNO { get; set; }
            public byte[] SYS_MANUFACTURER { get; set; }
            public byte[] SYS_PRODUCT { get; set; }
            public byte[] SYS_UUID { get; set; }
            public byte[] VERSION { get; set; }
            public byte[] SYS_SERIALNO { get; set; }
            public byte[] SKUNUMBER { get; set; }
            public byte[] SYSTYPE { get; set; }
        }

        /// <summary>
        /// Every field is a byte array, so even comparing two driver versions needs decoding first.
        /// </summary>
        public class SYSTEM_DRIVER_INFO_FORUPPLC
        {
            public byte[] PNP_DEVICEID { get; set; }
            public byte[] PNP_VID { get; set; }
            public byte[] PNP_DID { get; set; }
            public byte[] DRIVE_NAME { get; set; }
            public byte[] DRIVER_MANU { get; set; }
            public byte[] DRIVER_VERSION { get; set; }
        }

        public class SYSTEM_PROCESSOR_INFO
        {
            public byte[] NAME { get; set; }
            public byte[] FREQUENCY { get; set; }
            public byte[] EXTERNAL_CLOCK { get; set; }
            public byte[] MAX_CLOCK { get; set; }
            public byte[] CURRENT_CLOCK { get; set; }
            public byte[] VOLTAGE { get; set; }
            public byte[] TYPE { get; set; }
            public byte[] STATUS { get; set; }
            /// <summary>
            /// UPDATE_SOCKET is the only string among the processor's text fields, and DATA_WIDTH
            /// and NUM_OF_CORES are its only numbers, so those three can be read directly.
            /// </summary>
            public string UPDATE_SOCKET { get; set; }
            public byte[] SOCKET_DES { get; set; }
            public int DATA_WIDTH { get; set; }
            public int NUM_OF_CORES { get; set; }
        }

        public class SYSTEM_DESKTOP
        {
            public byte[] RESOLUTION { get; set; }
            public byte[] COLOR_DEPTH { get; set; }
            public byte[] COLOR_PLANES { get; set; }
            public byte[] FONT_RESOLUTION { get; set; }
            public byte[] VERT_REF_RATE { get; set; }
        }

        public class SYSTEM_OS_INFO
        {
            public byte[] NAME { get; set; }
            public byte[] VERSION { get; set; }
            public byte[] ARCH { get; set; }
            /// <summary>
            /// LOCALE is a uint and IS_DEBUG a bool, while LANG and the other text fields are byte
            /// arrays. HAL_OS_VER is the one string.
            /// </summary>
            public uint LOCALE { get; set; }
            public byte[] LANG { get; set; }
            public byte[] SERIAL_NO { get; set; }
            public byte[] SERV_PACK { get; set; }
            public byte[] OS_ROOT { get; set; }
            public bool IS_DEBUG { get; set; }
            public byte[] KERNEL_TYPE { get; set; }
            public string HAL_OS_VER { get; set; }
        }

        public class SYSTEM_SystemMemory
        {
            public byte[] PHY_TOTAL { get; set; }
            public byte[] PHY_FREE { get; set; }
            public byte[] PHY_USED { get; set; }
            /// <summary>
            /// Each *_UTIL field and UTILIZATION is an int beside sizes held as byte arrays, so
            /// only the utilization values can be compared numerically without decoding.
            /// </summary>
            public int PHY_UTIL { get; set; }
            public byte[] VIR_TOTAL { get; set; }
            public byte[] VIR_FREE { get; set; }
            public byte[] VIR_USED { get; set; }
            public int VIR_UTIL { get; set; }
            public byte[] SWAP_TOTAL { get; set; }
            public byte[] SWAP_FREE { get; set; }
            public byte[] SWAP_USED { get; set; }
            public int SWAP_UTIL { get; set; }
            public byte[] PAGING { get; set; }
            public byte[] MAXSIZE { get; set; }
            public byte[] CURSIZE { get; set; }
            public byte[] INITSIZE { get; set; }
            public byte[] CUR_USAGE { get; set; }
            public byte[] PEAK_USAGE { get; set; }
            public int UTILIZATION { get; set; }
            /// <summary>
            /// The PAE flags for the processor and the OS are kept separately, so the two can
            /// differ.
            /// </summary>
            public bool IS_PAE_CPU { get; set; }
            public bool IS_PAE_OS { get; set; }
        }

        public class SYSTEM_DISP_INFO
        {
            public byte[] CHIPSET { get; set; }
            public byte[] RAM { get; set; }
            public byte[] DESC { get; set; }
            public byte[] CHIP_TYPE { get; set; }
            public byte[] DAC_TYPE { get; set; }
            public byte[] DRIVER { get; set; }
            public byte[] DRIVER_VER { get; set; }
            public byte[] DRIVER_PROV { get; set; }
            public byte[] INF_FILE { get; set; }
            public byte[] HW_ID { get; set; }
            public byte[] LOC_INFO { get; set; }
            public byte[] DEV_ID { get; set; }
        }

        public class SYSTEM_MOTHERBOARD_INFO
        {
            public byte[] NAME { get; set; }
            public byte[] CHIPSET { get; set; }
            public byte[] SERIALNO { get; set; }
        }

        public class SYSTEM_SOUND_DEVICE_INFO
        {
            public byte[] NAME { get; set; }
            public byte[] MANU { get; set; }
            public byte[] DEVICE_DESC { get; set; }
            public byte[] DEVICE_TYPE { get; set; }
            public byte[] BUS_TYPE { get; set; }
            public byte[] HW_ID { get; set; }
        }

        public class SYSTEM_NETWORK_INFO
        {
            public byte[] NAME { get; set; }
            public byte[] TYPE { get; set; }
            public byte[] HW_ADDR { get; set; }
            /// <summary>
            /// CON_NAME and CON_SPEED are strings, unlike the adapter's other single-valued fields.
            /// </summary>
            public string CON_NAME { get; set; }
            public string CON_SPEED { get; set; }
            /// <summary>
            /// IP_ADDR, IP_MASK, GATEWAY and DNS_VAL are jagged arrays, one byte array per entry,
            /// so an adapter can report several of each. Nothing in the type ties the n-th mask to
            /// the n-th address.
            /// </summary>
            public byte[][] IP_MASK { get; set; }
            public byte[][] GATEWAY { get; set; }
            public byte[] DHCP { get; set; }
            public byte[][] DNS_VAL { get; set; }
            public byte[] MANU { get; set; }
            public byte[][] IP_ADDR { get; set; }
        }

        public class SYSTEM_USB_CONTROLLER
        {
            public byte[] NAME { get; set; }
            public byte[] HW_ID { get; set; }
            public byte[] BUSTYPE { get; set; }
            public byte[] LOC_INFO { get; set; }
            public byte[] DRIVER_DESC { get; set; }
            public byte[] DRIVER_DATE { get; set; }
            public byte[] DRIVER_VER { get; set; }
            public byte[] DRIVER_PROV { get; set; }
            public byte[] INF_FILE { get; set; }
        }

        /// <summary>
        /// This type is used for both IDE_CONTROLLER and SCSI_CONTROLLER, so SCSI entries carry the
        /// same fields, including IS_AHCI and SATA_MODE.
        /// </summary>
        public class SYSTEM_IDE_CONTROLLER
        {
            public byte[] NAME { get; set; }
            public byte[] DRV_NAME { get; set; }
            public byte[] MANU { get; set; }
            public byte[] LOC { get; set; }
            public byte[] DRV_DESC { get; set; }
            public byte[] DRV_DATE { get; set; }
            public byte[] DRV_VER { get; set; }
            public byte[] DRV_PROV { get; set; }
            public byte[] INF_FILE { get; set; }
            public byte[] PNP_ID { get; set; }
            /// <summary>
            /// HW_ID is a string here, while the display, sound and USB classes hold HW_ID as a
            /// byte array.
            /// </summary>
            public string HW_ID { get; set; }
            /// <summary>
            /// IS_AHCI is a uint here, unlike the bool IS_AHCI in the disk's SATA properties, so
            /// code that moves the value between the two must convert it.
            /// </summary>
            public uint IS_AHCI { get; set; }
            public uint SATA_MODE { get; set; }
        }

        public class SYSTEM_CD
        {
            public byte[] NAME { get; set; }
            public byte[] FW { get; set; }
            public byte[] MANU { get; set; }
            public byte[] DEVTYPE { get; set; }
            public byte[] DESC { get; set; }
        }

        public class SYSTEM_Computer
        {
            public byte[] COMNAME { get; set; }
            public byte[] USERNAME { get; set; }
        }

        public class SYSTEM_Cache
        {
            public byte[] NAME { get; set; }
            public byte[] TYPE { get; set; }
            public byte[] LOC { get; set; }
            public byte[] STATUS { get; set; }
            public byte[] OPERMODE { get; set; }
            public byte[] MAXSIZE { get; set; }
            public byte[] INSTSIZE { get; set; }
            public byte[] SUPP_RAM { get; set; }
            public byte[] CUR_RAM { get; set; }
            public byte[] SOCK_DES { get; set; }
        }

        public SYSTEM_MOTHERBOARD_INFO MOTHERBOARD_INFO { get; set; }
        public SYSTEM_PROCESSOR_INFO PROCESSOR_INFO { get; set; }
        public SYSTEM_SystemMemory SYSTEM_MEMORY { get; set; }
        public SYSTEM_DESKTOP DESKTOP { get; set; }
        public SYSTEM_OS_INFO OS_INFO { get; set; }
        /// <summary>
        /// SOUND_DEVICE_INFO is a single object, so only one sound device fits, while network,
        /// display and controller data are lists.
        /// </summary>
        public SYSTEM_SOUND_DEVICE_INFO SOUND_DEVICE_INFO { get; set; }
        public IList<SYSTEM_NETWORK_INFO> NETWORK_INFO { get; set; }
        public IList<SYSTEM_DISP_INFO> DISP_INFO { get; set; }
        public IList<SYSTEM_USB_CONTROLLER> USB_CONTROLLER { get; set; }
        public IList<SYSTEM_IDE_CONTROLLER> IDE_CONTROLLER { get; set; }
        public IList<SYSTEM_IDE_CONTROLLER> SCSI_CONTROLLER { get; set; }
        public IList<SYSTEM_CD> CD { get; set; }
        public IList<SYSTEM_Cache> CACHE { get; set; }
        public SYSTEM_Computer COMPUTER { get; set; }
        public SYSTEM_DMIInfo DMI_INFO { get; set; }
        /// <summary>
        /// MACHINE_TYPE is a bare int with no enum in this class, so its values carry no names
        /// here.
        /// </summary>
        public int MACHINE_TYPE { get; set; }
    }
}
