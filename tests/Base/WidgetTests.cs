/*
 * Checks VisualEsse.UI widgets: key reference counting and tabs in the control panel, the
 * level-by-level parameter selector over metadata.xml, check marks in the list box, drawing a
 * button narrower than its text, editors built from DisplayMode attributes, and scroll bar
 * stepping. Tests that need a control panel build one on the shared Host window and make their UI
 * calls through Host.Do. List box, properties widget and scroll bar tests build bare widgets and
 * call their handlers directly on the test thread.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using VScrollBar = VisualEsse.UI.VScrollBar;
using VisualEsse;
using VisualEsse.DataEngine;
using VisualEsse.DataEngine.Types;
using VisualEsse.UI;
using Xunit;

namespace Tests.Base
{
    /// <summary>
    /// Offers two names for the combo box and turns the chosen name into a Type: "Int" gives int,
    /// anything else double.
    /// </summary>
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

        /// <summary>
        /// Plain carries no DisplayMode attribute; the test still expects three child widgets in
        /// all.
        /// </summary>
        public int Plain { get; set; }
    }

    class CountedButton : TextButton
    {
        public int Frames;
        /// <summary>
        /// A frame is counted only after the base drawing returns without throwing.
        /// </summary>
        public override void Render(WorldWind.DrawArgs drawArgs) { base.Render(drawArgs); Frames++; }
    }

    [Collection("Host")]
    public class WidgetTests
    {
        /// <summary>
        /// Touching Host.App creates the shared window before any test in this class runs.
        /// </summary>
        static WidgetTests() { Assert.NotNull(Host.App); }

        [Fact]
        public void ControlPanelCountsReferencesPerKeyAndDropsEmptyTabs()
        {
            ControlPanel panel = Host.Do(() => new ControlPanel(Host.App.WorldWindow));
            WorldWind.Widgets.IWidget label = panel.AddControl("k", typeof(VisualEsse.UI.Label));
            // A second add under the same key returns the same widget; the first remove returns
            // false while one reference is left, and the second returns true and empties the
            // panel.
            Assert.Same(label, panel.AddControl("k", typeof(VisualEsse.UI.Label)));
            Assert.False(panel.RemoveControl("k"));
            Assert.True(panel.RemoveControl("k"));
            Assert.Equal(0, panel.Count);

            // A control placed in a tab is reachable both from its tab and from the panel itself.
            WorldWind.Widgets.IWidget inTab = panel.AddControlInTab("Tab", "t", typeof(VisualEsse.UI.Label), false);
            Assert.Same(inTab, panel.GetTabForControl("t")["t"]);
            Assert.Same(inTab, panel["t"]);
            Assert.True(panel.RemoveControl("t"));
            Assert.Equal(0, panel.Count);
        }

        [Fact]
        public void ClosingATabRemovesItsControls()
        {
            ControlPanel panel = Host.Do(() => new ControlPanel(Host.App.WorldWindow));
            panel.AddControlInTab("Tab", "t", typeof(VisualEsse.UI.Label), false);
            ControlPanelTab tab = panel.GetTabForControl("t");
            bool closed = false;
            tab.Closed += delegate { closed = true; };
            // The close box rectangle is held in a private field and stays empty until the tab has
            // been drawn, so the test waits for it and then presses its centre.
            FieldInfo closeBox = typeof(ControlPanelTab).GetField("rectCloseActual", BindingFlags.NonPublic | BindingFlags.Instance);
            Rectangle x = Rectangle.Empty;
            Assert.True(Host.Until(() => !(x = (Rectangle)closeBox.GetValue(tab)).IsEmpty));
            Host.Do(() => tab.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x.X + x.Width / 2, x.Y + x.Height / 2, 0)));
            Assert.True(closed);
            Assert.Equal(0, panel.Count);
        }

        /// <summary>
        /// The panel's parameter control over the shipped metadata.xml: "air-0" first, then one
        /// list per selector level (a level with one value is taken by itself).
        /// </summary>
        [Fact]
        public void DataSourceControlChoosesAParameterLevelByLevel()
        {
            // metadata.xml is copied into a fresh temporary directory, which the provider is then
            // given as its home.
            string home = Path.Combine(Path.GetTempPath(), "base-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            File.Copy(Path.Combine(PluginExtensions.HomeDirectory, "metadata.xml"), Path.Combine(home, "metadata.xml"));
            DataProvider provider = new EsseWebServiceDataProvider(home, "offline", "EsseResource", "local");
            ControlPanel panel = Host.Do(() => new ControlPanel(Host.App.WorldWindow));
            DataSourceControl control = Host.Do(() => panel.ShowDataSourceControl());
            EsseParameterDescription chosen = null;
            panel.ParameterChanged += (s, e) => chosen = e.Parameter;
            // Setting the provider selects a first parameter, "air", and raises ParameterChanged.
            Host.Do(() => control.DataProvider = provider);
            Assert.Equal("air", chosen.LocalKey);

            MultiStepSelector selector = (MultiStepSelector)control.ChildWidgets[0];
            TextButton caption = (TextButton)selector.ChildWidgets[0];
            // Opens the first list by pressing 1 pixel inside the caption.
            Action open = () => Host.Do(() => caption.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, caption.AbsoluteLocation.X + 1, caption.AbsoluteLocation.Y + 1, 0)));
            // Waits until the newest child of the selector is a list holding the item, then
            // selects it by index, which opens the next level or completes the choice.
            Action<string> pick = item =>
            {
                VisualEsse.UI.ListBox box = null;
                Assert.True(Host.Until(() =>
                {
                    box = selector.ChildWidgets[selector.ChildWidgets.Count - 1] as VisualEsse.UI.ListBox;
                    return box != null && box.Items.Cast<object>().Any(o => o.ToString() == item);
                }));
                Host.Do(() => box.SelectedIndex = box.Items.Cast<object>().ToList().FindIndex(o => o.ToString() == item));
            };
            open();
            pick("Zonal wind");
            pick("500");
            // "Zonal wind" at level "500" resolves to uwnd at level 500.
            Assert.Equal("uwnd", chosen.LocalKey);
            Assert.Equal(500, chosen.Level);
            Assert.Same(chosen, control.SelectedParameter);

            // Escape with two lists open closes both; the caption then opens the first level again.
            open();
            pick("Zonal wind");
            Host.Do(() => selector.OnKeyDown(new KeyEventArgs(Keys.Escape)));
            // No list boxes may remain and the caption must be unchecked.
            Assert.Equal(0, Host.Do(() => Enumerable.Range(0, selector.ChildWidgets.Count).Count(i => selector.ChildWidgets[i] is VisualEsse.UI.ListBox)));
            Assert.False(caption.Checked);
            chosen = null;
            open();
            pick("Zonal wind");
            pick("500");
            Assert.Equal("uwnd", chosen.LocalKey);

            // Clearing the selection raises ParameterChanged with a null parameter and empties the
            // caption.
            Host.Do(() => selector.SelectedItem = null);
            Assert.Null(chosen);
            Assert.Equal("", caption.Text);
        }

        [Fact]
        public void ListBoxKeepsChecksOnTheirItemsWhenAnItemIsRemoved()
        {
            VisualEsse.UI.ListBox box = new VisualEsse.UI.ListBox { CheckMode = true, AutoCheck = true, ClientSize = new Size(100, 88) };
            box.Items.AddRange(new[] { "a", "b", "c", "d" });
            // Row i is clicked at y = 14 + 20·i, so row 1 is at 34 and row 3 at 74, which assumes
            // 20-pixel rows.
            Func<int, MouseEventArgs> row = i => new MouseEventArgs(MouseButtons.Left, 1, 10, 14 + 20 * i, 0);
            box.OnMouseUp(row(1));
            box.OnMouseUp(row(3));
            // Removing "a" moves "b" and "d" to rows 0 and 2; their checks and the selection of
            // "d" must move with them.
            box.Items.RemoveAt(0);
            Assert.Equal("d", box.SelectedItem);
            // "b" and "d" are still checked, so a click on each unchecks it and clears the selection.
            box.OnMouseUp(row(0));
            Assert.Null(box.SelectedItem);
            box.OnMouseUp(row(2));
            Assert.Null(box.SelectedItem);
        }

        [Fact]
        public void TextButtonDrawsALabelWiderThanItself()
        {
            ControlPanel panel = Host.Do(() => new ControlPanel(Host.App.WorldWindow));
            CountedButton button = Host.Do(() => (CountedButton)panel.AddControl("b", typeof(CountedButton)));
            // Eight pixels is narrower than the label "W"; a counted frame shows that drawing it
            // did not fail.
            Host.Do(() => { button.Text = "W"; button.ClientSize = new Size(8, 20); });
            Assert.True(Host.Until(() => button.Frames > 0));
            Host.Do(() => panel.RemoveControl("b"));
        }

        [Fact]
        public void PropertiesWidgetEditsDisplayModeProperties()
        {
            Drawing d = new Drawing { Palette = PaletteDescription.Default };
            PropertiesWidget w = new PropertiesWidget { SelectedObject = d };
            // Three editors are built, one per property, the palette's compound one first.
            Assert.Equal(3, w.ChildWidgets.Count);
            Assert.Equal("WidgetColorPalette", w.ChildWidgets[0].GetType().Name);
            VisualEsse.UI.ComboBox combo = Assert.IsType<VisualEsse.UI.ComboBox>(w.ChildWidgets[2]);
            // Index 1 picks "Double", which the converter turns into typeof(double).
            combo.SelectedIndex = 1;
            Assert.Equal(typeof(double), d.Algorithm);
            combo.SelectedIndex = 0;
            Assert.Equal(typeof(int), d.Algorithm);
        }

        static VScrollBar ScrollBar()
        {
            // The bar is placed in a parent widget before the tests drive it.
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
            // A delta of 120 is one notch up, lowering 10 to 9; -240 is two notches down, raising
            // 9 to 11.
            bar.OnMouseWheel(new MouseEventArgs(MouseButtons.None, 0, 5, 50, 120));
            Assert.Equal(9, bar.Value);
            bar.OnMouseWheel(new MouseEventArgs(MouseButtons.None, 0, 5, 50, -240));
            Assert.Equal(11, bar.Value);
        }

        [Fact]
        public void ScrollBarTrackPagesButArrowsStep()
        {
            VScrollBar bar = ScrollBar();
            // From 0, a track click at y 70 pages to 3; y 90, read by the test as the lower arrow,
            // steps to 4; y 16, in the track above the thumb, pages back by 3 to 1.
            bar.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 5, 70, 0));
            Assert.Equal(3, bar.Value);
            bar.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 5, 90, 0));
            Assert.Equal(4, bar.Value);
            bar.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 5, 16, 0));
            Assert.Equal(1, bar.Value);
        }
    }
}
