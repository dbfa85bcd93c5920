// Stand-in for the Syncfusion WPF controls (a paid component library that is not served):
// the ribbon window, ribbon and backstage, built on a plain TabControl.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Xml;
using System.Xml.Linq;

[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.Windows.Tools.Controls")]
[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.UI.Xaml.Grid")]
[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.Windows.Shared")]

namespace Syncfusion.Windows.Tools.Controls
{
    /// <summary>A window that hosts a ribbon; a plain window.</summary>
    public class RibbonWindow : Window
    {
    }

    /// <summary>Window elements the ribbon keeps when its state is saved.</summary>
    public enum RibbonElements
    {
        CloseButton,
        CaptionText,
        TitleBar
    }

    /// <summary>Size of a ribbon button.</summary>
    public enum SizeForm
    {
        Large,
        Small
    }

    /// <summary>
    /// The ribbon: a tab control of <see cref="RibbonTab"/>s. The backstage is shown in a "File" tab
    /// placed first.
    /// </summary>
    public class Ribbon : TabControl
    {
        private TabItem _fileTab;
        private Backstage _backStage;

        public List<RibbonElements> PersistElements { get; } = new List<RibbonElements>();

        public Backstage BackStage
        {
            get => _backStage;
            set
            {
                if (_fileTab == null)
                    Items.Insert(0, _fileTab = new TabItem { Header = "File" });
                _fileTab.Content = _backStage = value;
            }
        }

        /// <summary>Reads the selected tab written by <see cref="SaveRibbonState"/>; empty text keeps the current state.</summary>
        public void LoadRibbonState(TextReader reader)
        {
            string text = reader.ReadToEnd();
            if (string.IsNullOrWhiteSpace(text))
                return;
            int index = (int)XDocument.Parse(text).Root.Attribute("SelectedIndex");
            if (index >= 0 && index < Items.Count)
                SelectedIndex = index;
        }

        public void SaveRibbonState(XmlWriter writer)
        {
            writer.WriteStartElement("Ribbon");
            writer.WriteAttributeString("SelectedIndex", SelectedIndex.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }

        /// <summary>Selects the first ribbon tab again.</summary>
        public void ResetRibbonState()
        {
            SelectedItem = Items.OfType<RibbonTab>().FirstOrDefault();
        }
    }

    /// <summary>The backstage: its tab items and command buttons side by side.</summary>
    public class Backstage : ItemsControl
    {
        public Backstage()
        {
            ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(WrapPanel)));
        }
    }

    /// <summary>A titled page of the backstage.</summary>
    public class BackStageTabItem : GroupBox
    {
        public BackStageTabItem()
        {
            Margin = new Thickness(4);
        }
    }

    /// <summary>A backstage button; its header is its content.</summary>
    public class BackStageCommandButton : Button
    {
        public BackStageCommandButton()
        {
            Margin = new Thickness(4);
            Padding = new Thickness(8, 2, 8, 2);
            VerticalAlignment = VerticalAlignment.Top;
        }

        public object Header
        {
            get => Content;
            set => Content = value;
        }
    }

    /// <summary>A ribbon tab: its caption is the tab header, its bars lie in a row.</summary>
    [ContentProperty("Items")]
    public class RibbonTab : TabItem
    {
        private readonly StackPanel _bars = new StackPanel { Orientation = Orientation.Horizontal };

        public RibbonTab()
        {
            Content = _bars;
        }

        public UIElementCollection Items => _bars.Children;

        public string Caption
        {
            get => Header as string;
            set => Header = value;
        }

        public bool IsChecked
        {
            get => IsSelected;
            set => IsSelected = value;
        }
    }

    /// <summary>A titled group of ribbon buttons in a row.</summary>
    [ContentProperty("Items")]
    public class RibbonBar : GroupBox
    {
        private readonly StackPanel _items = new StackPanel { Orientation = Orientation.Horizontal };

        public RibbonBar()
        {
            Content = _items;
            Margin = new Thickness(2);
        }

        public UIElementCollection Items => _items.Children;
    }

    /// <summary>A ribbon button; its label is its content.</summary>
    public class RibbonButton : Button
    {
        private SizeForm _sizeForm = SizeForm.Small;

        public RibbonButton()
        {
            Margin = new Thickness(2);
            Padding = new Thickness(6, 2, 6, 2);
        }

        public string Label
        {
            get => Content as string;
            set => Content = value;
        }

        public SizeForm SizeForm
        {
            get => _sizeForm;
            set
            {
                _sizeForm = value;
                MinHeight = value == SizeForm.Large ? 44 : 0;
            }
        }
    }

    /// <summary>A text box in a ribbon bar.</summary>
    public class RibbonTextBox : TextBox
    {
        public RibbonTextBox()
        {
            VerticalAlignment = VerticalAlignment.Center;
        }
    }

    /// <summary>A button of a ribbon window's title bar.</summary>
    public class WindowTitleBarButton : Button
    {
    }
}
