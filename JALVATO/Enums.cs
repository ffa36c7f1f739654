/*
 * The over-provisioning model's enums: the legend categories, the setting mode, the feature's
 * result and the file system of a volume.
 */
namespace JALVATO
{
    public enum eCategory
    {
        AllPartition,
        PrimaryPartition,
        LogicalPartition,
        ExtendedPartition,
        OPSettingPartition,
        OPSettingRangeRecommended,
        OPSettingRangeCustom,
        OP_Unallocated
    }

    public enum eMode
    {
        Automatic,
        Custom
    }

    public enum OVGFeatResult
    {
        OVER_PROVISIONING_SUCCESS
    }

    public enum eFSType
    {
        ePART_UNKNOWN
    }
}
