/*
 * Supplies canned data for the scan page. Scan reads a JSON file on a thread-pool task and passes
 * its whole text to ScanDoneHandler, and GetIssueList builds four sample compatibility issues. The
 * handler is raised on the worker thread, not on the caller's, so a subscriber that updates UI
 * must marshal the call itself.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;

namespace SCP
{
    class DummyMock
    {
        public delegate void ScanHandler(string message);
        public event ScanHandler ScanDoneHandler;

        public void Scan()
        {
            Task.Run(() =>
            {
                DoScan();
            });
        }

        private void DoScan()
        {
            // The path is relative, so it resolves against the process's current directory. If the
            // file can't be read, ReadAllText throws inside the task and ScanDoneHandler is not
            // raised.
            var message = File.ReadAllText("../Dev/App/SC/SCP/Dummy.json");
            ScanDoneHandler?.Invoke(message);
        }


        private static System.Random random = new System.Random();

        public static ObservableCollection<CompatibilityIssue> GetIssueList()
        {
            var list = new ObservableCollection<CompatibilityIssue>();
            int count = 4;

            for (int i = 0; i < count; i++)
            {
                // random.Next(3) yields 0, 1 or 2, so each issue's Type is cast from one of those
                // three values. Every other field is the same on all four issues.
                list.Add(new CompatibilityIssue
                {
                    Type = (eType)random.Next(3),
                    Category = "Storage Driver",
                    Target = "IRST Version. 10.5.0.10",
                    Descriptions = new ObservableCollection<Description>
                        {
                            new Description{ Desc ="In the current system environment, some media features are limited because there is a possibility of compatibility problems when performing the Magician feature."},
                            new Description{ Desc="In order to perform the smooth media function, we recommend to modify the following measures."},
                            new Description{ Desc="Recommended Action: Please visit the site below and update the driver to the latest version."},
                        },

                    Link = "https://downloadcenter.intel.com/product/55005/"
                });
            }

            return list;
        }

    }
}
