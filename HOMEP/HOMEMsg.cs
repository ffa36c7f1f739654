/*
 * Defines the messages between the home view and the home feature: a request for every drive's
 * basic information, and the reply with one entry per drive.
 */
using System;
using System.Collections.Generic;
using HOMEP;

namespace HOMEMsg
{
    public class HOMECommon
    {
        public static String GetGUID()
        {
            return "{C3E0F6A2-8B14-4D5A-A7E2-3F9B61D4C058}";
        }
    }

    public class HOMEPresMsg
    {
        public enum eHOMEP2FCmd_Type : uint
        {
            eHOMEP2FCmd_UNKNOWN_CMD = 0,
            eHOMEP2FCmd_HOME_REQ_BASIC_INFO = 1
        }

        public eHOMEP2FCmd_Type HOME_CMD_TYPE { get; set; }
    }

    public class HOMEFeatMsg
    {
        public class HOME_RESP_DISK_INFO
        {
            public String MODEL { get; set; }
            public eInterfaceType INTERFACE_TYPE { get; set; }
            public eHealthStatus HEALTH_STATUS { get; set; }
            /// <summary>
            /// Terabytes written.
            /// </summary>
            public double TBW { get; set; }
            public UInt64 TOTAL_SPACE { get; set; }
            public UInt64 FREE_SPACE { get; set; }
            public UInt64 USED_SPACE { get; set; }
            public UInt16 TEMPERATURE { get; set; }
        }

        public List<HOME_RESP_DISK_INFO> BASIC_DISKINFO { get; set; }
    }
}
