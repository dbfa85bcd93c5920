// Stand-in for the Syncfusion WPF controls (a paid component library that is not served):
// the date editor (on a plain DatePicker), the visual-tree helper, the skin manager switch and
// the spreadsheet namespace.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Syncfusion.Windows.Shared
{
    /// <summary>A date editor; <see cref="DateTime"/> is the bindable date, kept in step with SelectedDate.</summary>
    public class DateTimeEdit : DatePicker
    {
        public static readonly DependencyProperty DateTimeProperty = DependencyProperty.Register("DateTime",
            typeof(System.DateTime?), typeof(DateTimeEdit), new FrameworkPropertyMetadata(null,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((DateTimeEdit)d).SelectedDate = (System.DateTime?)e.NewValue));

        public System.DateTime? DateTime
        {
            get => (System.DateTime?)GetValue(DateTimeProperty);
            set => SetValue(DateTimeProperty, value);
        }

        /// <summary>The earliest date offered.</summary>
        public System.DateTime MinDateTime
        {
            get => DisplayDateStart ?? System.DateTime.MinValue;
            set => DisplayDateStart = value;
        }

        /// <summary>The latest date offered.</summary>
        public System.DateTime MaxDateTime
        {
            get => DisplayDateEnd ?? System.DateTime.MaxValue;
            set => DisplayDateEnd = value;
        }

        protected override void OnSelectedDateChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectedDateChanged(e);
            DateTime = SelectedDate;
        }
    }
}

namespace Syncfusion.Windows.Controls
{
    public static class VisualUtils
    {
        /// <summary>The first visual descendant (depth first) of the given type, or null.</summary>
        public static Visual FindDescendant(Visual startingFrom, System.Type typeDescendant)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(startingFrom); i++)
            {
                if (VisualTreeHelper.GetChild(startingFrom, i) is Visual child)
                {
                    if (typeDescendant.IsInstanceOfType(child))
                        return child;
                    Visual found = FindDescendant(child, typeDescendant);
                    if (found != null)
                        return found;
                }
            }
            return null;
        }
    }
}

namespace Syncfusion.SfSkinManager
{
    public static class SfSkinManager
    {
        /// <summary>Whether theme styles apply to the whole application; only kept, the controls use the system look.</summary>
        public static bool ApplyStylesOnApplication { get; set; }
    }
}

namespace Syncfusion.XlsIO
{
    /// <summary>Marks the namespace, which the program imports but does not use.</summary>
    public static class XlsIONamespace
    {
    }
}
