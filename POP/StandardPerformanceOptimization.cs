/*
 * Turns a result code of type POMsg.POFeatMsg.ePOF2PErr_Type into an eSPO_RESULT, then into a
 * localized message. The code is first looked up in the static m_errMsgMap table, and
 * ExtractMessage then maps the eSPO_RESULT to a resource string. The table is static and public,
 * so all instances and callers share, and can change, the same mapping.
 */
using System.Collections.Generic;
using System.Text;

namespace POP
{
    internal class StandardPerformanceOptimization
    {
        /// <summary>
        /// There are thirteen entries, and the mapping is many-to-one: both UNKNOWN and FAIL become
        /// eSPO_RESULT_ERROR, and SUCCESS becomes COMPLETE. No entry yields eSPO_RESULT_UNKNOWN or
        /// eSPO_RESULT_AVAILABLE. Reading a key that is not listed with the indexer throws
        /// KeyNotFoundException, so TryGetValue is needed for codes outside this table.
        /// </summary>
        public static Dictionary<POMsg.POFeatMsg.ePOF2PErr_Type, eSPO_RESULT> m_errMsgMap = new Dictionary<POMsg.POFeatMsg.ePOF2PErr_Type, eSPO_RESULT>()
        {
            {POMsg.POFeatMsg.ePOF2PErr_Type.ePOF2PErr_UNKNOWN, eSPO_RESULT.eSPO_RESULT_ERROR},
            {POMsg.POFeatMsg.ePOF2PErr_Type.ePOF2PErr_FAIL, eSPO_RESULT.eSPO_RESULT_ERROR},
            {POMsg.POFeatMsg.ePOF2PErr_Type.ePOF2PErr_TIMELIMIT, eSPO_RESULT.eSPO_RESULT_ERROR_TIME_LIMIT},
            {POMsg.POFeatMsg.ePOF2PErr_Type.ePOF2PErr_DYNAMIC_VOLUME, eSPO_RESULT.eSPO_RESULT_ERROR_DYNAMIC_VOLUME},
            {POMsg.POFeatMsg.ePOF2PErr_Type.ePOF2PErr_NO_NTFS_VOLUME, eSPO_RESULT.eSPO_RESULT_ERROR_NO_NTFS_VOLUME},
            {POMsg.POFeatMsg.ePOF2PErr_Type.ePOF2PErr_NO_VOLUME, eSPO_RESULT.eSPO_RESULT_ERROR_NO_VOLUME},
            {POMsg.POFeatMsg.ePOF2PErr_Type.ePOF2PErr_DISK_LOCKED, eSPO_RESULT.eSPO_RESULT_ERROR_DISK_LOCKED},
            {POMsg.POFeatMsg.ePOF2PErr_Type.ePOF2PErr_NO_DISK, eSPO_RESULT.eSPO_RESULT_ERROR_NO_DISK},
            {POMsg.POFeatMsg.ePOF2PErr_Type.ePOF2PErr_NO_LOGICAL_VOL, eSPO_RESULT.eSPO_RESULT_ERROR_NO_LOGICAL_VOL},
            {POMsg.POFeatMsg.ePOF2PErr_Type.ePOF2PErr_COMPLETE_WITH_ERROR, eSPO_RESULT.eSPO_RESULT_COMPLETE_WITH_ERROR},
            {POMsg.POFeatMsg.ePOF2PErr_Type.ePOF2PErr_DEV_TRIM_NOT_SUPPORTED, eSPO_RESULT.eSPO_RESULT_ERROR_DEV_TRIM_NOT_SUPPORTED},
            {POMsg.POFeatMsg.ePOF2PErr_Type.ePOF2PErr_FAIL_TO_SCAN_DISK_INFO, eSPO_RESULT.eSPO_RESULT_ERROR_FAIL_TO_SCAN_DISK_INFO},
            {POMsg.POFeatMsg.ePOF2PErr_Type.ePOF2PErr_SUCCESS, eSPO_RESULT.eSPO_RESULT_COMPLETE}
        };
        /// <summary>
        /// Each result is compared in turn and answered with a resource string from
        /// MagRes.ResourceManager. GetString returns null if the key is missing from the resources,
        /// so callers can receive null as well as "".
        /// </summary>
        public string ExtractMessage(eSPO_RESULT eResult)
        {
            if (eResult == eSPO_RESULT.eSPO_RESULT_COMPLETE)
            {
                return MagRes.ResourceManager.GetString("IDS_PO_COMPLETED");
            }
            else if (eResult == eSPO_RESULT.eSPO_RESULT_COMPLETE_WITH_ERROR)
            {
                return MagRes.ResourceManager.GetString("IDS_PO_ERROR_MSG");
            }
            else if (eResult == eSPO_RESULT.eSPO_RESULT_ERROR)
            {
                return MagRes.ResourceManager.GetString("IDS_PO_FAIL");
            }
            else if (eResult == eSPO_RESULT.eSPO_RESULT_ERROR_TIME_LIMIT)
            {
                return MagRes.ResourceManager.GetString("IDS_PO_TIMEOUT");
            }
            else if (eResult == eSPO_RESULT.eSPO_RESULT_ERROR_DYNAMIC_VOLUME)
            {
                return MagRes.ResourceManager.GetString("IDS_PO_NO_SUPPORT_DYNAMIC");
            }
            else if (eResult == eSPO_RESULT.eSPO_RESULT_ERROR_NO_NTFS_VOLUME)
            {
                return MagRes.ResourceManager.GetString("IDS_PO_NTFS_SUPPORT_ONLY");
            }
            else if (eResult == eSPO_RESULT.eSPO_RESULT_ERROR_NO_VOLUME)
            {
                return MagRes.ResourceManager.GetString("IDS_PO_NO_VOLUME");
            }
            else if (eResult == eSPO_RESULT.eSPO_RESULT_ERROR_DISK_LOCKED)
            {
                return MagRes.ResourceManager.GetString("IDS_PO_LOCKED");
            }
            else if (eResult == eSPO_RESULT.eSPO_RESULT_ERROR_NO_DISK)
            {
                // A missing disk shares the "failed to retrieve disk info" text with
                // eSPO_RESULT_ERROR_FAIL_TO_SCAN_DISK_INFO.
                return MagRes.ResourceManager.GetString("IDS_PO_FAIL_TO_RETRIEVE_DISK_INFO");
            }
            else if (eResult == eSPO_RESULT.eSPO_RESULT_ERROR_NO_LOGICAL_VOL)
            {
                // A missing logical volume reuses the same text as eSPO_RESULT_ERROR_NO_VOLUME, so
                // the user cannot tell these two cases apart.
                return MagRes.ResourceManager.GetString("IDS_PO_NO_VOLUME");
            }
            else if (eResult == eSPO_RESULT.eSPO_RESULT_ERROR_DEV_TRIM_NOT_SUPPORTED)
            {
                return MagRes.ResourceManager.GetString("IDS_PO_DEV_NOT_SUPPORTED_TRIM");
            }
            else if (eResult == eSPO_RESULT.eSPO_RESULT_ERROR_FAIL_TO_SCAN_DISK_INFO)
            {
                return MagRes.ResourceManager.GetString("IDS_PO_FAIL_TO_RETRIEVE_DISK_INFO");
            }
            // This is reached for eSPO_RESULT_UNKNOWN, for eSPO_RESULT_AVAILABLE, and for any byte
            // value cast to the enum that has no member.
            return "";
        }
    }

    /// <summary>
    /// The enum is backed by a byte, and its values count up from 0. For example, COMPLETE is 2 and
    /// FAIL_TO_SCAN_DISK_INFO is 13.
    /// </summary>
    enum eSPO_RESULT : byte
    {
        eSPO_RESULT_UNKNOWN = 0,
        /// <summary>
        /// AVAILABLE is not a target in m_errMsgMap and has no branch in ExtractMessage, so its
        /// message is the empty string.
        /// </summary>
        eSPO_RESULT_AVAILABLE,
        eSPO_RESULT_COMPLETE,
        eSPO_RESULT_COMPLETE_WITH_ERROR,
        eSPO_RESULT_ERROR,
        eSPO_RESULT_ERROR_TIME_LIMIT,
        eSPO_RESULT_ERROR_DYNAMIC_VOLUME,
        eSPO_RESULT_ERROR_NO_NTFS_VOLUME,
        eSPO_RESULT_ERROR_NO_VOLUME,
        eSPO_RESULT_ERROR_DISK_LOCKED,
        eSPO_RESULT_ERROR_NO_DISK,
        eSPO_RESULT_ERROR_NO_LOGICAL_VOL,
        eSPO_RESULT_ERROR_DEV_TRIM_NOT_SUPPORTED,
        eSPO_RESULT_ERROR_FAIL_TO_SCAN_DISK_INFO
    }

}
