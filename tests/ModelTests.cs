/*
 * Checks the data-security replies sent back over Bridge, then the drive index rules of
 * PRContextValues and the sort order and text of CategoryInfo. SendDS builds one request per call,
 * serializes it and requires that exactly one reply came back, so any extra reply fails the test
 * at Single(). The e-drive test depends on call order, because a set request changes what later
 * status requests on the same disk report. The last two tests use no bridge.
 */
using System.Collections.Generic;
using System.Linq;
using DSP;
using JALVATO;
using Newtonsoft.Json;
using PRP;
using Xunit;

namespace Tests
{
    public class ModelTests
    {
        /// <summary>
        /// Status calls leave enable at its default of false, so only the set calls vary it.
        /// </summary>
        private static DSMsg.DSFeatMsg SendDS(DSMsg.DSPresMsg.eDSP2FCmd_Type command, uint disk, bool enable = false)
        {
            DSMsg.DSPresMsg msg = new DSMsg.DSPresMsg { DS_CMD_TYPE = command };
            msg.DS_DISK_INFO = new DSMsg.DSPresMsg.DATA_SECURITY_DEV_INFO { DS_DEVINDEX = disk, DS_SET_EDRIVE = enable };
            // The predicate accepts every reply, so any reply may end the wait; Single() then
            // requires the list to hold exactly one.
            List<string> replies = Bridge.Request(DSMsg.DSCommon.GetGUID(), JsonConvert.SerializeObject(msg, Formatting.Indented), reply => true);
            return JsonConvert.DeserializeObject<DSMsg.DSFeatMsg>(replies.Single());
        }

        [Fact]
        public void EDriveStatusFollowsTheSwitchUnlessUnsupported()
        {
            // Disk 1 starts with both e-drive and class 0 reported as disabled.
            DSMsg.DSFeatMsg status = SendDS(DSMsg.DSPresMsg.eDSP2FCmd_Type.eDSP2FCmd_REQ_STATUS, 1);
            Assert.Equal(DSMsg.DSFeatMsg.eDSF2PResp_Type.eDSF2PResp_DSSTATUS, status.RESP_TYPE);
            Assert.Equal(eDSC_Status.eDSC_Status_Disabled, status.DS_RESULT.EDRIVE);
            Assert.Equal(eDSC_Status.eDSC_Status_Disabled, status.DS_RESULT.CLASS0);

            DSMsg.DSFeatMsg set = SendDS(DSMsg.DSPresMsg.eDSP2FCmd_Type.eDSP2FCmd_REQ_SET_EDRIVE, 1, true);
            Assert.Equal(DSMsg.DSFeatMsg.eDSF2PResp_Type.eDSF2PResp_SET_EDRIVE, set.RESP_TYPE);
            Assert.Equal(eDSC_Err.eDSC_Err_SUCCESS, set.DS_RESULT.SET_EDRIVE);
            // The switch persists between requests: after the successful set, a new status request
            // reports Supported instead of Disabled.
            Assert.Equal(eDSC_Status.eDSC_Status_Supported, SendDS(DSMsg.DSPresMsg.eDSP2FCmd_Type.eDSP2FCmd_REQ_STATUS, 1).DS_RESULT.EDRIVE);
            // Switching back off returns disk 1 to the Disabled state the opening asserts expect,
            // which the next status read confirms.
            SendDS(DSMsg.DSPresMsg.eDSP2FCmd_Type.eDSP2FCmd_REQ_SET_EDRIVE, 1, false);
            Assert.Equal(eDSC_Status.eDSC_Status_Disabled, SendDS(DSMsg.DSPresMsg.eDSP2FCmd_Type.eDSP2FCmd_REQ_STATUS, 1).DS_RESULT.EDRIVE);

            // Disk 2 rejects the set with FAIL and its status reads Not_Supported, so the status
            // of a rejected disk does not follow the switch.
            Assert.Equal(eDSC_Err.eDSC_Err_FAIL, SendDS(DSMsg.DSPresMsg.eDSP2FCmd_Type.eDSP2FCmd_REQ_SET_EDRIVE, 2, true).DS_RESULT.SET_EDRIVE);
            Assert.Equal(eDSC_Status.eDSC_Status_Not_Supported, SendDS(DSMsg.DSPresMsg.eDSP2FCmd_Type.eDSP2FCmd_REQ_STATUS, 2).DS_RESULT.EDRIVE);
        }

        [Fact]
        public void RevertContextKeepsItsIndexRules()
        {
            PRContextValues context = new PRContextValues();
            context.DriveInfoList.Add(new PRP.DriveInfo { ModelName = "A" });

            // A negative index is clamped to 0 rather than stored, so the single drive becomes
            // selected.
            context.DriveIndex = -1;
            Assert.Equal(0, context.DriveIndex);
            Assert.Equal("A", context.SelectedDrive.ModelName);
            // Index 1 is one past the end of a one-item list, and SelectedDrive gives null instead
            // of throwing.
            context.DriveIndex = 1;
            Assert.Null(context.SelectedDrive);
        }

        [Fact]
        public void CategoriesSortAndDescribeThemselves()
        {
            // The categories are listed out of their expected order, so the assertion below passes
            // only if each CategoryInfo's Order ranks them.
            CategoryInfo[] legend = new[] { eCategory.OP_Unallocated, eCategory.PrimaryPartition, eCategory.AllPartition, eCategory.OPSettingRangeCustom }
                .Select(category => new CategoryInfo { Category = category })
                .OrderBy(info => info.Order)
                .ToArray();

            Assert.Equal(new[] { eCategory.AllPartition, eCategory.PrimaryPartition, eCategory.OPSettingRangeCustom, eCategory.OP_Unallocated }, legend.Select(info => info.Category));
            Assert.Equal("Primary partition", legend[1].Description);
            // The custom range shares its description with the recommended range, so the legend
            // text is compared with that entry instead of a literal.
            Assert.Equal(new CategoryInfo { Category = eCategory.OPSettingRangeRecommended }.Description, legend[2].Description);
            // A value outside the named categories gets Order -1.
            Assert.Equal(-1, new CategoryInfo { Category = (eCategory)99 }.Order);
        }
    }
}
