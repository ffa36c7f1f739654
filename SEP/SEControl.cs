/*
 * Builds JSON command messages from the current SEContext and pushes them through the shared UIMPW
 * wrapper under the feature GUID. Replies come back later to the registered callback, not as
 * return values. Also holds the table that turns service error codes into result codes.
 */
using CLI;
using Newtonsoft.Json;
using static SEP.SEMsg;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SEP
{
    public class SEControl
    {
        /// <summary>
        /// Unknown errors and USB failures map to the same result; a code missing from this table
        /// produces no message in the error handler.
        /// </summary>
        private IDictionary<SEFeatMsg.eSEF2PErr_Type, eSE_RESULT> m_errMsgMap = new Dictionary<SEFeatMsg.eSEF2PErr_Type, eSE_RESULT>()
        {
            { SEFeatMsg.eSEF2PErr_Type.eSEF2PErr_UNKNOWN, eSE_RESULT.eSE_RESULT_ERROR_USB },
            { SEFeatMsg.eSEF2PErr_Type.eSEF2PErr_FAIL_TO_USB, eSE_RESULT.eSE_RESULT_ERROR_USB },
            { SEFeatMsg.eSEF2PErr_Type.eSEF2PErr_NOT_QUAVILORBOOT, eSE_RESULT.eSE_RESULT_ERROR_NOT_QUAVILORBOOT },
        };

        public IDictionary<SEFeatMsg.eSEF2PErr_Type, eSE_RESULT> ErrMsgMap
        {
            get { return m_errMsgMap; }
        }

        UIMPW uimWrapper = UIMPW.Instance;

        /// <summary>
        /// Sends nothing when the drive list is null or DriveIndex is past its end; the disk is
        /// identified by its PhyDiskNumber, not its list position.
        /// </summary>
        public void CreateGetUSBInfoRequest(SEContext context)
        {
            if (context.DriveInfoList != null && context.DriveIndex < context.DriveInfoList.Count)
            {
                SEPresMsg request = new SEPresMsg();
                request.SE_CMD_TYPE = SEPresMsg.eSEP2FCmd_Type.eSEP2FCmd_GET_USBINFO;
                request.SE_DISK_INDEX = context.DriveInfoList[context.DriveIndex].PhyDiskNumber;

                string jsonString = JsonConvert.SerializeObject(request, Newtonsoft.Json.Formatting.Indented);
                uimWrapper.PushMessageP2F(SECommon.GetGUID(), jsonString);
            }
        }

        /// <summary>
        /// Marks the drive as running before sending; it expects DriveIndex and UsbIndex to point
        /// at existing entries, and a UsbIndex of -1 would fail the lookup.
        /// </summary>
        public void CreateUsbBootableRequest(SEContext context)
        {
            context.DriveInfoList[context.DriveIndex].IsUsbProgressRunning = true;

            SEPresMsg request = new SEPresMsg();
            request.SE_CMD_TYPE = SEPresMsg.eSEP2FCmd_Type.eSEP2FCmd_START_MAKEUSB;
            request.SE_DISK_INDEX = context.DriveInfoList[context.DriveIndex].PhyDiskNumber;

            String volumeLetter = context.UsbInfoList[context.UsbIndex].VolumeLetter;
            // Keeps only the first two characters, so a value such as "E:\" is sent as "E:";
            // shorter values pass through unchanged.
            if (volumeLetter.Length > 2)
            {
                volumeLetter = volumeLetter.Substring(0, 2);
            }
            request.USB_DRV_LETTER = volumeLetter;

            string jsonString = JsonConvert.SerializeObject(request, Newtonsoft.Json.Formatting.Indented);
            uimWrapper.PushMessageP2F(SECommon.GetGUID(), jsonString);
        }
    }
}
