/*
 * Holds everything the over-provisioning screen shows for one drive: identity, percentage limits,
 * the size to set aside, its partitions, its legend categories and layout values for the partition
 * bar. Setters raise change events for their own property and for the text properties derived from
 * it. OPTotalSizeString, SizeToShrinkString, OPDesc and DriveTotalSizeString are rebuilt on every
 * read from the stored sizes and the localised unit strings in MagRes. Changing Mode rewrites the
 * range entry in Categories so the legend matches the mode. TargetVolume is looked up in Volumes
 * by TargetVolumeIndex and is null when that index is out of range.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows;

namespace JALVATO
{
    public class DriveInfo : INotifyPropertyChanged
    {
        #region "INotifyPropertyChanged"
        //
        // INotifyPropertyChanged
        //
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string name)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        #endregion

        //
        // Override the ToString
        //
        public override string ToString()
        {
            // Lists and combo boxes that show the drive object directly display its model name.
            return this.ModelName;
        }

        //
        // モード（自動・カスタム）
        //
        private eMode mode;
        public eMode Mode
        {
            get
            {
                return mode;
            }
            set
            {
                // The categories are rewritten before the change events are raised, so listeners
                // of Categories and OPTotalSizeString already see the new mode's legend and text.
                mode = value;
                // OPSettingRange表示カテゴリを修正
                CheckAndSetCategoryInfoForOPSettingRange();
                NotifyPropertyChanged("Mode");
                NotifyPropertyChanged("OPTotalSizeString");
                NotifyPropertyChanged("Categories");
            }
        }
        //
        // OPSettingRange情報カテゴリチェック
        // Mode自動 : 'Custom'
        // Modeカスタム : 'Recommended'
        //
        private void CheckAndSetCategoryInfoForOPSettingRange()
        {
            // Keeps at most one range category consistent with the mode. Automatic turns a Custom
            // range entry into Recommended, and Custom does the reverse. Each CategoryInfo raises
            // its own Description and CategoryColor events when changed, so the legend swatch
            // switches colour in place. Modes other than these two leave Categories untouched.
            if (Mode == eMode.Automatic)
            {
                // OPSettingRangeCustomはDisable
                foreach (var item in this.Categories)
                {
                    if (item.Category == eCategory.OPSettingRangeCustom)
                    {
                        item.Category = eCategory.OPSettingRangeRecommended;
                        // Only the first matching entry is converted. Any further duplicates keep
                        // their old category.
                        break;
                    }
                }
            }
            else if (Mode == eMode.Custom)
            {
                // OPSettingRangeRecommendedはDisable
                foreach (var item in this.Categories)
                {
                    if (item.Category == eCategory.OPSettingRangeRecommended)
                    {
                        item.Category = eCategory.OPSettingRangeCustom;
                        break;
                    }
                }
            }
        }

        //
        // ドライブ名
        //
        private string modelName;
        public string ModelName
        {
            get
            {
                return this.modelName;
            }
            set
            {
                this.modelName = value;
                NotifyPropertyChanged("ModelName");
            }
        }

        //
        // ドライブインデックス
        //
        private uint index;
        public uint Index
        {
            get
            {
                return index;
            }
            set
            {
                index = value;
                NotifyPropertyChanged("Index");
            }
        }

        //
        // 物理ドライブ番号
        //
        private int devicePhysicalNumber;
        public int DevicePhysicalNumber
        {
            get
            {
                return this.devicePhysicalNumber;
            }
            set
            {
                this.devicePhysicalNumber = value;
                NotifyPropertyChanged("DevicePhysicalNumber");
            }
        }

        //
        // オーバープロビジョニング最小設定値
        //
        private int minPercentage;
        public int MinPercentage
        {
            get
            {
                return this.minPercentage;
            }
            set
            {
                this.minPercentage = value;
                NotifyPropertyChanged("MinPercentage");
                // OPDesc is built from both limits, so each limit setter also refreshes it.
                NotifyPropertyChanged("OPDesc");
            }
        }

        //
        // オーバープロビジョニング最大設定値
        //
        private int maxPercentage;
        public int MaxPercentage
        {
            get
            {
                return this.maxPercentage;
            }
            set
            {
                this.maxPercentage = value;
                NotifyPropertyChanged("MaxPercentage");
                NotifyPropertyChanged("OPDesc");
            }
        }

        //
        // オーバープロビジョニング除外容量
        //
        private long exceptSize;
        public long ExceptSize
        {
            get
            {
                return this.exceptSize;
            }
            set
            {
                this.exceptSize = value;
                NotifyPropertyChanged("ExceptSize");
            }
        }

        //
        // 縮小対象ドライブのサイズ
        //
        private long diskSize;
        public long DiskSize
        {
            get
            {
                return this.diskSize;
            }
            set
            {
                this.diskSize = value;
                NotifyPropertyChanged("DiskSize");
            }
        }

        //
        // 対象ボリューム現行割合（パーセント）
        //
        private int currentPercentage;
        public int CurrentPercentage
        {
            get
            {
                return this.currentPercentage;
            }
            set
            {
                this.currentPercentage = value;
                NotifyPropertyChanged("CurrentPercentage");
            }
        }

        //
        // 対象ボリューム現行サイズ
        //
        private ulong currentSize;
        public ulong CurrentSize
        {
            get
            {
                return this.currentSize;
            }
            set
            {
                this.currentSize = value;
                NotifyPropertyChanged("CurrentSize");
            }
        }

        //
        // ボリューム縮小割合（パーセント）
        //
        private int percentageToShrink;
        public int PercentageToShrink
        {
            get
            {
                return this.percentageToShrink;
            }
            set
            {
                // Setting this raises no change event. Views pick up a new value only when another
                // property's event makes them re-read it.
                this.percentageToShrink = value;
            }
        }

        //
        // ボリューム縮小割合（サイズ）
        //
        private ulong sizeToShrink;
        public ulong SizeToShrink
        {
            get
            {
                return this.sizeToShrink;
            }
            set
            {
                // Both size texts depend on this value, since OPTotalSizeString reads it when
                // MinPercentage is 1, so their events are raised here as well.
                this.sizeToShrink = value;
                NotifyPropertyChanged("SizeToShrink");
                NotifyPropertyChanged("SizeToShrinkString");
                NotifyPropertyChanged("OPTotalSizeString");
            }
        }

        //
        // ボリューム縮小割合（現行パーセント）
        //
        private int actPercentage;
        public int ActPercentage
        {
            get
            {
                return this.actPercentage;
            }
            set
            {
                // Like PercentageToShrink, this raises no change event. OPTotalSizeString reads it
                // when MinPercentage is not 1, and is refreshed through the SizeToShrink and Mode
                // setters.
                this.actPercentage = value;
            }
        }

        //
        // オーバープロビジョニング放出容量
        //
        private static ulong TB = 1099511627776;
        /// <summary>
        /// The units are binary: 1 GB is 1024 × 1024 × 1024 bytes, and TB and MB are 1024 times
        /// larger and smaller.
        /// </summary>
        private static ulong GB = 1073741824;
        private static ulong MB = 1048576;
        public string OPTotalSizeString
        {
            get
            {
                // With no partitions loaded there is nothing to size, so the localised
                // not-available text is shown.
                if (this.Volumes.Count == 0)
                {
                    return MagRes.ResourceManager.GetString("IDS_NA");
                }

                // 放出容量
                ulong releasedSize = 0;
                // The released size comes from one of two sources. When the minimum percentage is
                // exactly 1, the byte count in SizeToShrink is used as is. Otherwise the size is
                // the percentage ActPercentage of DiskSize.
                if (this.minPercentage == 1)
                {
                    releasedSize = this.SizeToShrink;
                }
                else
                {
                    // Dividing by 100.0 keeps the fraction; integer division would give 0 for any
                    // percentage below 100. Example: a DiskSize of 500 GB and ActPercentage 7 give
                    // 35 GB, shown as 35 followed by the GB text. The cast to ulong drops any
                    // fractional byte.
                    releasedSize = (ulong)(this.DiskSize * (this.ActPercentage / 100.0));
                }

                // The comparisons are strict, so exactly 1 TB is shown as 1024 in GB. 1.5 TB
                // becomes 1.5 with one decimal through f1, and anything up to 1 GB is shown in MB,
                // down to 0 for sizes under 1 MB.
                if (releasedSize > TB)
                {
                    return string.Format("{0:f1}" + MagRes.ResourceManager.GetString("IDS_TB"), (double)releasedSize / TB);
                }
                else if (releasedSize > GB)
                {
                    // Integer division truncates, so 1.9 GB is shown as 1 GB.
                    return string.Format("{0}" + MagRes.ResourceManager.GetString("IDS_GB"), releasedSize / GB);
                }
                else
                {
                    return string.Format("{0}" + MagRes.ResourceManager.GetString("IDS_MB"), releasedSize / MB);
                }
            }
        }

        //
        // ボリューム縮小割合（サイズ）
        //
        public string SizeToShrinkString
        {
            get
            {
                if (this.Volumes.Count == 0)
                {
                    return MagRes.ResourceManager.GetString("IDS_NA");
                }

                // Uses the same thresholds and rounding as OPTotalSizeString, but always from
                // SizeToShrink, whatever MinPercentage is.
                if (this.SizeToShrink > TB)
                {
                    return string.Format("{0:f1}" + MagRes.ResourceManager.GetString("IDS_TB"), (double)this.SizeToShrink / TB);
                }
                else if (this.SizeToShrink > GB)
                {
                    return string.Format("{0}" + MagRes.ResourceManager.GetString("IDS_GB"), this.SizeToShrink / GB);
                }
                else
                {
                    return string.Format("{0}" + MagRes.ResourceManager.GetString("IDS_MB"), this.SizeToShrink / MB);
                }
            }
        }

        //
        // ボリューム縮小割合
        public string OPDesc
        {
            get
            {
                // The text joins the localised min and max labels with the two limits. For
                // example, limits of 7 and 50 read as the min label, 7%, a tilde, the max label
                // and 50%.
                return $"{MagRes.ResourceManager.GetString("IDS_OVER_PROV_MIN")} {MinPercentage}% ~ {MagRes.ResourceManager.GetString("IDS_OVER_PROV_MAX")} {MaxPercentage}%";
            }
        }

        //
        // パーティション縮小ボックスサイズ
        //
        private double areaToShrink;
        public double AreaToShrink
        {
            get
            {
                return this.areaToShrink;
            }
            set
            {
                this.areaToShrink = value;
                NotifyPropertyChanged("AreaToShrink");
            }
        }

        //
        // OP サイズ延長方向
        //
        private Thickness extendedMargin = new Thickness(0, 6, 0, 0);
        private double extendedWidth;
        public double ExtendedWidth
        {
            get
            {
                return this.extendedWidth;
            }
            set
            {
                this.extendedWidth = value;
                NotifyPropertyChanged("ExtendedWidth");
            }
        }

        public Thickness ExtendedMargin
        {
            get
            {
                return this.extendedMargin;
            }
            set
            {
                this.extendedMargin = value;
                NotifyPropertyChanged("ExtendedMargin");
            }
        }

        //
        // OPスライダー範囲
        //
        private double opSliderRange;
        public double OPSliderRange
        {
            get
            {
                return this.opSliderRange;
            }
            set
            {
                this.opSliderRange = value;
                NotifyPropertyChanged("OPSliderRange");
            }
        }

        //
        // OPの枠表示
        //
        private Thickness opAreaMargin = new Thickness(0, 6, 0, 0);
        public Thickness OPAreaMargin
        {
            get
            {
                return this.opAreaMargin;
            }
            set
            {
                this.opAreaMargin = value;
                NotifyPropertyChanged("OPAreaMargin");
            }
        }

        //
        // 対象ディスクのサイズ
        //
        private ulong driveTotalSize;
        public ulong DriveTotalSize
        {
            get
            {
                return this.driveTotalSize;
            }
            set
            {
                this.driveTotalSize = value;
                NotifyPropertyChanged("DriveTotalSize");
                NotifyPropertyChanged("DriveTotalSizeString");
            }
        }

        //
        // 対象ディスクのサイズ表示
        //
        public string DriveTotalSizeString
        {
            get
            {
                // The drive total switches to TB above 999 GB instead of above 1 TB. So 999 GB
                // shows as 999 in GB, while 1000 GB gives 1000 / 1024 = 0.977, shown as 1.0 in TB.
                if (DriveTotalSize > (999 * GB))
                {
                    return string.Format("{0:f1}{1}", (double)DriveTotalSize / TB, MagRes.ResourceManager.GetString("IDS_TB"));
                }
                else if (DriveTotalSize > GB)
                {
                    return string.Format("{0}{1}", DriveTotalSize / GB, MagRes.ResourceManager.GetString("IDS_GB"));
                }
                else
                {
                    return string.Format("{0}{1}", DriveTotalSize / MB, MagRes.ResourceManager.GetString("IDS_MB"));
                }
            }
        }

        //
        // パーティション情報
        //
        private ObservableCollection<VolumeInfo> volumes = new ObservableCollection<VolumeInfo>();
        public ObservableCollection<VolumeInfo> Volumes
        {
            get
            {
                return this.volumes;
            }
            set
            {
                this.volumes = value;
                NotifyPropertyChanged("Volumes");
                // TargetVolume indexes into this collection, so replacing the collection also
                // refreshes TargetVolume.
                NotifyPropertyChanged("TargetVolume");
            }
        }

        public int TargetVolumeIndex
        {
            get
            {
                return this.targetVolumeIndex;
            }
            set
            {
                this.targetVolumeIndex = value;
                NotifyPropertyChanged("TargetVolumeIndex");
                // TargetVolume reads the index field directly, so it must be re-read whenever the
                // index changes.
                NotifyPropertyChanged("TargetVolume");
            }
        }

        public VolumeInfo TargetVolume
        {
            get
            {
                try
                {
                    // A negative or too-large index throws inside the indexer, and the catch
                    // returns null. Callers and bindings must therefore handle a missing target
                    // volume.
                    return this.Volumes[this.targetVolumeIndex];
                }
                catch
                {
                    return null;
                }
            }
        }

        //
        // 対象ボリューム
        //
        private int targetVolumeIndex;

        //
        // OP機能対応フラグ
        //
        private bool isOPFeatureSupport;
        public bool IsOPFeatureSupport
        {
            get
            {
                return this.isOPFeatureSupport;
            }
            set
            {
                this.isOPFeatureSupport = value;
                NotifyPropertyChanged("IsOPFeatureSupport");
            }
        }

        //
        // エラーメッセージ
        //
        private string errorMessage = "";
        public string ErrorMessage
        {
            get
            {
                return this.errorMessage;
            }
            set
            {
                this.errorMessage = value;
                NotifyPropertyChanged("ErrorMessage");
            }
        }

        //
        // DLL関数戻り値
        //
        private OVGFeatResult returnValue = OVGFeatResult.OVER_PROVISIONING_SUCCESS;
        public OVGFeatResult ReturnValue
        {
            get
            {
                return this.returnValue;
            }
            set
            {
                this.returnValue = value;
                NotifyPropertyChanged("ReturnValue");
            }
        }

        //
        // OPカテゴリの情報
        //
        private ObservableCollection<CategoryInfo> categories = new ObservableCollection<CategoryInfo>();
        public ObservableCollection<CategoryInfo> Categories
        {
            get
            {
                return this.categories;
            }
            set
            {
                this.categories = value;
                // Replacing the collection raises only Categories. Changes to the entries
                // themselves come from each CategoryInfo's own events, for example when Mode
                // converts a range entry.
                NotifyPropertyChanged("Categories");
            }
        }

        //
        // パーティション結合チェック用フラグ
        //
        private bool isPartitionMerged;
        public bool IsPartitionMerged
        {
            get
            {
                return this.isPartitionMerged;
            }
            set
            {
                this.isPartitionMerged = value;
                NotifyPropertyChanged("IsPartitionMerged");
            }
        }

    }
}
