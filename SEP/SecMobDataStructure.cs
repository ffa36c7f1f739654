/*
 * Plain data holders for physical drives with their USB volumes and per-drive progress state, two
 * message shapes, and enums for command, response, error and result codes. One message carries a
 * command type, disk index and drive letter. The other carries a response type with progress,
 * error code or a list of raw USB entries. No type holds logic beyond getters, setters and
 * ToString.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SEP
{
    public class DriveInfo
    {
        private int usbProgress;
        private bool isUsbProgressRunning;

        public DriveInfo() {}

        /// <summary>
        /// Any text conversion of a DriveInfo, such as in a bound list, yields ModelName, which is
        /// null until it is set.
        /// </summary>
        public override string ToString()
        {
            return ModelName;
        }
        public string ModelName { get; set; }
        public uint PhyDiskNumber { get; set; }

        public bool IsFeatSupported { get; set; }

        private ObservableCollection<UsbInfo> usbInfoList = new ObservableCollection<UsbInfo>();
        /// <summary>
        /// The setter swaps the whole collection, so handlers subscribed to the old instance get no
        /// notifications for the new one.
        /// </summary>
        public ObservableCollection<UsbInfo> UsbInfoList
        {
            get { return usbInfoList; }
            set { usbInfoList = value; }
        }

        /// <summary>
        /// Starts at -1, the usual value for no selected entry, and is never checked against the
        /// size of UsbInfoList.
        /// </summary>
        private int selUsbProgIndex = -1;
        public int SelUsbProgIndex
        {
            get { return selUsbProgIndex; }
            set { selUsbProgIndex = value; }
        }

        public int UsbProgress
        {
            get { return usbProgress; }
            set { usbProgress = value; }
        }
        public bool IsUsbProgressRunning
        {
            get { return isUsbProgressRunning; }
            set { isUsbProgressRunning = value; }
        }
    }

    public class UsbInfo
    {
        public override string ToString()
        {
            return VolumeName;
        }
        public string VolumeLetter { get; set; }
        public string VolumeName { get; set; }
        public uint PhyNumber { get; set; }
    }

    public class SEMsg
    {
        public class SECommon
        {
            public static string GetGUID()
            {
                return "B75048EA-C7F7-4BD3-8016-8C6A4286B7CF";
            }
        }

        public class SEPresMsg
        {
            public enum eSEP2FCmd_Type : uint
            {
                eSEP2FCmd_UNKNOWN_CMD = 0,
                /// <summary>
                /// Numbering jumps from 0 to 3, so START_MAKEUSB is 4 and REQ_RELEASE is 5;
                /// inserting a member between them would change their codes.
                /// </summary>
                eSEP2FCmd_GET_USBINFO = 3,
                eSEP2FCmd_START_MAKEUSB,
                eSEP2FCmd_REQ_RELEASE
            };
            public eSEP2FCmd_Type SE_CMD_TYPE { get; set; }
            public uint SE_DISK_INDEX { get; set; }
            public string USB_DRV_LETTER { get; set; }
        }

        public class SEFeatMsg
        {
            public enum eSEF2PResp_Type : uint
            {
                eSEF2PResp_ERROR = 0,
                eSEF2PResp_SUCCESS,
                eSEF2PResp_PROGRESS,
                /// <summary>
                /// Pinned to 4 while ERROR, SUCCESS and PROGRESS take 0, 1 and 2, so no member has
                /// the value 3.
                /// </summary>
                eSEF2PResp_USBINFO = 4,
            };
            public enum eSEF2PErr_Type : uint
            {
                eSEF2PErr_UNKNOWN = 0,
                eSEF2PErr_NOT_QUAVILORBOOT,
                eSEF2PErr_FAIL_TO_USB
            };

            public eSEF2PResp_Type RESP_TYPE { get; set; }
            /// <summary>
            /// As a byte this holds 0 to 255, unlike the int UsbProgress on DriveInfo.
            /// </summary>
            public byte PROGRESS { get; set; }
            public byte DISK_INDEX { get; set; }
            public eSEF2PErr_Type ERR_TYPE { get; set; }
            public IList<USB_INFO> USB_LIST { get; set; }

            public class USB_INFO
            {
                /// <summary>
                /// Kept as raw bytes, with no conversion here into the string fields of UsbInfo.
                /// </summary>
                public byte[] USB_INFO_DRIVE { get; set; }
                public byte[] USB_INFO_VOLUME { get; set; }
                public byte USB_INFO_PHY_NUM { get; set; }
            }
        }
    }

    public enum eSE_RESULT : uint
    {
        eSE_RESULT_UNKNOWN = 0,
        /// <summary>
        /// Takes 1 implicitly, so ERROR_USB is 2 and ERROR_NOT_QUAVILORBOOT is 3.
        /// </summary>
        eSE_RESULT_COMPLETE,
        eSE_RESULT_ERROR_USB,
        eSE_RESULT_ERROR_NOT_QUAVILORBOOT
    };
}
