/*
 * Code-behind for the NVMe attribute view. It shows the given SmartInfo rows in a list, switches
 * to a no-result message when there are none, and writes the rows to a CSV file on export. The
 * constructor sets the header texts first and then copies them into attrTitleList, which the
 * export writes as the column header row. The list and the keyboard are made inert: selections are
 * cleared as soon as they happen, and every key press is swallowed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.IO;

namespace DDP
{
    /// <summary>
    /// SMART 정보 Data.
    /// </summary>
    public partial class SMARTContentsNVMe : UserControl
    {
        /// <summary>
        /// Static, so all instances share it, and each constructor overwrites it with its own
        /// header texts.
        /// </summary>
        private static IList<string> attrTitleList;
        private string _modelName = "";

        public SMARTContentsNVMe(ObservableCollection<SmartInfo> smartValues, string modelName)
        {
            InitializeComponent();
            // Must run before attrTitleList is filled below, because that list copies these header
            // texts.
            InitializeStrings();

            lbSMARTValues.ItemsSource = smartValues;
            // Null or empty input switches the view to the no-result message and disables export.
            // The list is still bound.
            if (smartValues == null || smartValues.Count == 0)
            {
                //데이터가 없기 때문에 결과값 없음.
                SetNoResult();
            }
            attrTitleList = new List<string> {
                txtByte.Text,
                txtDescript.Text,
                txtRawData.Text,
                txtStatus.Text
            };
            _modelName = modelName;
        }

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

        #region Initialize
        private void InitializeStrings()
        {
            btnExport.Content = MagRes.ResourceManager.GetString("IDS_EXPORT");
            btnExport.Tag = MagRes.ResourceManager.GetString("IDS_EXPORT");

            txtByte.Text = "Byte";
            txtDescript.Text = "Description";
            txtRawData.Text = "Raw Data";
            txtStatus.Text = "Status";
            txtNoResult.Text = MagRes.ResourceManager.GetString("IDS_NO_RESULT");
        }
        #endregion

        //save button
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            // Read once so the file name and the date written inside the file agree.
            DateTime timeNow = DateTime.Now;
            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
            dialog.Filter = "Comma Separated Values(*.csv) | *.csv || ";
            // Example name: IDS_HOME_SMART_BTN_TXT, then "(NVMe)_", then the date as yyyyMMdd.
            dialog.FileName = MagRes.ResourceManager.GetString("IDS_HOME_SMART_BTN_TXT") + "(NVMe)_" + timeNow.ToString("yyyyMMdd");

            if (dialog.ShowDialog() == true)
            {
                // FileMode.Create replaces an existing file. With Encoding.UTF8, StreamWriter
                // starts the file with a byte order mark. Both are released even when a write fails.
                using FileStream fileStream = new FileStream(dialog.FileName, FileMode.Create, FileAccess.ReadWrite);
                using StreamWriter writer = new StreamWriter(fileStream, System.Text.Encoding.UTF8);

                var smartValues = this.lbSMARTValues.ItemsSource as ObservableCollection<SmartInfo>;
                // If the bound source is not an ObservableCollection<SmartInfo>, the file has
                // already been created and is left empty.
                if (smartValues == null)
                {
                    writer.Close();
                    fileStream.Close();
                    return;
                }

                 //csv 파일 기본 정보.
                writer.Write(MagRes.ResourceManager.GetString("IDS_HOME_SMART_BTN_TXT") + ",");
                writer.Write(timeNow.ToString("yyyy.MM.dd"));
                writer.WriteLine();
                writer.Write(MagRes.ResourceManager.GetString("IDS_MODEL_NAME") + "," + this._modelName);
                writer.WriteLine();
                writer.Write("Drive Type, NVMe");
                writer.WriteLine();

                 //Byte, Description ...
                writer.Write(MagRes.ResourceManager.GetString("IDS_RESULT") + ",");
                // Header row: IDS_RESULT, then each title followed by a comma, so the row ends in
                // a comma.
                foreach (var attrTitle in attrTitleList)
                {
                    writer.Write(attrTitle + ",");
                }
                writer.WriteLine();


                 //항목 테이블
                foreach (SmartInfo smart in smartValues)
                {
                    // The empty first cell puts each value under its title. Data rows end with
                    // "\n", while the header lines use WriteLine.
                    writer.Write(",");
                    writer.Write(smart.BYTE + ",");
                    writer.Write(smart.Description + ",");
                    writer.Write(smart.RawData + ",");
                    writer.Write(smart.Status + "\n");
                }

                writer.Flush();
                writer.Close();
                fileStream.Close();

                // The success popup appears only after the file has been flushed and closed.
                MagRes.MagPopup magPopup = new MagRes.MagPopup(this, MagRes.MagPopup.LayoutType.OneTextOneButton);
                magPopup.PopupTitle = MagRes.ResourceManager.GetString("IDS_SAVE");
                magPopup.PopupMessage = MagRes.ResourceManager.GetString("IDS_SAVE_SUCCESS");
                magPopup.ShowPopup();
            }
        }

        private void lbSMARTValues_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clears any selection as soon as it is made, so rows never stay selected.
            lbSMARTValues.UnselectAll();
        }

        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marks every key as handled in the tunneling preview, before child controls see it,
            // so the list ignores keyboard input.
            e.Handled = true;
        }
    }
}
