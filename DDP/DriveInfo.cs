/*
 * Bindable model for one drive as shown on screen. It stores raw values such as model, health
 * status, bytes written, temperature and the volume list, and adds read-only properties that turn
 * them into localized text, colors and a gauge value. The raw setters raise PropertyChanged for
 * the derived properties that depend on them, because those have no setters and WPF bindings
 * re-read them only on notification. Sizes use binary units: 1024² bytes per MB, 1024³ per GB and
 * 1024⁴ per TB. Only the TB figure keeps a decimal.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows.Media;

namespace DDP
{
    /// <summary>
    /// DisplayDriveInfo 구조체에 일대일 대응.
    /// </summary>
    public class DriveInfo : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// WPF shows an item that has no template through ToString, so a bare DriveInfo appears as
        /// its model name.
        /// </summary>
        public override string ToString()
        {
            return ModelName;
        }

        /// <summary>
        /// 모델명
        /// </summary>
        private string modelName = "";
        public string ModelName
        {
            get
            {
                return modelName;
            }
            set
            {
                modelName = value;
                NotifyPropertyChanged("ModelName");
            }
        }
        /// <summary>
        /// SATA, NVMe. 메인 화면에서 사용.
        /// NVMe의 경우 메인 화면 꾸미기용, SATA의 경우 SMART parsing 용으로 분리해서 사용한다.
        /// </summary>
        public eInterfaceType InterfaceType
        {
            // Auto-property: changing it raises no PropertyChanged, so bindings keep the old value
            // until they re-read it.
            get;
            set;
        }
        /// <summary>
        /// 인터페이스 정보. A, B, BCD 그대로 표시 사용.
        /// </summary>
        private string driveInterface = "";
        public string DriveInterface
        {
            get
            {
                return driveInterface;
            }
            set
            {
                // Free text shown as is. Nothing here checks it against InterfaceType.
                driveInterface = value;
                NotifyPropertyChanged("DriveInterface");
            }
        }
        /// <summary>
        /// USB 여부 저장
        /// </summary>
        private bool isUSBDrive = false;
        public bool IsUSBDrive
        {
            get
            {
                return isUSBDrive;
            }
            set
            {
                isUSBDrive = value;
                NotifyPropertyChanged("IsUSBDrive");
            }
        }

        /// <summary>
        /// 건강상태 원본값
        /// </summary>
        private eHealthStatus healthValue = eHealthStatus.eHealth_UNKNOWN;
        /// <summary>
        /// Starts as the unknown status, which every derived property treats as not rated.
        /// </summary>
        public eHealthStatus HealthValue
        {
            get
            {
                return healthValue;
            }
            set
            {
                // Every property derived from the status is announced here, because those
                // properties have no setters and bindings re-read them only on notification.
                healthValue = value;
                NotifyPropertyChanged("HealthValue");
                NotifyPropertyChanged("HealthString");
                NotifyPropertyChanged("HealthAvailable");
                NotifyPropertyChanged("HealthColorBegin");
                NotifyPropertyChanged("HealthColorEnd");
            }
        }
        /// <summary>
        /// 상태 값 space character
        /// </summary>
        private string healthString = "";
        public string HealthString
        {
            get
            {
                // Computed from healthValue on each read. The unknown default and any other status
                // map to IDS_NA.
                switch (healthValue)
                {
                    case eHealthStatus.eHealth_GOOD: return MagRes.ResourceManager.GetString("IDS_GOOD");
                    case eHealthStatus.eHealth_WARN: return MagRes.ResourceManager.GetString("IDS_FAIR");
                    case eHealthStatus.eHealth_BAD: return MagRes.ResourceManager.GetString("IDS_CRITICAL");
                    default: return MagRes.ResourceManager.GetString("IDS_NA");
                }
            }
            set
            {
                healthString = value;
            }
        }
        /// <summary>
        /// GOOD/FAIR/CRITICAL 여부 확인. UI 보이기/숨기기용.
        /// </summary>
        public bool HealthAvailable
        {
            get
            {
                // True only for the three rated states, so the unknown default yields false.
                if (HealthValue == eHealthStatus.eHealth_GOOD ||
                    HealthValue == eHealthStatus.eHealth_BAD ||
                    HealthValue == eHealthStatus.eHealth_WARN)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        public System.Windows.Media.Color HealthColorBegin
        {
            get
            {
                // Start color of the pair with HealthColorEnd, chosen by the same three states.
                // Any other status gives the same grey in both properties, so the two colors
                // match.
                if (HealthValue == eHealthStatus.eHealth_GOOD)
                {
                    // Each read parses the hex string anew through ColorConverter and unboxes the
                    // result to Color.
                    return (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#CCFC64");
                }
                else if (HealthValue == eHealthStatus.eHealth_BAD)
                {
                    return (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FB5483");
                }
                else if (HealthValue == eHealthStatus.eHealth_WARN)
                {
                    return (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFDD23");
                }
                else
                {
                    return (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#BFBFBF");
                }
            }
        }
        public System.Windows.Media.Color HealthColorEnd
        {
            get
            {
                if (HealthValue == eHealthStatus.eHealth_GOOD)
                {
                    return (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#00A4CD");
                }
                else if (HealthValue == eHealthStatus.eHealth_BAD)
                {
                    return (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#C21C20");
                }
                else if (HealthValue == eHealthStatus.eHealth_WARN)
                {
                    return (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#F66E6C");
                }
                else
                {
                    return (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#BFBFBF");
                }
            }
        }

        /// <summary>
        /// TBW.
        /// </summary>
        private ulong totalWrittenBytes = 0;
        /// <summary>
        /// Lifetime bytes written to the drive. The derived strings treat 0 as no value.
        /// </summary>
        public ulong TotalWrittenBytes
        {
            get
            {
                return totalWrittenBytes;
            }
            set
            {
                // The two strings derived from the byte count are announced here. Both read the
                // value anew on each get.
                totalWrittenBytes = value;
                NotifyPropertyChanged("TotalWrittenSize");
                NotifyPropertyChanged("TextWrittenDesc");
            }
        }
        /// <summary>
        /// 전체 기록량 표시
        /// </summary>
        public string TotalWrittenSize
        {
            get
            {
                // Zero is treated as no data and shown as IDS_NA rather than 0 MB.
                if (TotalWrittenBytes == 0)
                {
                    return MagRes.ResourceManager.GetString("IDS_NA");
                }
                // The cast to ulong makes the product 1024⁴ be computed in 64 bits, because four
                // int factors would overflow 32 bits. GB and MB come out as 1024³ and 1024².
                ulong TB = (1024 * 1024) * (ulong)(1024 * 1024);
                ulong GB = TB / 1024;
                ulong MB = GB / 1024;
                // TB keeps one decimal, while GB and MB are whole numbers truncated by integer
                // division. Example: 1.5 × 1024⁴ bytes gives "1.5" plus IDS_TB, 700 × 1024³ + 1
                // bytes gives "700" plus IDS_GB, and anything under 1024² bytes gives "0" plus
                // IDS_MB.
                if (TotalWrittenBytes >= TB)
                {
                    // {0:f1} formats with the current culture, so the decimal separator follows
                    // the system settings.
                    return string.Format("{0:f1}" + MagRes.ResourceManager.GetString("IDS_TB"), (double)TotalWrittenBytes / TB);
                }
                else if (TotalWrittenBytes >= GB)
                {
                    return string.Format("{0}" + MagRes.ResourceManager.GetString("IDS_GB"), TotalWrittenBytes / GB);
                }
                else
                {
                    return string.Format("{0}" + MagRes.ResourceManager.GetString("IDS_MB"), TotalWrittenBytes / MB);
                }
            }
        }
        public string TextWrittenDesc
        {
            get
            {
                // Returns no text when nothing was written, matching the IDS_NA case of
                // TotalWrittenSize.
                if (TotalWrittenBytes == 0)
                {
                    return "";
                }

                ulong TB = (1024 * 1024) * (ulong)(1024 * 1024);
                ulong GB = TB / 1024;
                ulong MB = GB / 1024;
                // Chooses the singular word when the amount is about one unit: within 0.1 of 1 TB
                // as a ratio, or an integer quotient of exactly 1 by GB or by MB. Example: 1.05 TB
                // and 1.9 GB take IDS_WRITTEN, while 3 GB and 2 TB take IDS_WRITTEN_P.
                if (Math.Abs(((double)TotalWrittenBytes / TB) - 1.0f) < 0.1 ||
                    TotalWrittenBytes / GB == 1 ||
                    TotalWrittenBytes / MB == 1)
                {
                    return MagRes.ResourceManager.GetString("IDS_WRITTEN");
                }
                else
                {
                    return MagRes.ResourceManager.GetString("IDS_WRITTEN_P");
                }
            }
        }

        /// <summary>
        /// 온도 수치
        /// </summary>
        private int temperature = -1;
        /// <summary>
        /// -1 marks that there is no reading: TemperatureState then shows IDS_NA and TempAvailable
        /// is false. Setting the value refreshes all three derived properties.
        /// </summary>
        public int Temperature
        {
            get
            {
                return temperature;
            }
            set
            {
                temperature = value;
                NotifyPropertyChanged("Temperature");
                NotifyPropertyChanged("TemperatureState");
                NotifyPropertyChanged("TemperatureGauge");
                NotifyPropertyChanged("TempAvailable");
            }
        }
        /// <summary>
        /// 온도 상태. 정상, 높음, 매우 높음으로 기록하도록 변경.
        /// </summary>
        public string TemperatureState
        {
            get
            {
                // Bands: -1 gives IDS_NA, below 50 gives IDS_NORMAL, 50 to 54 gives IDS_HIGH, and
                // 55 and up gives IDS_TOO_HIGH. Negative values other than -1 fall into the normal
                // band.
                if (Temperature == -1)
                {
                    return MagRes.ResourceManager.GetString("IDS_NA");
                }
                else if (Temperature < 50)
                {
                    return MagRes.ResourceManager.GetString("IDS_NORMAL");
                }
                else if (Temperature < 55)
                {
                    return MagRes.ResourceManager.GetString("IDS_HIGH");
                }
                else
                {
                    return MagRes.ResourceManager.GetString("IDS_TOO_HIGH");
                }
            }
        }
        /// <summary>
        /// 온도 표시 여부
        /// </summary>
        public bool TempAvailable
        {
            get
            {
                // Only the -1 marker counts as unavailable. Any other value, even a negative one,
                // counts as available.
                if (Temperature == -1)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }
        /// <summary>
        /// 온도계 바늘 값
        /// </summary>
        public int TemperatureGauge
        {
            get
            {
                // Maps 0 to 100 linearly onto -178 to 178, with 50 at 0. The (int) cast truncates
                // toward zero. Example: 25 gives 89 - 178 = -89, and the -1 marker gives -181.56,
                // which truncates to -181.
                return (int)((356.0 / 100 * Temperature) - 178);
            }
        }
        /// <summary>
        /// A fixed default brush. Nothing here ties it to Temperature, so it changes only when it
        /// is assigned.
        /// </summary>
        private SolidColorBrush temperatureColor = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString("#FCF6F3"));
        public SolidColorBrush TemperatureColor
        {
            get
            {
                return temperatureColor;
            }
            set
            {
                temperatureColor = value;
                NotifyPropertyChanged("TemperatureColor");
            }
        }
        private string serialNumber = "";
        public string SerialNumber
        {
            get
            {
                return serialNumber;
            }
            set
            {
                serialNumber = value;
                NotifyPropertyChanged("SerialNumber");
            }
        }
        private string authResult = "";
        public string AuthResult
        {
            get
            {
                return authResult;
            }
            set
            {
                authResult = value;
                NotifyPropertyChanged("AuthResult");
            }
        }
        private string authAlert = "";
        public string AuthAlert
        {
            get
            {
                return authAlert;
            }
            set
            {
                authAlert = value;
                NotifyPropertyChanged("AuthAlert");
            }
        }
        private string firmware = "";
        public string Firmware
        {
            get
            {
                return firmware;
            }
            set
            {
                firmware = value;
                NotifyPropertyChanged("Firmware");
            }
        }

        private string firmwareState = "";
        public string FirmwareState
        {
            get
            {
                return firmwareState;
            }
            set
            {
                firmwareState = value;
                NotifyPropertyChanged("FirmwareState");
            }
        }
        private string firmwareAlert = "";
        public string FirmwareAlert
        {
            get
            {
                return firmwareAlert;
            }
            set
            {
                firmwareAlert = value;
                NotifyPropertyChanged("FirmwareAlert");
            }
        }
        private string detailInterface = "";
        public string DetailInterface
        {
            get
            {
                return detailInterface;
            }
            set
            {
                detailInterface = value;
                NotifyPropertyChanged("DetailInterface");
            }
        }
        private string detailInterfaceAlert = "";
        public string DetailInterfaceAlert
        {
            get
            {
                return detailInterfaceAlert;
            }
            set
            {
                detailInterfaceAlert = value;
                NotifyPropertyChanged("DetailInterfaceAlert");
            }
        }
        private string detailDriver = "";
        public string DetailDriver
        {
            get
            {
                return detailDriver;
            }
            set
            {
                detailDriver = value;
                NotifyPropertyChanged("DetailDriver");
            }
        }

        /// <summary>
        /// 물리적 드라이브 번호
        /// </summary>
        private int physicalNumber = 0;
        public int PhysicalNumber
        {
            get
            {
                return physicalNumber;
            }
            set
            {
                // TotalVolumeDesc embeds this number, so it is announced as well.
                physicalNumber = value;
                NotifyPropertyChanged("PhysicalNumber");
                NotifyPropertyChanged("TotalVolumeDesc");
            }
        }

        /// <summary>
        /// 볼륨 리스트
        /// </summary>
        private List<VolumeInfo> volumeInfoList = new List<VolumeInfo>();
        /// <summary>
        /// A plain List raises no change events, so adding items to it refreshes neither bindings
        /// nor VolumeAvailable. Only assigning a new list does.
        /// </summary>
        public List<VolumeInfo> VolumeInfoList
        {
            get
            {
                return volumeInfoList;
            }
            set
            {
                volumeInfoList = value;
                NotifyPropertyChanged("VolumeInfoList");
                NotifyPropertyChanged("VolumeAvailable");
            }
        }
        public bool VolumeAvailable
        {
            get
            {
                // False for an empty list. A null list throws here, because Count is read
                // directly.
                if (VolumeInfoList.Count == 0)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Drive 용량
        /// </summary>
        private ulong volumeTotalSizeBytes = 0;
        /// <summary>
        /// Capacity in bytes shown for the whole drive. DummyMock sets it to the sum of the volume
        /// sizes when it adds volumes.
        /// </summary>
        public ulong VolumeTotalSizeBytes
        {
            get
            {
                return volumeTotalSizeBytes;
            }
            set
            {
                // The two capacity strings built from this value are announced together with it.
                volumeTotalSizeBytes = value;
                NotifyPropertyChanged("VolumeTotalSizeBytes");
                NotifyPropertyChanged("VolumeTotalSizeString");
                NotifyPropertyChanged("TotalVolumeCapacityDesc");
            }
        }
        public string VolumeTotalSizeString
        {
            get
            {
                ulong TB = (1024 * 1024) * (ulong)(1024 * 1024);
                ulong GB = TB / 1024;
                ulong MB = GB / 1024;
                // Uses the same units as TotalWrittenSize, but zero is not special: 0 bytes
                // formats as "0" plus IDS_MB.
                if (VolumeTotalSizeBytes >= TB)
                {
                    return string.Format("{0:f1}" + MagRes.ResourceManager.GetString("IDS_TB"), (double)VolumeTotalSizeBytes / TB);
                }
                else if (VolumeTotalSizeBytes >= GB)
                {
                    return string.Format("{0}" + MagRes.ResourceManager.GetString("IDS_GB"), VolumeTotalSizeBytes / GB);
                }
                else
                {
                    return string.Format("{0}" + MagRes.ResourceManager.GetString("IDS_MB"), VolumeTotalSizeBytes / MB);
                }
            }
        }
        public string TotalVolumeDesc
        {
            get
            {
                // Example: PhysicalNumber 2 gives IDS_DD_DISK, a space, then "2".
                return string.Format("{0} {1}", MagRes.ResourceManager.GetString("IDS_DD_DISK"), PhysicalNumber);
            }
        }
        public string TotalVolumeCapacityDesc
        {
            get
            {
                // Wraps VolumeTotalSizeString in parentheses after IDS_TOTAL_CAPACITY. The text
                // changes whenever VolumeTotalSizeBytes changes, so that setter announces it.
                return string.Format("({0} {1})", MagRes.ResourceManager.GetString("IDS_TOTAL_CAPACITY"), VolumeTotalSizeString);
            }
        }
    }
}
