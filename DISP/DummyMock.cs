/*
 * Stands in for the scan feature in dummy mode: each push builds a context of three sample drives
 * with their full block grids and hands it straight to the subscribers.
 */
using System.Collections.ObjectModel;

namespace DISP
{
    class DummyMock
    {
        public delegate void RequestDoneHandler(DISContextValues contextValues);
        public event RequestDoneHandler W2AMessageCallbackEvent;

        public void PushMessageP2F(string guid, string message)
        {
            DISContextValues contextValues = new DISContextValues();
            ObservableCollection<DriveInfo> drives = new ObservableCollection<DriveInfo>();
            for (int index = 0; index < 3; index++)
            {
                DriveInfo drive = new DriveInfo
                {
                    ModelName = "Quavilor SSD Q5 500GB " + index,
                    DeviceType = eDeviceType.Sata,
                    Capacity = 500107862016,
                    HasAvailVol = true,
                    HasEnoughSpace = true,
                    ShortExpectedTime = 120,
                    ExtendedExpectedTime = 1800,
                };
                for (int block = 0; block < DiagnosticScan.RESULT_BLK_COUNT; block++)
                {
                    drive.FullAnalysisUnitList.Add(new AnalysisUnit());
                    drive.ShortAnalysisUnitList.Add(new AnalysisUnit());
                }
                drives.Add(drive);
            }
            contextValues.DriveInfoList = drives;
            contextValues.DriveIndex = 0;

            W2AMessageCallbackEvent?.Invoke(contextValues);
        }
    }
}
