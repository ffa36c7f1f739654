/*
 * Describes one partition in the drive's partition bar: its letter, name, type, file system,
 * offset, size and on-screen width. Two of its texts are built on each read, a label from the
 * letter and name and a description from the size and type. The fill brush is chosen from the type
 * and the target and extended flags. Setters raise events for their own property and for the
 * derived texts, so bound views refresh when the underlying values change.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace JALVATO
{
    public class VolumeInfo : INotifyPropertyChanged
    {
        #region "INotifyPropertyChanged"
        //
        // INotifyPropertyChanged
        //
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string name)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        #endregion

        //
        // ボリュームレター
        //
        private string volumeLetter = "";
        public string VolumeLetter
        {
            get
            {
                return this.volumeLetter;
            }
            set
            {
                this.volumeLetter = value;
                NotifyPropertyChanged("VolumeLetter");
                // VolumeLabel is built from the letter and the name, so changing either one
                // refreshes it.
                NotifyPropertyChanged("VolumeLabel");
            }
        }

        //
        // フレンドリ名
        //
        private string volumeName = "";
        public string VolumeName
        {
            get
            {
                return this.volumeName;
            }
            set
            {
                this.volumeName = value;
                NotifyPropertyChanged("VolumeName");
                NotifyPropertyChanged("VolumeLabel");
            }
        }

        //
        // ボリュームラベル
        //
        public string VolumeLabel
        {
            get
            {
                try
                {
                    // Yields the letter, a space and the name. For example, a letter of C: and a
                    // name of System give C: System. An empty letter leaves a leading space.
                    return string.Format("{0} {1}", this.VolumeLetter, this.VolumeName);
                }
                catch
                {
                    return "";
                }
            }
        }

        //
        // パーティション種別
        //
        private string partType = "";
        public string PartType
        {
            get
            {
                return this.partType;
            }
            set
            {
                this.partType = value;
                NotifyPropertyChanged("PartType");
                // VolumeDescription depends on both PartType and VolumeSize, so both setters raise
                // its event.
                NotifyPropertyChanged("VolumeDescription");
            }
        }

        //
        // ファイルシステム種別
        //
        private eFSType fsType = eFSType.ePART_UNKNOWN;
        public eFSType FSType
        {
            get
            {
                return this.fsType;
            }
            set
            {
                this.fsType = value;
                NotifyPropertyChanged("FSType");
            }
        }

        //
        // 対象ボリューム判定
        //
        private bool isTarget;
        public bool IsTarget
        {
            get
            {
                return this.isTarget;
            }
            set
            {
                this.isTarget = value;
                NotifyPropertyChanged("IsTarget");
            }
        }

        //
        // 拡張方向判定
        //
        private bool isExtended;
        public bool IsExtended
        {
            get
            {
                return this.isExtended;
            }
            set
            {
                this.isExtended = value;
                NotifyPropertyChanged("IsExtended");
            }
        }

        //
        // ボリュームオフセット
        //
        private ulong volumeOffset;
        public ulong VolumeOffset
        {
            get
            {
                return this.volumeOffset;
            }
            set
            {
                this.volumeOffset = value;
                NotifyPropertyChanged("VolumeOffset");
            }
        }

        //
        // ボリュームサイズ
        //
        private ulong volumeSize;
        public ulong VolumeSize
        {
            get
            {
                return this.volumeSize;
            }
            set
            {
                this.volumeSize = value;
                NotifyPropertyChanged("VolumeSize");
                NotifyPropertyChanged("VolumeSizeString");
                // A new size changes both the size text and the description built from it.
                NotifyPropertyChanged("VolumeDescription");
            }
        }

        //
        // ボリュームサイズ（TB,GB,MB）
        //
        private static ulong TB = 1099511627776;
        private static ulong GB = 1073741824;
        private static ulong MB = 1048576;
        public string VolumeSizeString
        {
            get
            {
                // Uses the same 999 GB switch to TB as the drive total. For example, 256 GB shows
                // as 256 in GB, and 1.2 TB as 1.2 in TB.
                if (this.VolumeSize > (999 * GB))
                {
                    return string.Format("{0:f1}{1}", (double)VolumeSize / TB, MagRes.ResourceManager.GetString("IDS_TB"));
                }
                else if (this.VolumeSize > GB)
                {
                    return string.Format("{0}{1}", this.VolumeSize / GB, MagRes.ResourceManager.GetString("IDS_GB"));
                }
                else
                {
                    return string.Format("{0}{1}", this.VolumeSize / MB, MagRes.ResourceManager.GetString("IDS_MB"));
                }
            }
        }

        //
        // ボリューム説明
        //
        public string VolumeDescription
        {
            get
            {
                try
                {
                    string typeText = "";
                    // The type text is matched exactly and case-sensitively against fixed names,
                    // each mapped to a localised resource. Any other type text is shown unchanged.
                    if (this.PartType == "Unallocated")
                    {
                        typeText = MagRes.ResourceManager.GetString("IDS_UNALLOCATED");
                    }
                    else if (this.PartType == "Free")
                    {
                        typeText = MagRes.ResourceManager.GetString("IDS_FREE");
                    }
                    else if (this.PartType == "Unsupported")
                    {
                        typeText = MagRes.ResourceManager.GetString("IDS_OVER_PROV_UNSUPPORTED_PARTITION");       
                    }
                    else if (this.PartType == "Recovery Partition")
                    {
                        typeText = MagRes.ResourceManager.GetString("IDS_OVER_PROV_RECOVERY_PARTITION");
                    }
                    else if (this.PartType == "Unknown")
                    {
                        typeText = MagRes.ResourceManager.GetString("IDS_UNKNOWN");
                    }
                    else if (this.PartType == "AllPartition")
                    {
                        // The whole-disk entry adds no type text, so its description is the size
                        // followed only by a trailing space.
                        ;
                    }
                    else
                    {
                        typeText = this.PartType;
                    }

                    // Example: 500 GB of type Free gives 500, the GB text, a space and the
                    // localised free text. Any exception, such as from a resource lookup, yields
                    // an empty description.
                    return string.Format("{0} {1}", this.VolumeSizeString, typeText);

                }
                catch
                {
                    return "";
                }
            }
        }


        //
        // ボリューム幅
        //
        private double volumeWidth;
        public double VolumeWidth
        {
            get
            {
                return this.volumeWidth;
            }
            set
            {
                this.volumeWidth = value;
                NotifyPropertyChanged("VolumeWidth");
            }
        }

        //
        // パーティションブラシ
        //
        private SolidColorBrush ALL_PARTITION = (SolidColorBrush)((new BrushConverter()).ConvertFrom("#292F3E"));
        /// <summary>
        /// Each instance builds its own brushes by parsing hex colours. Several of these colours
        /// match the legend swatches in CategoryInfo.
        /// </summary>
        private SolidColorBrush PRIMARY_PARTITION = (SolidColorBrush)((new BrushConverter()).ConvertFrom("#292F3E"));
        private SolidColorBrush LOGICAL_PARTITION = (SolidColorBrush)((new BrushConverter()).ConvertFrom("#434F69"));
        private SolidColorBrush EXTENDED_PARTITION = (SolidColorBrush)((new BrushConverter()).ConvertFrom("#A7DAF4"));
        private SolidColorBrush OP_SETTING_PARTITION = (SolidColorBrush)((new BrushConverter()).ConvertFrom("#3E485B"));
        private SolidColorBrush OP_SETTING_RANGE = (SolidColorBrush)((new BrushConverter()).ConvertFrom("#2A84E6"));
        private SolidColorBrush OP_PARTITION = (SolidColorBrush)((new BrushConverter()).ConvertFrom("#889BC0"));
        public SolidColorBrush VolumeBrush
        {
            get
            {
                // The checks run in priority order. Unallocated or free space always gets the
                // unallocated colour, even if it is flagged as the target. Next comes the target
                // volume, then a volume marked as extended unless it is the whole-disk entry, and
                // everything else uses the primary colour.
                if (this.PartType == "Unallocated" || this.PartType == "Free")
                {
                    return OP_PARTITION;
                }
                else if (this.IsTarget)
                {
                    return OP_SETTING_PARTITION;
                }
                else if (this.IsExtended && this.PartType != "AllPartition")
                {
                    return LOGICAL_PARTITION;
                }
                else
                {
                    return PRIMARY_PARTITION;
                }
            }
        }

        /// <summary>
        /// These are plain auto-properties and raise no change event. A view reads them when it
        /// lays out the bar, not when they change.
        /// </summary>
        public double CapacityRatio
        {
            get; set;
        }

        public double CapacityAccumulatedRatio
        {
            get; set;
        }
    }
}
