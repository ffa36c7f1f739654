/*
 * Builds an export view for one drive: the constructor wraps a model name and a score in a
 * PBExportInfo and makes it the DataContext, so the XAML bindings fill the title, test time, bars
 * and values from it.
 */
namespace PBP
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;

    /// <summary>
    /// Interaction logic for PerformanceBenchmarkExport.xaml
    /// </summary>
    public partial class PerformanceBenchmarkExport : UserControl
    {
        public PerformanceBenchmarkExport(string modelName, BenchScore score)
        {
            InitializeComponent();
            DataContext = new PBExportInfo();

            var context = DataContext as PBExportInfo;
            context.ModelName = modelName;
            context.LatestScore = score;
        }

        public class PBExportInfo : INotifyPropertyChanged
        {
            private void NotifyPropertyChanged(String name)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }

            private BenchScore latestScore = new BenchScore();

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// BenchScore raises no change events, so the bars and texts bound through LatestScore
            /// update only when a whole new score is assigned here, not when the members of the
            /// current score change.
            /// </summary>
            public BenchScore LatestScore { get { return latestScore; } set { latestScore = value; NotifyPropertyChanged("LatestScore"); } }

            private string modelName;

            public String ModelName { get { return modelName; } set { modelName = value; NotifyPropertyChanged("ModelName"); } }
        }
    }
}
