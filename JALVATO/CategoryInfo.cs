/*
 * Describes one legend entry of the over-provisioning screen, from which its sort position,
 * localised caption, fill colour and outline colour are all derived. Only the category is stored.
 * Order, Description, CategoryColor and StrokeColor are computed on each read with a switch over
 * it. DriveInfo changes the category when the mode switches, and the setter raises events so the
 * caption and swatch update in place.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace JALVATO
{
    public class CategoryInfo : INotifyPropertyChanged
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
        // OPカテゴリ種別
        //
        private eCategory category;
        public eCategory Category
        {
            get
            {
                return this.category;
            }
            set
            {
                // The setter raises events for the caption and swatch colour, which are the texts
                // bound to the category. It raises none for Category itself, Order or StrokeColor.
                this.category = value;
                NotifyPropertyChanged("Description");
                NotifyPropertyChanged("CategoryColor");
            }
        }

        //
        // ソート順
        //
        public int Order
        {
            get
            {
                // Gives the legend's sort key. Extended partitions and the setting partition share
                // rank 4, so their relative order depends on how the sort treats ties. Any
                // category not listed gets -1 and sorts before all others in ascending order.
                switch (this.Category)
                {
                    case eCategory.AllPartition:
                        return 1;
                    case eCategory.PrimaryPartition:
                        return 2;
                    case eCategory.LogicalPartition:
                        return 3;
                    case eCategory.ExtendedPartition:
                        return 4;
                    case eCategory.OPSettingPartition:
                        return 4;
                    case eCategory.OPSettingRangeRecommended:
                        return 5;
                    case eCategory.OPSettingRangeCustom:
                        return 6;
                    case eCategory.OP_Unallocated:
                        return 7;
                    default:
                        return -1;
                }
            }
        }

        //
        // OPカテゴリ説明
        //
        public string Description
        {
            get
            {
                switch (this.Category)
                {
                    case eCategory.AllPartition:
                        return MagRes.ResourceManager.GetString("IDS_OVER_PROV_ALL_PARTITION");
                    case eCategory.PrimaryPartition:
                        return MagRes.ResourceManager.GetString("IDS_OVER_PROV_PRIMARY");
                    case eCategory.LogicalPartition:
                        return MagRes.ResourceManager.GetString("IDS_OVER_PROV_LOGICAL");
                    case eCategory.ExtendedPartition:
                        return MagRes.ResourceManager.GetString("IDS_OVER_PROV_EXTENDED");
                    case eCategory.OPSettingPartition:
                        return MagRes.ResourceManager.GetString("IDS_OVER_PROV_SETTING_PARTITION");
                    case eCategory.OPSettingRangeRecommended:
                        // Recommended and Custom ranges share one caption and differ only in
                        // colour, so a mode switch changes the swatch but not the text.
                        return MagRes.ResourceManager.GetString("IDS_OVER_PROV_RANGE");
                    case eCategory.OPSettingRangeCustom:
                        return MagRes.ResourceManager.GetString("IDS_OVER_PROV_RANGE");
                    case eCategory.OP_Unallocated:
                        return MagRes.ResourceManager.GetString("IDS_OVER_PROV_UNALLOC_OP");
                    default:
                        return "";
                }
            }
        }

        //
        // OPカテゴリの色
        //
        public SolidColorBrush CategoryColor
        { 
            get
            {
                // A new brush is created on every read. Extended partitions get a transparent
                // fill, with StrokeColor drawing their outline instead, and unknown categories get
                // a default brush.
                switch (this.Category)
                {
                    case eCategory.AllPartition:
                        return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#292F3E"));
                    case eCategory.PrimaryPartition:
                        return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#292F3E"));
                    case eCategory.LogicalPartition:
                        return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#434F69"));
                    case eCategory.ExtendedPartition:
                        return new SolidColorBrush(Colors.Transparent);
                    case eCategory.OPSettingPartition:
                        return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#3E485B"));
                    case eCategory.OPSettingRangeRecommended:
                        return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#8B99AE"));
                    case eCategory.OPSettingRangeCustom:
                        return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#2A84E6"));
                    case eCategory.OP_Unallocated:
                        return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#889BC0"));
                    default:
                        return new SolidColorBrush();
                }
            }
        }

        //
        // OPカテゴリの枠色
        //
        public SolidColorBrush StrokeColor
        {
            get
            {
                // Only extended partitions get a visible outline, in the same colour as the
                // extended-partition brush in VolumeInfo. All other categories return a
                // transparent stroke.
                if (this.Category == eCategory.ExtendedPartition)
                {
                    return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#A7DAF4"));
                }
                else
                {
                    return new SolidColorBrush(Colors.Transparent);
                }
            }
        }
    }
}
