/*
 * Builds three sample performance-optimization entries on the first push and hands that one list,
 * on every push, asynchronously to the event's subscribers on a subscriber control's UI thread.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace POP
{
    class DummyMock
    {
        private Random random = new Random();
        private static readonly ObservableCollection<PerformanceOptimizationInfo> infoList = new ObservableCollection<PerformanceOptimizationInfo>();
        public delegate void RequestDoneCallback(POContextValues contextValues);
        public event RequestDoneCallback W2AMessageCallbackEvent;

        public void PushMessageP2F(string guid, string message)
        {

            POContextValues cv = new POContextValues();
            cv.DriveIndex = 0;
            cv.POInfoList = infoList;

            for (int i = infoList.Count; i < 3; i++)
            {
                PerformanceOptimizationInfo poi = new PerformanceOptimizationInfo();
                // Suffixes 0, 1 and 2 keep the three model names distinct.
                poi.ModelName = "Quavilor SSD 970 EVO 500GB " + i.ToString(); 
                poi.RAPIDStatus = PerformanceOptimizationInfo.eRAPIDStatus.Disabled;
                poi.TrimStatus = PerformanceOptimizationInfo.eTrimStatus.Enabled;
                poi.LatestResultTime = "YYYY. MM. DD. HH:MM:SS";

                cv.POInfoList.Add(poi);
            }

            if (W2AMessageCallbackEvent != null)
            {
                // A multicast delegate's Target is its last subscriber's target, so that
                // subscriber alone decides; if it isn't a UserControl, nothing is sent.
                var ucControl = W2AMessageCallbackEvent.Target as UserControl;
                // BeginInvoke queues the whole event delegate, every subscriber included, on that
                // control's dispatcher and returns at once.
                if (ucControl != null)
                    ucControl.Dispatcher.BeginInvoke(W2AMessageCallbackEvent, cv);
            }
        }
    }
}
