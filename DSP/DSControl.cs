/*
 * Drives the data-security panel of a drive view. SetDSLayout looks up four named controls in a
 * WPF visual tree. UpdateDiskDSInfo stores a drive's info and redraws the panel from its State,
 * mapping the eDrive status (and, for a disabled eDrive, the CLASS0 and TCG statuses) to a state
 * text and colour, description lines and a private driveEStatus. That driveEStatus sets the toggle
 * button and later decides the flag sent by RequestEDriveStateChange. SetDSLayout must run before
 * any update, since the control fields stay null until then, and UpdateDiskDSInfo must run before
 * a request, which reads driveDSInfo.Index.
 */
using MagRes;
using System;
using System.Windows;
using System.Windows.Media;
using CLI;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Newtonsoft.Json;
using System.Collections.ObjectModel;

namespace DSP
{
    public class DSControl
    {
        public enum eDriveStatusType : uint
        {
            eDriveStatus_NOT_USE = 0,
            eDriveStatus_HIDE,
            eDriveStatus_DISABLE,
            eDriveStatus_READY_TO_ENABLE,
        }

        /// <summary>
        /// Last drive passed to UpdateDiskDSInfo; its Index becomes the device index of every
        /// request.
        /// </summary>
        private DriveInfo driveDSInfo;
        /// <summary>
        /// Set only by UpdateDiskDSStateLayout; it stays eDriveStatus_NOT_USE (value 0) until the
        /// first update, and only eDriveStatus_READY_TO_ENABLE makes a request ask to set eDrive.
        /// </summary>
        private eDriveStatusType driveEStatus;

        private ToggleButton btnEncEnable;
        private Grid panelFWRNotSupportError;
        private ItemsControl txtDSDesc;
        private MagTextBlock txtDSState;

        /// <summary>
        /// Localized texts are read once, when each instance is constructed.
        /// </summary>
        private string DS_EDRIVE_DISABLED_DESC_NOT_AVAILABLE = ResourceManager.GetString("IDS_DS_EDRIVE_DISABLED_DESC_NOT_AVAILABLE");
        private string DS_READY_TO_ENABLE = ResourceManager.GetString("IDS_DS_READY_TO_ENABLE");
        private string DS_DISABLED = ResourceManager.GetString("IDS_DISABLED");
        private string DS_ENABLED = ResourceManager.GetString("IDS_ENABLED");
        private string DS_NOT_SUPPORTED = ResourceManager.GetString("IDS_NOT_SUPPORTED");
        private string DS_NOT_SUPPORTED_MODE_EDRIVE = ResourceManager.GetString("IDS_DS_NOT_SUPPORTED_MODE_EDRIVE");
        private string DS_FAIL = ResourceManager.GetString("IDS_FAIL");

        private string DS_READY_TO_ENABLED_DES1 = ResourceManager.GetString("IDS_DS_EDRIVE_SUPPORTED_DESC1");
        private string DS_READY_TO_ENABLED_DES2 = ResourceManager.GetString("IDS_DS_EDRIVE_SUPPORTED_DESC2");
        private string DS_ENABLED_DESC = ResourceManager.GetString("IDS_DS_EDRIVE_ENABLED_DESC");

        public DSControl()
        {

        }

        public void SetDSLayout(FrameworkElement layout )
        {
            // Each lookup yields null when no element of that type and name exists below layout,
            // and later updates would then throw on the null field.
            this.btnEncEnable = this.FindVisualChildByName<ToggleButton>(layout, "btnEncEnable");
            this.panelFWRNotSupportError = this.FindVisualChildByName<Grid>(layout, "panelFWRNotSupportError");
            this.txtDSDesc = this.FindVisualChildByName<ItemsControl>(layout, "txtDSDesc");
            this.txtDSState = this.FindVisualChildByName<MagTextBlock>(layout, "txtDSState");
        }

        public void RequestEDriveStateChange(UIMPW uimWrapper )
        {
            DSMsg.DSPresMsg msg = new DSMsg.DSPresMsg();
            msg.DS_CMD_TYPE = DSMsg.DSPresMsg.eDSP2FCmd_Type.eDSP2FCmd_REQ_SET_EDRIVE;
            msg.DS_DISK_INFO = new DSMsg.DSPresMsg.DATA_SECURITY_DEV_INFO();

            // For example, a Disabled eDrive with neither CLASS0 nor TCG enabled leaves
            // READY_TO_ENABLE and sends true; the Supported status leaves eDriveStatus_DISABLE
            // and, like every HIDE case, sends false.
            if (driveEStatus == eDriveStatusType.eDriveStatus_READY_TO_ENABLE)
            {
                msg.DS_DISK_INFO.DS_SET_EDRIVE = true;
            }
            else
            {
                msg.DS_DISK_INFO.DS_SET_EDRIVE = false;
            }
            msg.DS_DISK_INFO.DS_DEVINDEX = driveDSInfo.Index;

            // Newtonsoft writes the properties and public fields under their C# names, with enum
            // values as numbers by default.
            string sMessage = JsonConvert.SerializeObject(msg, Formatting.Indented);
            uimWrapper.PushMessageP2F(DSMsg.DSCommon.GetGUID(), sMessage);
        }

        public void UpdateDiskDSInfo(DriveInfo dsInfo)
        {
            this.driveDSInfo = dsInfo;
            UpdateDiskDSStateLayout(driveDSInfo.State);
        }

        public void UpdateDiskDSStateLayout(DSMsg.DSFeatMsg.DATA_SECURITY_RESULT_VAL state)
        {
            // Resets the controls on each call so settings from an earlier state, such as the
            // disabled button and visible panel of NextFW_Supported, do not carry over; the empty
            // description list stays when a case sets none.
            btnEncEnable.Visibility = Visibility.Visible;
            btnEncEnable.IsEnabled = true;
            panelFWRNotSupportError.Visibility = Visibility.Hidden;
            txtDSDesc.ItemsSource = StringUtil.SplitStringAsMsgList("");

            switch (state.EDRIVE)
            {
                case eDSC_Status.eDSC_Status_Disabled:
                    this.txtDSState.Text = this.DS_DISABLED;
                    this.txtDSState.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#e91a32"));

                    // eDrive is not offered while CLASS0 or TCG is already enabled, so the button
                    // is hidden and the not-available text shown.
                    if (state.CLASS0 == eDSC_Status.eDSC_Status_Enabled || state.TCG == eDSC_Status.eDSC_Status_Enabled)
                    {
                        this.driveEStatus = eDriveStatusType.eDriveStatus_HIDE;
                        this.txtDSDesc.ItemsSource = StringUtil.SplitStringAsMsgList(this.DS_EDRIVE_DISABLED_DESC_NOT_AVAILABLE);
                    }
                    else
                    {
                        this.driveEStatus = eDriveStatusType.eDriveStatus_READY_TO_ENABLE;
                        ObservableCollection<Message> readyMsg = StringUtil.SplitStringAsMsgList(this.DS_READY_TO_ENABLED_DES1);
                        // Appends the second description's lines to the same collection so both
                        // paragraphs display in order.
                        StringUtil.SplitStringAddToCollection(this.DS_READY_TO_ENABLED_DES2, readyMsg);
                        this.txtDSDesc.ItemsSource = readyMsg;
                    }
                    break;
                case eDSC_Status.eDSC_Status_Supported:
                    this.driveEStatus = eDriveStatusType.eDriveStatus_DISABLE;
                    this.txtDSState.Text = this.DS_READY_TO_ENABLE;
                    this.txtDSState.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#00aaff"));
                    ObservableCollection<Message> msg = StringUtil.SplitStringAsMsgList(this.DS_READY_TO_ENABLED_DES1);
                    StringUtil.SplitStringAddToCollection(this.DS_READY_TO_ENABLED_DES2, msg);
                    this.txtDSDesc.ItemsSource = msg;
                    break;
                case eDSC_Status.eDSC_Status_Enabled:
                    this.driveEStatus = eDriveStatusType.eDriveStatus_HIDE;
                    this.txtDSState.Text = this.DS_ENABLED;
                    this.txtDSState.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#00aaff"));
                    this.txtDSDesc.ItemsSource = StringUtil.SplitStringAsMsgList(this.DS_ENABLED_DESC);
                    break;
                case eDSC_Status.eDSC_Status_Not_Supported:
                    this.driveEStatus = eDriveStatusType.eDriveStatus_HIDE;
                    this.txtDSState.Text = this.DS_NOT_SUPPORTED;
                    this.txtDSState.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#e91a32"));
                    this.txtDSDesc.ItemsSource = StringUtil.SplitStringAsMsgList(this.DS_NOT_SUPPORTED_MODE_EDRIVE);
                    break;
                // The only case that disables the button and shows the firmware error panel; HIDE
                // then hides the button as well.
                case eDSC_Status.eDSC_Status_NextFW_Supported:
                    this.driveEStatus = eDriveStatusType.eDriveStatus_HIDE;
                    this.btnEncEnable.IsEnabled = false;
                    this.txtDSState.Text = this.DS_DISABLED;
                    this.txtDSState.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#e91a32"));
                    this.txtDSDesc.ItemsSource = StringUtil.SplitStringAsMsgList(this.DS_EDRIVE_DISABLED_DESC_NOT_AVAILABLE);
                    this.panelFWRNotSupportError.Visibility = Visibility.Visible;
                    break;
                // Reached for eDSC_Status_UNKNOWN and any value outside the enum; the description
                // stays empty.
                default:
                    this.driveEStatus = eDriveStatusType.eDriveStatus_HIDE;
                    this.txtDSState.Text = this.DS_FAIL;
                    this.txtDSState.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#e91a32"));
                    break;
            }
            UpdateEncryptBtnStatus(this.driveEStatus);
        }

        /// <summary>
        /// Sets only the toggle's visibility and check state: DISABLE checks it, READY_TO_ENABLE
        /// unchecks it, and NOT_USE leaves it as the reset in UpdateDiskDSStateLayout left it,
        /// visible and enabled.
        /// </summary>
        private void UpdateEncryptBtnStatus(eDriveStatusType driveStatus)
        {
            switch (driveStatus)
            {
                case eDriveStatusType.eDriveStatus_NOT_USE:
                    break;
                case eDriveStatusType.eDriveStatus_HIDE:
                    btnEncEnable.Visibility = Visibility.Hidden;
                    break;
                case eDriveStatusType.eDriveStatus_DISABLE:
                    btnEncEnable.Visibility = Visibility.Visible;
                    btnEncEnable.IsChecked = true;
                    break;
                case eDriveStatusType.eDriveStatus_READY_TO_ENABLE:
                    btnEncEnable.Visibility = Visibility.Visible;
                    btnEncEnable.IsChecked = false;
                    break;
            }
        }

        /// <summary>
        /// Depth-first search below parent, not parent itself, returning the first element of type
        /// T whose Name equals name, or null if none matches. An element of type T with another
        /// name is still searched into, and each branch is finished before the next sibling is
        /// tried.
        /// </summary>
        private T FindVisualChildByName<T>(DependencyObject parent, string name) where T : FrameworkElement
        {
            T result = default(T);
            for( int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++ )
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                result = child as T;
                if(result != null && result.Name == name )
                {
                    break;
                }
                else
                {
                    result = FindVisualChildByName<T>(child, name);
                    if(result != null)
                    {
                        break;
                    }
                }
            }
            return result;
        }

    }
}
