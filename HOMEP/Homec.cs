/*
 * Declares the uint-backed codes shared by request and reply messages: error kinds, health, TBW
 * status and interface type. Health uses 0 for GOOD, while the TBW and interface codes use 0 for
 * UNKNOWN. An unset health field therefore reads as GOOD, but the other fields read as UNKNOWN.
 */
namespace HOMEP
{
    public enum eHOMEC_ERR_TYPE : uint
    {
        eHOMEC_ERR_TYPE_UNKNOWN = 0x00,
        eHOMEC_ERR_FAIL = 0x01,
        eHOMEC_ERR_BENCHMARK_NO_FREE_SPACE_AVAILABLE = 0x02,
        eHOMEC_ERR_BENCHMARK_VOLUME_NOT_FOUND = 0x03,
        eHOMEC_ERR_BENCHMARK_VOLUME_NOT_FORMATTED = 0x04,
        eHOMEC_ERR_BENCHMARK_VOLUME_ACCESS_DENIED = 0x05,
        eHOMEC_ERR_BENCHMARK_EXCEED_TIME_LIMIT = 0x06,
        eHOMEC_ERR_BENCHMARK_UNABLE_GET_RESULT = 0x07,
    };

    public enum eHealthStatus : uint
    {
        eHealth_GOOD = 0x00,
        eHealth_WARN = 0x01,
        eHealth_BAD = 0x02,
        eHealth_UNKNOWN = 0x03
    };

    public enum eTBW_Status : uint
    {
        eTBW_Status_UNKNOWN = 0x00,
        eTBW_Status_GOOD = 0x01,
        eTBW_Status_WARN = 0x02,
        eTBW_Status_BAD = 0x03,
    };

    public enum eInterfaceType : uint
    {
        eInterface_UNKNOWN = 0x00,
        eInterface_SATA = 0x01,
        eInterface_NVMe = 0x02,
        eInterface_USB = 0x03,
    }
}
