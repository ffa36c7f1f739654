/*
 * Shows one SATA drive's health attribute rows in a bound list and can export them to CSV. The
 * caller passes the rows and model name to the constructor. The constructor sets the header texts,
 * binds the list, and switches to the no-result notice when the collection is null or empty. The
 * header texts are copied into a static title list, which the export handler later writes as the
 * CSV column row. It then writes one line per SmartInfo in the list's current items source.
 */
using MagRes;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DDP
{
    /// <summary>
    /// One attribute row, stored entirely as strings. Each setter raises PropertyChanged so a bound
    /// list cell refreshes when the value is reassigned.
    /// </summary>
    public class SmartInfo : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private string id;
        private string description;
        private string threshold;
        private string currentValue;
        private string worstval;
        private string rawdata;
        private string status;
        private string _byte;

        public string ID
        {
            get { return id; }
            set
            {
                id = value;
                this.NotifyPropertyChanged("ID");
            }
        }
        public string Description
        {
            get { return description; }
            set
            {
                description = value;
                this.NotifyPropertyChanged("Description");
            }
        }
        public string Threshold
        {
            get { return threshold; }
            set
            {
                threshold = value;
                this.NotifyPropertyChanged("Threshold");
            }
        }
        public string CurrentValue
        {
            get { return currentValue; }
            set
            {
                currentValue = value;
                this.NotifyPropertyChanged("CurrentValue");
            }
        }

        public string WorstValue
        {
            get { return worstval; }
            set
            {
                worstval = value;
                this.NotifyPropertyChanged("WorstValue");
            }
        }

        public string RawData
        {
            get { return rawdata; }
            set
            {
                rawdata = value;
                this.NotifyPropertyChanged("RawData");
            }
        }

        public string Status
        {
            get { return status; }
            set
            {
                status = value;
                this.NotifyPropertyChanged("Status");
            }
        }
        public string BYTE
        {
            get { return _byte; }
            set
            {
                _byte = value;
                this.NotifyPropertyChanged("BYTE");
            }
        }
    }

    public enum eSATA_Mode : uint
    {
        eSATA_MODE_UNKNOWN = 0,
        eSATA_MODE_AHCI = 1,
        eSATA_MODE_NON_AHCI = 2
    };

    public enum eHealthStatus : uint
    {
        eHealth_GOOD = 0,
        eHealth_WARN = 1,
        eHealth_BAD = 2,
        eHealth_UNKNOWN = 3
    };

    public enum eTBW_Status : uint
    {
        eTBW_Status_UNKNOWN = 0,
        eTBW_Status_GOOD = 1,
        eTBW_Status_WARN = 2,
        eTBW_Status_BAD = 3,
    };

    public enum eInterfaceType : uint
    {
        eInterface_UNKNOWN = 0,
        eInterface_SATA = 1,
        eInterface_NVMe = 2,
        eInterface_USB = 3
    };


    public partial class SMARTContentsSATA : UserControl
    {
        /// <summary>
        /// Static, so all instances share it and each constructor overwrites it. The export reads
        /// whatever the last constructor stored; since the titles are fixed strings, every instance
        /// stores the same values.
        /// </summary>
        private static IList<string> attrTitleList;

        /// <summary>
        /// Written only into the model-name line of the CSV export.
        /// </summary>
        private string _modelName = "";

        public SMARTContentsSATA(ObservableCollection<SmartInfo> smartValues, string modelName)
        {
            InitializeComponent();
            // Must run before attrTitleList is built below, because that list copies the header
            // TextBlock texts that this call fills in.
            InitializeStrings();

            lbSMARTValues.ItemsSource = smartValues;

            // A null collection also takes this branch, so the export button is disabled and
            // btnExport_Click is not reached through the UI.
            if (smartValues == null || smartValues.Count == 0)
                SetNoResult();

            attrTitleList = new List<string>()
            { txtID.Text, txtDescript.Text, txtThreshold.Text,
                txtCurVal.Text, txtWrstVal.Text, txtRawdata.Text, txtStatus.Text };

            _modelName = modelName;
        }
        /// <summary>
        /// Reverses SetNoResult: shows the table area, hides the notice and re-enables export.
        /// </summary>
        public void SetResultVisible()
        {
            layoutContents.Visibility = Visibility.Visible;
            layoutNoResult.Visibility = Visibility.Hidden;
            btnExport.IsEnabled = true;
        }

        public void SetNoResult()
        {
            layoutContents.Visibility = Visibility.Hidden;
            layoutNoResult.Visibility = Visibility.Visible;
            btnExport.IsEnabled = false;
        }
		
        /// <summary>
        /// Column headers are fixed English strings. Only the export button and the no-result
        /// notice come from ResourceManager.
        /// </summary>
        private void InitializeStrings()
        {
            this.btnExport.Content = ResourceManager.GetString("IDS_EXPORT");
            this.btnExport.Tag = ResourceManager.GetString("IDS_EXPORT");

            this.txtID.Text = "ID";
            this.txtDescript.Text = "Description";
            this.txtThreshold.Text = "Threshold";
            this.txtCurVal.Text = "Current Value";
            this.txtWrstVal.Text = "Worst Value";
            this.txtRawdata.Text = "Raw Data";
            this.txtStatus.Text = "Status";
            this.txtNoResult.Text = ResourceManager.GetString("IDS_NO_RESULT");
        }
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            DateTime now = System.DateTime.Now;
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "Comma Separated Values(*.csv) | *.csv || ";
            // The default name is the localized SMART title, then "(SATA)_", then the date as
            // eight digits in yyyyMMdd form.
            dlg.FileName = ResourceManager.GetString("IDS_HOME_SMART_BTN_TXT") + "(SATA)_" + now.ToString("yyyyMMdd");

            if (dlg.ShowDialog() == true)
            {
                // FileMode.Create replaces any existing file at the chosen path before the items
                // source is checked. Both are released even when a write fails.
                using FileStream fs = new FileStream(dlg.FileName, FileMode.Create, FileAccess.ReadWrite);
                using StreamWriter sw = new StreamWriter(fs, Encoding.UTF8);
                ObservableCollection<SmartInfo> data = lbSMARTValues.ItemsSource as ObservableCollection<SmartInfo>;
                if (data == null)
                {
                    sw.Close();
                    fs.Close();
                    return;
                }
                // The file starts with three two-cell preamble lines: the title and the date as
                // yyyy.MM.dd, the model name, and the drive type.
                sw.Write(ResourceManager.GetString("IDS_HOME_SMART_BTN_TXT") + ",");
                sw.Write(now.ToString("yyyy.MM.dd"));
                sw.WriteLine();
                sw.Write(ResourceManager.GetString("IDS_MODEL_NAME") + "," + _modelName);
                sw.WriteLine();
                sw.Write("Drive Type, SATA");
                sw.WriteLine();
                // The title row begins with the result label, so the attribute titles start in the
                // second column. Each title is followed by a comma, which leaves a trailing empty
                // cell.
                sw.Write(ResourceManager.GetString("IDS_RESULT") + ",");

                foreach (string attrTitle in attrTitleList)
                {
                    sw.Write(attrTitle + ",");
                }

                sw.WriteLine();
                // Each data row begins with an empty cell so its values line up under the titles.
                // For example, a row is written as
                // ",ID,Description,Threshold,Current,Worst,Raw,Status" and ends with "\n". Values
                // are written as they are, without quoting.
                foreach (SmartInfo info in data)
                {
                    sw.Write(",");
                    sw.Write(info.ID + ",");
                    sw.Write(info.Description + ",");
                    sw.Write(info.Threshold + ",");
                    sw.Write(info.CurrentValue + ",");
                    sw.Write(info.WorstValue + ",");
                    sw.Write(info.RawData + ",");
                    sw.Write(info.Status + "\n");
                }
                // The writer is flushed and both streams are closed before the success popup is
                // shown.
                sw.Flush();
                sw.Close();
                fs.Close();
                MagPopup popup = new MagPopup(this, MagPopup.LayoutType.OneTextOneButton)
                {
                    PopupTitle = ResourceManager.GetString("IDS_SAVE"),
                    PopupMessage = ResourceManager.GetString("IDS_SAVE_SUCCESS")
                };
                popup.ShowPopup();
            }
        }
        /// <summary>
        /// Clearing every selection as soon as it happens keeps rows from staying highlighted. The
        /// resulting second SelectionChanged finds nothing selected, so the handler stops there.
        /// </summary>
        private void lbSMARTValues_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            lbSMARTValues.UnselectAll();
        }

        /// <summary>
        /// Marking every tunnelling key event handled stops keyboard input from reaching the list
        /// and button inside this control.
        /// </summary>
        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }
    }
}
