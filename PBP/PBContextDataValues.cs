/*
 * Models a drive and its benchmark data for binding: DriveInfo holds identity fields, the latest
 * score, score lists and progress state, while BenchScore turns raw speeds and per-test maxima
 * into bar widths and display text. The enums give numeric codes for interfaces and errors. Only
 * DriveInfo's object-valued properties raise change events, and BenchScore raises none.
 */
namespace PBP
{
    using System;
    using System.ComponentModel;

    public class DriveInfo : INotifyPropertyChanged
    {
        private BenchScore latestScore = new BenchScore();

        private System.Collections.ObjectModel.ObservableCollection<BenchScore> benchScores = new System.Collections.ObjectModel.ObservableCollection<BenchScore>();

        private System.Collections.ObjectModel.ObservableCollection<BenchScore> benchHistory = new System.Collections.ObjectModel.ObservableCollection<BenchScore>();

        private ProgressInformation progressInfo = new ProgressInformation() { State = MagRes.eProgressState.Default };

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// These plain properties raise no PropertyChanged, so a bound view shows a change only
        /// after it re-reads them.
        /// </summary>
        public string ModelName { get; set; }

        public uint DevIndex { get; set; }

        public bool IsPBSupported { get; set; }

        public bool IsQuavilorSSD { get; set; }

        public uint VolumeCnt { get; set; }

        public BenchScoreBase BenchBase { get; set; }

        public BenchScore LatestScore { get { return latestScore; } set { latestScore = value; NotifyPropertyChanged("LatestScore"); } }

        public System.Collections.ObjectModel.ObservableCollection<BenchScore> BenchScores { get { return benchScores; } set { benchScores = value; NotifyPropertyChanged("BenchScores"); } }

        public System.Collections.ObjectModel.ObservableCollection<BenchScore> BenchHistory { get { return benchHistory; } set { benchHistory = value; NotifyPropertyChanged("BenchHistory"); } }

        public ProgressInformation ProgressInfo { get => progressInfo; set { progressInfo = value; NotifyPropertyChanged("ProgressInfo"); } }

        /// <summary>
        /// Controls that show a DriveInfo without a data template display this text, so a drive
        /// list shows model names.
        /// </summary>
        public override string ToString()
        {
            return ModelName;
        }
    }

    public class BenchScoreBase
    {
        public Int32 PBSeqRead { get; set; }

        public Int32 PBSeqWrite { get; set; }

        public Int32 PBRanRead { get; set; }

        public Int32 PBRanWrite { get; set; }
    }

    public class BenchScore
    {
        /// <summary>
        /// Matches the 211-wide background bars in the export XAML, so a value equal to its maximum
        /// fills the bar exactly.
        /// </summary>
        private static Int32 MAXIMUM_GRAPH_WIDTH = 211;

        private string measureTime = "";

        /// <summary>
        /// An empty stored time shows the IDS_NO_RESULT resource text. Otherwise every space and
        /// hyphen becomes ". ", so "a-b c" reads "a. b. c".
        /// </summary>
        public string MeasureTime { get { if(measureTime == "") { return MagRes.ResourceManager.GetString("IDS_NO_RESULT"); } return measureTime.Replace(" ", ". ").Replace("-", ". "); } set { measureTime = value; } }

        public Int32 MaxSeqRead { get; set; }

        public Int32 MaxSeqWrite { get; set; }

        public Int32 MaxRanRead { get; set; }

        public Int32 MaxRanWrite { get; set; }

        public Int32 SeqRead { get; set; }

        public Int32 SeqWrite { get; set; }

        public Int32 RanRead { get; set; }

        public Int32 RanWrite { get; set; }

        /// <summary>
        /// Scales the speed to the bar: SeqRead 500 with MaxSeqRead 1000 gives 500 / 1000.0 * 211 =
        /// 105.5. The cast to double keeps the fraction that integer division would lose.
        /// </summary>
        public double SeqReadWidth { get => SeqRead / (double)MaxSeqRead * MAXIMUM_GRAPH_WIDTH; }

        public double SeqWriteWidth { get => SeqWrite / (double)MaxSeqWrite * MAXIMUM_GRAPH_WIDTH; }

        public double RanReadWidth { get => RanRead / (double)MaxRanRead * MAXIMUM_GRAPH_WIDTH; }

        public double RanWriteWidth { get => RanWrite / (double)MaxRanWrite * MAXIMUM_GRAPH_WIDTH; }

        public string StrWrite { get => MagRes.ResourceManager.GetString("IDS_WRITE"); }

        public string StrRead { get => MagRes.ResourceManager.GetString("IDS_READ"); }
    }

    /// <summary>
    /// With UInt32 as the base type and explicit values, a raw code casts straight to a member. A
    /// code with no named member still casts, but it equals none of the named members.
    /// </summary>
    public enum ePBC_Interface_Type : UInt32
    {
        ePBC_Interface_Type_UNKNOWN = 0x00000000,

        ePBC_Interface_Type_SATA = 0x00000001,

        ePBC_Interface_Type_NVMe = 0x00000002,

        ePBC_Interface_Type_USB = 0x00000003

    };

    public enum ePBC_ERR_TYPE : UInt32
    {
        ePBC_ERR_TYPE_UNKNOWN = 0x00000000,

        ePBC_ERR_FAIL = 0x00000001,

        ePBC_ERR_NO_FREE_SPACE_AVAILABLE = 0x00000002,

        ePBC_ERR_VOLUME_NOT_FOUND = 0x00000003,

        /// Unformatted drive

        ePBC_ERR_VOLUME_NOT_FORMATTED = 0x00000004,

        ePBC_ERR_VOLUME_ACCESS_DENIED = 0x00000005,

        ePBC_ERR_EXCEED_TIME_LIMIT = 0x00000006

    };

}
