/*
 * Drives plug-ins, forms and a push-pin layer inside the shared Host window and checks what a user
 * would see: the menu button, panel item and layer a plug-in adds, the properties form, layer
 * reordering, the time buttons and push-pin mouse-over text. Calls that touch UI objects go
 * through Host.Do so they run on the window's thread, and anything settled only by drawing is
 * awaited with Host.Until. Because every test shares one window, most of them unload or remove
 * what they added in a finally block.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using VisualEsse;
using VisualEsse.DataEngine;
using VisualEsse.Plugins;
using VisualEsse.UI;
using WorldWind;
using WorldWind.Menu;
using Xunit;

namespace Tests.Base
{
    /// <summary>
    /// A settable time range and step, also used as a plain object to show in the properties form.
    /// </summary>
    class Context : ITimeContext
    {
        public DateTime TimeMin { get; set; }
        public DateTime TimeMax { get; set; }
        public TimeSpan TimeStep { get; set; }
    }

    /// <summary>
    /// xUnit runs classes of one collection one after another, so these tests and WidgetTests never
    /// drive the shared window at once.
    /// </summary>
    [Collection("Host")]
    public class PluginTests
    {
        [Fact]
        public void LoadAddsButtonPanelItemAndLayer_ButtonHidesThem_UnloadRemoves()
        {
            TestPlugin p = Host.Load<TestPlugin>();
            ToolStripItemCollection items = Host.App.WorldWindow.MenuBar.Items;
            // The button just added is taken as the last WindowsControlMenuButton on the bar.
            WindowsControlMenuButton button = Host.Do(() => items.OfType<WindowsControlMenuButton>().Last());
            Assert.Equal("Test", button.Text);
            Assert.NotNull(p.ControlPanel["test-item"]);
            // The layer is drawn by the window's render loop, so a frame is awaited rather than
            // asserted at once.
            Assert.True(Host.Until(() => p.Layer.Frames > 0));

            // Recorded so that hiding can be shown to remove exactly one panel item, the plug-in's
            // "test-item".
            int count = p.ControlPanel.Count;
            // The first click hides the plug-in: main control hidden, layer off, its panel item
            // removed.
            Host.Do(() => button.PerformClick());
            Assert.False(p.MainControl.Visible);
            Assert.False(p.Layer.IsOn);
            Assert.Equal(count - 1, p.ControlPanel.Count);

            // A second click shows it again and turns the layer back on.
            Host.Do(() => button.PerformClick());
            Assert.True(p.Layer.IsOn);
            Host.Do(() => p.Unload());
            // The menu items are copied to a list on the UI thread, which owns the collection.
            Assert.DoesNotContain(button, Host.Do(() => items.Cast<ToolStripItem>().ToList()));
            Assert.True(p.Layer.Disposed);
        }

        [Fact]
        public void PluginWithoutMenuBitmapLoadsAndUnloads()
        {
            BarePlugin p = Host.Load<BarePlugin>();
            Assert.Null(p.MainControl);
            Host.Do(() => p.Unload());
        }

        [Fact]
        public void PropertiesFormShowsAnObjectSwappedIntoTheSelectedSlot()
        {
            // Four distinct objects, so Assert.Same can tell which one the grid shows.
            Context layer = new Context(), algorithm = new Context(), source = new Context(), next = new Context();
            PropertiesForm form = Host.Do(() => new PropertiesForm(layer, algorithm, source));
            try
            {
                // The slot is selected and then given a new object in the same UI call; the tab
                // must stay selected and the grid must show the new object.
                Host.Do(() => { form.SelectedTab = 1; form.UpdateTab(1, next); });
                Assert.Equal(1, Host.Do(() => form.SelectedTab));
                Assert.Same(next, Host.Do(() => form.Controls.OfType<PropertyGrid>().Single().SelectedObject));
            }
            finally
            {
                Host.Do(() => form.Dispose());
            }
        }

        [Fact]
        public void ReorderLinkOpensFormAndReorderSwapsSurfaceRadii()
        {
            // Loaded in order a then b, which the first radius check depends on.
            TestPlugin a = Host.Load<TestPlugin>(), b = Host.Load<TestPlugin>();
            try
            {
                double r = Host.App.WorldWindow.CurrentWorld.EquatorialRadius;
                // b's surface radius is expected to sit above a's by 0.005 of the equatorial
                // radius, compared to 2 decimal places; with a radius of 1000 the gap would be 5.
                Assert.Equal(0.005 * r, b.Layer.SurfaceDrawingRadius - a.Layer.SurfaceDrawingRadius, 2.0);

                // The link's position is known only once it has been laid out, hence the wait for
                // a positive X.
                WorldWind.Widgets.IWidget link = a.ControlPanel["EsseLayersOrderingFormKey"];
                Assert.True(Host.Until(() => link.AbsoluteLocation.X > 0));
                // The click lands 5 pixels inside the link's top-left corner, in window
                // coordinates.
                Host.Click(new Point(link.AbsoluteLocation.X + 5, link.AbsoluteLocation.Y + 5));
                LayersOrderForm form = Host.Do(() => Application.OpenForms.OfType<LayersOrderForm>().Single());

                // a's layer is selected and moved down, so the radius gap must reverse with the
                // same size.
                int ia = form.DataSource.IndexOf(a.Layer);
                Host.Do(() =>
                {
                    ((System.Windows.Forms.ListBox)form.Controls[0]).SelectedIndex = ia;
                    form.Controls.OfType<Button>().Single(x => x.Text == "Down").PerformClick();
                    form.Close();
                });
                Assert.Equal(0.005 * r, a.Layer.SurfaceDrawingRadius - b.Layer.SurfaceDrawingRadius, 2.0);
            }
            finally
            {
                // Both are unloaded even on failure, so later tests see no extra layers or
                // buttons.
                Host.Do(() => { a.Unload(); b.Unload(); });
            }
        }

        [Fact]
        public void TimeButtonsStepWithinContextAndRaiseTimeChanged()
        {
            TestPlugin p = Host.Load<TestPlugin>();
            try
            {
                // Two days in 6-hour steps, so stepping can be checked against exact times.
                Context c = new Context { TimeMin = new DateTime(2000, 1, 1), TimeMax = new DateTime(2000, 1, 3), TimeStep = TimeSpan.FromHours(6) };
                TimeControl tc = p.TimeControl;
                WorldTime wt = tc.WorldTime;
                int changes = 0;
                // Counts every raise from here on; the final check expects four.
                wt.TimeChanged += t => changes++;
                // Finds a time button by the end of its image path and returns a point 2 pixels
                // inside it, in window coordinates.
                Func<string, Point> at = name =>
                {
                    ImagePushButton btn = Enumerable.Range(0, tc.ChildWidgets.Count).Select(i => tc.ChildWidgets[i])
                        .OfType<ImagePushButton>().Single(x => x.ImagePath.EndsWith(name));
                    return new Point(btn.AbsoluteLocation.X + 2, btn.AbsoluteLocation.Y + 2);
                };
                // Button positions are read only after the time control has been laid out.
                Assert.True(Host.Until(() => tc.AbsoluteLocation.X > 0));
                DateTime before = wt.Time;
                Host.Click(at("SmallStepForward.png"));
                Host.Click(at("SmallStepBackward.png"));
                // With no context added, one step forward and one back must return to the starting
                // time.
                Assert.Equal(before, wt.Time);

                Host.Do(() => { tc.AddTimeContext(c); wt.Time = c.TimeMin; });
                Host.Click(at("SmallStepForward.png"));
                // One small step adds the context's 6 hours.
                Assert.Equal(new DateTime(2000, 1, 1, 6, 0, 0), wt.Time);
                Host.Click(at("BigStepForward.png"));
                // A big step forward from 06:00 is expected to land exactly on TimeMax here.
                Assert.Equal(c.TimeMax, wt.Time);
                Host.Click(at("SeekToStart.png"));
                Assert.Equal(c.TimeMin, wt.Time);
                Assert.Equal(4, changes);
                Host.Do(() => tc.RemoveTimeContext(c));
            }
            finally
            {
                Host.Do(() => p.Unload());
            }
        }

        [Fact]
        public void PushPinUnderMouseShowsTextAndIsInitializedAsync()
        {
            PushPinLayer layer = new PushPinLayer("pins", PluginExtensions.HomeDirectory, Host.App.WorldWindow.CurrentWorld);
            PushPinLatLon pin = new PushPinLatLon(0, 0) { TextMode = PushPin.TextDisplayMode.VisibleUnderMouse };
            PushPinLatLon far = new PushPinLatLon(40, 40);
            layer.Add(pin);
            layer.Add(far);
            Size s = Host.Do(() => Host.App.WorldWindow.ClientSize);
            // The mouse is placed at the centre of the client area, where the test expects the pin
            // at 0,0 to be drawn, so only that pin is under it.
            DrawArgs.LastMousePosition = new Point(s.Width / 2, s.Height / 2);
            Host.Do(() => Host.App.WorldWindow.CurrentWorld.RenderableObjects.Add(layer));
            try
            {
                // Mouse-over text is decided while frames are drawn, so it is awaited.
                Assert.True(Host.Until(() => pin.IsTextVisible));
                Assert.False(far.IsMouseOver);
                // Initialization is awaited separately, since it can finish later than the first
                // frame that draws the pin.
                Assert.True(Host.Until(() => pin.State == ObjectState.Initialized));
            }
            finally
            {
                Host.Do(() => Host.App.WorldWindow.CurrentWorld.RenderableObjects.Remove(layer));
            }
        }
    }
}
