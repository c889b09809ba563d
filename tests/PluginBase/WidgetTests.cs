using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using VScrollBar = VisualEsse.UI.VScrollBar;
using VisualEsse;
using VisualEsse.DataEngine;
using VisualEsse.DataEngine.Types;
using VisualEsse.UI;
using Xunit;

namespace Tests.PluginBase
{
    class AlgorithmConverter : StringConverter
    {
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(new[] { "Int", "Double" });
        }

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            return (string)value == "Int" ? typeof(int) : typeof(double);
        }
    }

    class Drawing
    {
        [DisplayMode(DisplayModeAttribute.ControlType.Compound)]
        public PaletteDescription Palette { get; set; }

        [DisplayMode(DisplayModeAttribute.ControlType.TypeSelectorCombobox, typeof(AlgorithmConverter))]
        public Type Algorithm { get; set; }

        public int Plain { get; set; }
    }

    [Collection("Host")]
    public class WidgetTests
    {
        static WidgetTests() { Assert.NotNull(Host.App); }

        [Fact]
        public void ControlPanelCountsReferencesPerKeyAndDropsEmptyTabs()
        {
            ControlPanel panel = Host.Do(() => new ControlPanel(Host.App.WorldWindow));
            WorldWind.Widgets.IWidget label = panel.AddControl("k", typeof(VisualEsse.UI.Label));
            Assert.Same(label, panel.AddControl("k", typeof(VisualEsse.UI.Label)));
            Assert.False(panel.RemoveControl("k"));
            Assert.True(panel.RemoveControl("k"));
            Assert.Equal(0, panel.Count);

            WorldWind.Widgets.IWidget inTab = panel.AddControlInTab("Tab", "t", typeof(VisualEsse.UI.Label), false);
            Assert.Same(inTab, panel.GetTabForControl("t")["t"]);
            Assert.Same(inTab, panel["t"]);
            Assert.True(panel.RemoveControl("t"));
            Assert.Equal(0, panel.Count);
        }

        [Fact]
        public void PropertiesWidgetEditsDisplayModeProperties()
        {
            Drawing d = new Drawing { Palette = PaletteDescription.Default };
            PropertiesWidget w = new PropertiesWidget { SelectedObject = d };
            Assert.Equal(3, w.ChildWidgets.Count);
            Assert.Equal("WidgetColorPalette", w.ChildWidgets[0].GetType().Name);
            VisualEsse.UI.ComboBox combo = Assert.IsType<VisualEsse.UI.ComboBox>(w.ChildWidgets[2]);
            combo.SelectedIndex = 1;
            Assert.Equal(typeof(double), d.Algorithm);
            combo.SelectedIndex = 0;
            Assert.Equal(typeof(int), d.Algorithm);
        }

        static VScrollBar ScrollBar()
        {
            CompositeWidget parent = new CompositeWidget();
            VScrollBar bar = new VScrollBar(PluginExtensions.HomeDirectory) { ClientSize = new Size(15, 100), Maximum = 20 };
            parent.AddChildWidget(bar);
            return bar;
        }

        [Fact]
        public void ScrollBarWheelMovesOneStepPerNotch()
        {
            VScrollBar bar = ScrollBar();
            bar.Value = 10;
            bar.OnMouseWheel(new MouseEventArgs(MouseButtons.None, 0, 5, 50, 120));
            Assert.Equal(9, bar.Value);
            bar.OnMouseWheel(new MouseEventArgs(MouseButtons.None, 0, 5, 50, -240));
            Assert.Equal(11, bar.Value);
        }

        [Fact]
        public void ScrollBarTrackPagesButArrowsStep()
        {
            VScrollBar bar = ScrollBar();
            bar.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 5, 70, 0));
            Assert.Equal(3, bar.Value);
            bar.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 5, 90, 0));
            Assert.Equal(4, bar.Value);
            bar.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 5, 16, 0));
            Assert.Equal(1, bar.Value);
        }
    }
}
