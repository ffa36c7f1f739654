/*
 * A scroll viewer whose vertical offset can be animated (CurrentVerticalOffset), and whose
 * template (Themes/Generic.xaml) names the scroll bar parts: thumb, btnLineUp, btnLineDown,
 * btnPageUp and btnPageDown.
 */
using System.Windows;
using System.Windows.Controls;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace MagRes.Themes
{
    public class MagScrollViewer : ScrollViewer
    {
        public static readonly DependencyProperty CurrentVerticalOffsetProperty = DependencyProperty.Register(
            "CurrentVerticalOffset", typeof(double), typeof(MagScrollViewer),
            new PropertyMetadata(0.0, (d, e) => ((MagScrollViewer)d).ScrollToVerticalOffset((double)e.NewValue)));

        static MagScrollViewer()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MagScrollViewer), new FrameworkPropertyMetadata(typeof(MagScrollViewer)));
        }

        public double CurrentVerticalOffset
        {
            get { return (double)GetValue(CurrentVerticalOffsetProperty); }
            set { SetValue(CurrentVerticalOffsetProperty, value); }
        }
    }
}
