/*
 * Defines the JSON message shapes passed between the presentation and feature sides of the
 * data-security feature: DSFeatMsg carries a status result inward, DSPresMsg carries a command
 * outward, and DSCommon gives the fixed identifier sent with each command.
 */
namespace DSP
{
    public class DSMsg
    {
        //
        // DSF(feature) -> DSP(presentation)
        //
        public class DSFeatMsg
        {
            public enum eDSF2PResp_Type : uint
            {
                eDSF2PResp_DSSTATUS = 0,
                eDSF2PResp_SET_EDRIVE,
            }

            public eDSF2PResp_Type RESP_TYPE { get; set; }
            public DATA_SECURITY_RESULT_VAL DS_RESULT { get; set; }

            public class DATA_SECURITY_RESULT_VAL
            {
                public eDSC_Status CLASS0 { get; set; }
                public eDSC_Status TCG { get; set; }
                public eDSC_Status EDRIVE { get; set; }
                /// <summary>
                /// STATUS and SET_EDRIVE hold error codes, while the three above hold feature
                /// statuses.
                /// </summary>
                public eDSC_Err STATUS { get; set; }
                public eDSC_Err SET_EDRIVE { get; set; }
            }

        }
        //
        // DSP(presentation) -> DSF(feature)
        //
        public class DSPresMsg
        {
            public enum eDSP2FCmd_Type : uint
            {
                eDSP2FCmd_REQ_STATUS = 0,
                eDSP2FCmd_REQ_SET_EDRIVE,
                eDSP2FCmd_UNKNOWN_CMD,
            }

            public eDSP2FCmd_Type DS_CMD_TYPE { get; set; }
            public DATA_SECURITY_DEV_INFO DS_DISK_INFO { get; set; }

            public class DATA_SECURITY_DEV_INFO
            {
                /// <summary>
                /// Public fields rather than properties; Newtonsoft serializes both.
                /// </summary>
                public uint DS_DEVINDEX;
                public bool DS_SET_EDRIVE;
            }
        }

        public class DSCommon
        {
            public static string GetGUID()
            {
                return "{1E07B29A-BF4B-4BBB-A175-C8A3C12BB9C3}";
            }
        }
    }

    /// <summary>
    /// Members here and in eDSC_Status take values from 0 in declaration order, and Newtonsoft
    /// writes them as numbers by default, so reordering changes the values exchanged.
    /// </summary>
    public enum eDSC_Err : uint
    {
        eDSC_Err_SUCCESS = 0,
        eDSC_Err_FAIL,
        eDSC_Err_UNKNOWN,
        eDSC_Err_CMD_EXCEPT,
        eDSC_Err_STD_EXCEPT
    }

    public enum eDSC_Status : uint
    {
        eDSC_Status_Supported = 0,
        eDSC_Status_Enabled,
        eDSC_Status_Disabled,
        eDSC_Status_Not_Supported,
        eDSC_Status_NextFW_Supported,
        eDSC_Status_UNKNOWN
    }
}
