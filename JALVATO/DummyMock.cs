/*
 * Fakes a drive-query backend: each call to PushMessageP2F ignores its arguments, builds a fixed
 * three-drive context and hands it straight to subscribers of W2AMessageCallbackEvent.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Threading;

namespace JALVATO
{
    class DummyMock
    {
        private Random random = new Random();

        #region Event Callback RequestDone

        public delegate void RequestDoneCallback(OPContextValues contextValues);
        public event RequestDoneCallback W2AMessageCallbackEvent;

        public void PushMessageP2F(string guid, string message)
        {
            OPContextValues mockContextValues = new OPContextValues();
            mockContextValues.DriveIndex = 0;
            mockContextValues.DriveInfoList = new ObservableCollection<DriveInfo>();
            for (int i = 0; i < 3; i++)
            {
                DriveInfo di = new DriveInfo();
                di.DevicePhysicalNumber = i;
                di.ModelName = "SAMSUNG SSD 850 EVO 250GB " + i;
                // Drive 1 is skipped here, so its Volumes keeps whatever default DriveInfo gives
                // it.
                if (i != 1)
                {
                    di.Volumes = new ObservableCollection<VolumeInfo>();                    
                }

                mockContextValues.DriveInfoList.Add(di);
            }

            // Handlers run synchronously on the caller's thread before this method returns.
            W2AMessageCallbackEvent(mockContextValues);

        }
        #endregion
    }
}
