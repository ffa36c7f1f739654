/*
 * The system notice message the engine sends through UIMPW's notice event: compatibility issues
 * for all drives (COMMON) or for one drive by model and serial. FEEDBACK is UTF-8 text, sent as
 * base64 bytes.
 */
using System.Collections.Generic;

namespace MagRes
{
    public class NotiMsg_SysNotice
    {
        public List<SystemNoticeInfo> SYS_NOTICE { get; set; } = new List<SystemNoticeInfo>();

        public class SystemNoticeInfo
        {
            public enum eSYS_NOTICE_LEV : uint
            {
                eSYS_NOTICE_LEV_WARNING,
                eSYS_NOTICE_LEV_RECOMMEND,
                eSYS_NOTICE_LEV_STRONG_RECOMMED
            }

            public bool COMMON { get; set; }
            public string MODEL { get; set; }
            public string SERIAL { get; set; }
            public string STATE { get; set; }
            public string ITEM { get; set; }
            public eSYS_NOTICE_LEV LEVEL { get; set; }
            public byte[] FEEDBACK { get; set; }
        }
    }
}
