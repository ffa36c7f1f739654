/*
 * Checks the replies to SEControl's USB requests over Bridge, and the drive and USB index rules of
 * SEContext. Context builds a fresh context with one supported drive on physical disk 1, so each
 * test changes its own copy. Requests go through the Bridge overload that takes a function
 * building the request text, all under one GUID read once for the class. The stick test depends on
 * UsbIndex choosing which listed stick the request targets.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;
using SEP;
using Xunit;

namespace Tests
{
    public class SEPTests
    {
        /// <summary>
        /// Static, so the GUID is fetched once and shared by every test in the class.
        /// </summary>
        private static readonly string Guid = SEMsg.SECommon.GetGUID();

        private static SEContext Context()
        {
            SEContext context = new SEContext();
            // The USB info reply is expected to carry disk index 1, matching this drive's
            // PhyDiskNumber.
            context.DriveInfoList.Add(new DriveInfo { ModelName = "Quavilor SSD Q5 500GB", PhyDiskNumber = 1, IsFeatSupported = true });
            return context;
        }

        private static SEMsg.SEFeatMsg Read(string reply)
        {
            return JsonConvert.DeserializeObject<SEMsg.SEFeatMsg>(reply);
        }

        [Fact]
        public void UsbInfoRequestListsTheSticksWithTheirNames()
        {
            // The builder gets its own fresh context, and the predicate accepts the first reply.
            List<string> replies = Bridge.Request(Guid, () => new SEControl().CreateGetUSBInfoRequest(Context()), reply => true);

            SEMsg.SEFeatMsg info = Read(replies.Single());
            Assert.Equal(SEMsg.SEFeatMsg.eSEF2PResp_Type.eSEF2PResp_USBINFO, info.RESP_TYPE);
            Assert.Equal(1, info.DISK_INDEX);
            // Volume and drive fields arrive as byte arrays and are decoded as UTF-8 text for
            // comparison.
            Assert.Equal(new[] { "BOOTKEY (F:)", "OLDSTICK (G:)" }, info.USB_LIST.Select(usb => Util.GetUTF8StringFromBytes(usb.USB_INFO_VOLUME)));
            Assert.Equal("F:\\", Util.GetUTF8StringFromBytes(info.USB_LIST[0].USB_INFO_DRIVE));
            // A null byte array decodes to the N/A placeholder instead of throwing.
            Assert.Equal("N/A", Util.GetUTF8StringFromBytes(null));
        }

        [Fact]
        public void MakingTheStickRunsToSuccessOrFailsOnATooSmallStick()
        {
            SEContext context = Context();
            // The list mirrors the two sticks that the USB info reply names, so UsbIndex picks
            // which one the request targets.
            context.UsbInfoList = new ObservableCollection<UsbInfo>
            {
                new UsbInfo { VolumeLetter = "F:\\", VolumeName = "BOOTKEY (F:)" },
                new UsbInfo { VolumeLetter = "G:\\", VolumeName = "OLDSTICK (G:)" },
            };

            context.UsbIndex = 0;
            // Progress replies are kept, and the first reply of any other type ends the
            // collection; here that reply must be the success reply.
            List<string> replies = Bridge.Request(Guid, () => new SEControl().CreateUsbBootableRequest(context),
                reply => Read(reply).RESP_TYPE != SEMsg.SEFeatMsg.eSEF2PResp_Type.eSEF2PResp_PROGRESS);
            // After the request, the selected drive reports its USB progress as running.
            Assert.True(context.SelectedDrive.IsUsbProgressRunning);
            Assert.True(replies.Count > 1);
            Assert.Equal(SEMsg.SEFeatMsg.eSEF2PResp_Type.eSEF2PResp_SUCCESS, Read(replies.Last()).RESP_TYPE);

            // The second stick gets one error reply, FAIL_TO_USB, with no progress replies first.
            context.UsbIndex = 1;
            replies = Bridge.Request(Guid, () => new SEControl().CreateUsbBootableRequest(context), reply => true);
            Assert.Equal(SEMsg.SEFeatMsg.eSEF2PResp_Type.eSEF2PResp_ERROR, Read(replies.Single()).RESP_TYPE);
            Assert.Equal(SEMsg.SEFeatMsg.eSEF2PErr_Type.eSEF2PErr_FAIL_TO_USB, Read(replies.Single()).ERR_TYPE);
        }

        [Fact]
        public void ContextIndexesKeepTheirRules()
        {
            SEContext context = Context();
            // A negative drive index is clamped to 0, as in PRContextValues, so the only drive
            // stays selected.
            context.DriveIndex = -1;
            Assert.Equal(0, context.DriveIndex);
            Assert.NotNull(context.SelectedDrive);
            context.DriveIndex = 1;
            Assert.Null(context.SelectedDrive);

            // A stick is added so that index 0 has an entry to select.
            context.UsbInfoList.Add(new UsbInfo());
            context.UsbIndex = 0;
            Assert.NotNull(context.SelectedUsb);
            // Unlike the drive index, -1 is stored as given and leaves no stick selected.
            context.UsbIndex = -1;
            Assert.Equal(-1, context.UsbIndex);
            Assert.Null(context.SelectedUsb);
        }
    }
}
