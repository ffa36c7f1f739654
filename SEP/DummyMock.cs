/*
 * Builds a fixed context of three drives and three USB volumes and hands it to the subscribed
 * RequestDoneCallback, queued on that subscriber's UI dispatcher. The drives are one list for
 * every reply, so the page keeps its drives and their selection from one reply to the next.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using static SEP.SEMsg;

namespace SEP
{
    internal class DummyMock
    {
        public delegate void RequestDoneCallback(SEContext contextValues);

        public event RequestDoneCallback W2AMessageCallbackEvent;

        private static readonly ObservableCollection<DriveInfo> drives = new ObservableCollection<DriveInfo>();

        public void PushMessageP2F(string guid, string message)
        {
            var contextValues = new SEContext();
            contextValues.DriveIndex = 0;
            contextValues.UsbIndex = 0;
            contextValues.DriveInfoList = drives;

            // Each pass adds one drive and one USB volume, so both lists end with three entries
            // and index 0 is valid in each.
            for (int i = 0, cnt = 3; i < cnt; i++)
            {
                if (drives.Count < cnt)
                {
                    drives.Add(new DriveInfo { ModelName = "Quavilor SSD 840 EVO " + i, PhyDiskNumber = (uint)i, IsFeatSupported = true });
                }

                contextValues.UsbInfoList.Add(new UsbInfo
                {
                    VolumeLetter = Convert.ToString((char)(105 + i)),
                    VolumeName = "Quavilor USB #" + i
                });
            }

            // Delivery happens only when the handler's target is a UserControl; BeginInvoke queues
            // the call, so the handler runs after PushMessageP2F has returned.
            if (W2AMessageCallbackEvent != null)
            {
                object obj = W2AMessageCallbackEvent.Target;
                UserControl userControl = (obj as UserControl);

                if (userControl != null)
                {
                    userControl.Dispatcher.BeginInvoke(W2AMessageCallbackEvent, contextValues);
                }
            }
        }
    }
}
