/*
 * Runs the Grids plug-in end to end. Each test opens a Session on a freshly written response file
 * and runs host frames with RunUntil until the layer's private geometry appears or changes. It
 * then reads vertices, colours, palette state or watcher text through reflection helpers. Vertices
 * expects exactly one PositionColor primitive group, and Colour turns a field value into the ARGB
 * the colour map should give it, so expected colours follow from the formulas in Session's file.
 * After changing world time, parameter, palette or algorithm, each test waits on a condition
 * before asserting, because the new state shows only after later frames.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.DirectX;
using VisualEsse;
using VisualEsse.DataEngine;
using VisualEsse.DataEngine.Types;
using VisualEsse.Grids.UI;
using VisualEsse.Plugins;
using VisualEsse.UI;
using VisualEsse.Visualization;
using VisualEsse.Visualization.VertexTypes;
using Xunit;

namespace Tests.Grids
{
    /// <summary>
    /// The jobs of the Grids plug-in, run in the host stand-in on a saved response file.
    /// </summary>
    [Collection("host")]
    public class GridsPluginTests
    {
        static D3DCompositeGeometricObject Geometry(SurfaceDrawings layer)
        {
            // Reads the layer's private field, which stays null until the first build finishes;
            // the tests poll this for readiness.
            return Session.Get<D3DCompositeGeometricObject>(layer, "geometry");
        }

        static PositionColor[] Vertices(SurfaceDrawings layer)
        {
            // Single throws unless the geometry holds exactly one PositionColor group, so a build
            // split into several groups fails here.
            var pg = Geometry(layer).GetPrimitives<PositionColor>().Single();
            // Copies each vertex by index into a plain array so assertions can enumerate it.
            return Enumerable.Range(0, pg.VertexArray.VerticesNumber).Select(i => pg.VertexArray[i]).ToArray();
        }

        /// <summary>Colour map colour of a value for the palette range and opacity 200.</summary>
        static int Colour(double value, double min, double max)
        {
            // Maps the value to its fraction of the range: 240 in 200..300 gives 0.4, and 240 in
            // 230..250 gives 0.5.
            Color c = LinearPalette.RedGreenBluePalette.GetColor((value - min) / (max - min));
            // Caps alpha at 200, the opacity every parameter in the written file carries.
            return Color.FromArgb(Math.Min(200, (int)c.A), c.R, c.G, c.B).ToArgb();
        }

        static void Select(SurfaceDrawings layer, string name)
        {
            // Goes through the layer's own control tab and selector, so the change takes the same
            // path as a user's choice.
            var tab = Session.Get<GridParameterControlTab>(layer, "controlTab");
            var selector = Session.Get<MultiStepSelector>(tab.DataSourceControl, "parameterSelector");
            // The description is looked up at level "surface", 0, the only vertical coordinate the
            // written file declares.
            selector.SelectedItem = Session.Get<DataProvider>(layer, "dataProvider").MetadataProvider.GetDescription(name, "surface", 0);
        }

        [Fact]
        public void LoadBuildsTheColourMapOfTheFileOnTheLayersSphere()
        {
            using (var s = new Session(Session.WriteResponse()))
            {
                SurfaceDrawings layer = s.Layers.Single();
                // Being in the world's renderable objects means the layer is drawn with the globe.
                Assert.Contains(layer, s.WorldLayers);
                Assert.NotNull(s.Plugin.ControlPanel["addGridParameter"]);
                // Without a finished build, Vertices below would throw on a null geometry.
                Assert.True(s.RunUntil(() => Geometry(layer) != null));
                Assert.IsType<ColorMapAlgorithm>(Session.Get<IAlgorithm>(layer, "algorithm"));
                PositionColor[] v = Vertices(layer);
                // Anything above 20 vertices rules out a degenerate build; the exact count depends
                // on the visible region.
                Assert.True(v.Length > 20);
                // The last step (12 h): air = 240 everywhere.
                Assert.All(v, p => Assert.Equal(Colour(240, 200, 300), p.color));
                // The distance of every vertex from the origin must equal the layer radius to
                // within one part in a million, so the map lies on the sphere and not on a flat
                // plane.
                Assert.All(v, p => Assert.InRange(new Vector3(p.X, p.Y, p.Z).Length() / layer.Radius, 0.999999, 1.000001));
            }
        }

        [Fact]
        public void WorldTimeAndParameterChangesRebuildFromTheFile()
        {
            using (var s = new Session(Session.WriteResponse()))
            {
                SurfaceDrawings layer = s.Layers.Single();
                Assert.True(s.RunUntil(() => Geometry(layer) != null));
                // Seven hours lies between the 6 h and 12 h steps; the expected 230 is air at t =
                // 1, so the field from the step before is shown.
                s.Plugin.TimeControl.WorldTime.Time = Session.Start.AddHours(7);
                // Polls the first vertex because the rebuild for the new time finishes on a later
                // frame.
                Assert.True(s.RunUntil(() => Vertices(layer)[0].color == Colour(230, 200, 300)));

                Select(layer, "slp");
                // Units come from the file, where each parameter's units are "u" followed by its
                // name.
                Assert.Equal("uslp", layer.SelectedParameter.Units);
                // Waiting for any change from the air colour is enough to know the slp build has
                // replaced the old geometry.
                Assert.True(s.RunUntil(() => Vertices(layer)[0].color != Colour(230, 200, 300)));
                // slp at the camera's centre (0, 0) at 6 h is 1001.
                var centre = Vertices(layer).OrderBy(p => Math.Abs(p.Y) + Math.Abs(p.Z)).First();
                // 1001 lies in slp's file range 990..1030 at fraction 0.275.
                Assert.Equal(Colour(1001, 990, 1030), centre.color);
            }
        }

        [Fact]
        public void PaletteChangeIsAppliedRebuiltAndKeptPerParameter()
        {
            using (var s = new Session(Session.WriteResponse()))
            {
                SurfaceDrawings layer = s.Layers.Single();
                Assert.True(s.RunUntil(() => Geometry(layer) != null));
                var tab = Session.Get<GridParameterControlTab>(layer, "controlTab");
                var range = new PaletteDescription(new VisualEsse.DataEngine.Types.Range(230, 250), PaletteDescription.PaletteType.RedGreenBlue,
                    PaletteDescription.MinMaxType.Metadata);
                range.Opacity = 200;
                // Calls the layer's private handler directly with the algorithm control as sender,
                // as that control would raise it.
                Session.Call(layer, "PaletteChanged", tab.AlgorithmControl, new PaletteDescriptionChangeEventArgs(range));
                // 240 is the middle of the new 230..250 range, so a matching colour proves the new
                // palette was applied and the layer rebuilt.
                Assert.True(s.RunUntil(() => Vertices(layer)[0].color == Colour(240, 230, 250)));

                Select(layer, "slp");
                // The return value is ignored; the following assertion fails by itself if the
                // change never settles.
                s.RunUntil(() => !Session.Get<bool>(layer, "dataChanged"));
                // slp takes its own range from the file (min 990), not the 230 just set for air.
                Assert.Equal(990, ((IPaletteAlgorithm)Session.Get<IAlgorithm>(layer, "algorithm")).PaletteDescription.range.Min);
                Select(layer, "air");
                s.RunUntil(() => !Session.Get<bool>(layer, "dataChanged"));
                // Returning to air brings back the 230 set earlier, so each palette is kept per
                // parameter.
                Assert.Equal(230, ((IPaletteAlgorithm)Session.Get<IAlgorithm>(layer, "algorithm")).PaletteDescription.range.Min);

                layer.Algorithm = typeof(Isoline2dPlotter);
                // A newly chosen algorithm starts from air's file range (min 200), not from the
                // 230 held by the colour map.
                Assert.Equal(200, ((IPaletteAlgorithm)Session.Get<IAlgorithm>(layer, "algorithm")).PaletteDescription.range.Min);
            }
        }

        [Fact]
        public void ValueWatcherShowsTheBilinearValueAtTheCameraCentre()
        {
            using (var s = new Session(Session.WriteResponse()))
            {
                SurfaceDrawings layer = s.Layers.Single();
                var watcher = Session.Get<GridParameterControlTab>(layer, "controlTab").ParameterWatcher;
                watcher.IsOn = true;
                // The first parameter's units as well: air is 240 everywhere at 12 h.
                Assert.True(s.RunUntil(() => "Value: 240.00 uair".Equals(watcher.Text)));
                Select(layer, "slp");
                // Looks at latitude 5, longitude 5, midway between knots at 0 and 10 on both axes.
                s.Look(5, 5);
                // At 12 h: 1000 + 0.5 + 1 + 2.
                Assert.True(s.RunUntil(() => "1003.50".Equals(watcher.Value)));
                // Text wraps Value with a "Value: " prefix and the parameter's units.
                Assert.Equal("Value: 1003.50 uslp", watcher.Text);
            }
        }

        /// <summary>Closes the message boxes open on any thread, noting their texts.</summary>
        static void CloseMessages(List<string> messages)
        {
            // Matches by type name, and ToArray takes a snapshot before any close is queued.
            foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name.Contains("MessageBox")).ToArray())
            {
                // The text comes from the form's private field, because the box's visible text is
                // not exposed.
                messages.Add(Session.Get<string>(f, "msgbox_text"));
                // BeginInvoke queues the close on the thread that owns the form, which may not be
                // this one.
                f.BeginInvoke(new MethodInvoker(f.Close));
            }
        }

        [Fact]
        public void AFailedBuildIsReportedAndWorldTimePlaysOnAfterIt()
        {
            using (var s = new Session(Session.WriteResponse()))
            {
                SurfaceDrawings layer = s.Layers.Single();
                // Settling first means the failure below comes from the algorithm switch and not
                // from the initial build.
                s.Settle(layer);
                var messages = new List<string>();
                // The properties dialog offers every algorithm; vector markers take no scalar field.
                layer.Algorithm = typeof(VectorMarkers);
                // Closes boxes every frame, because an open modal box could otherwise block the
                // run.
                Assert.True(s.RunUntil(() => { CloseMessages(messages); return messages.Count > 0; }));
                Assert.Equal("VectorMarkers algorithm: wrong input data", messages[0]);

                var time = s.Plugin.TimeControl.WorldTime;
                // Resetting to the start time makes any later value prove the clock moved.
                time.Time = Session.Start;
                time.Start();
                // Tick is what the time control does on each frame.
                Assert.True(s.RunUntil(() => { CloseMessages(messages); time.Tick(); return time.Time > Session.Start; }));
            }
        }

        [Fact]
        public void AddParameterFromAFileAddsALayerWithItsTabAndClosingTheTabRemovesIt()
        {
            using (var s = new Session(Session.WriteResponse()))
            {
                // Invokes the private menu handler with null sender and arguments, which it must
                // accept.
                Session.Call(s.Plugin, "OnAddLayer", null, null);
                var form = Session.Get<AddParameterForm>(s.Plugin, "addParameterForm");
                // A second, separate response file is written, so the added layer has its own data
                // source.
                Session.Get<TextBox>(form, "fileBox").Text = Session.WriteResponse();
                // Clicking the accept button runs the form's own accept path instead of setting
                // the result directly.
                form.AcceptButton.PerformClick();
                Assert.Equal(2, s.Layers.Count);
                SurfaceDrawings added = s.Layers[1];
                Assert.Contains(added, s.WorldLayers);
                Assert.True(s.RunUntil(() => Geometry(added) != null));

                ((GridParameterControlTab)s.Plugin.ControlPanel[added.PersonalID.ToString()]).Dispose();
                // Disposing the tab removes the layer from the plug-in, takes it out of the world
                // and disposes it, all in one step.
                Assert.Single(s.Layers);
                Assert.DoesNotContain(added, s.WorldLayers);
                Assert.True(added.Disposed);
            }
        }

        [Theory]
        [InlineData(",VisualEsse")]
        [InlineData("")]
        public void GdpBuildsTheNamedProviderFromTheFile(string assembly)
        {
            string file = Session.WriteResponse();
            using (var s = new Session(file, "-gdp", typeof(EsseResponseDataProvider).FullName + assembly))
            {
                SurfaceDrawings layer = s.Layers.Single();
                Assert.IsType<EsseResponseDataProvider>(Session.Get<DataProvider>(layer, "dataProvider"));
                Assert.True(s.RunUntil(() => Geometry(layer) != null));
            }
        }

        [Fact]
        public void AnUnreadableFileIsReportedAndTheHostKeepsRunning()
        {
            // The path is built but never written, so loading fails.
            using (var s = new Session(Path.Combine(Path.GetTempPath(), "missing-response.xml")))
            {
                // The load exception is caught by Session, and its message must name the file.
                Assert.Contains("missing-response.xml", s.LoadError.Message);
                Assert.Empty(s.Layers);
                int frames = 0;
                // Four frames are enough to show the host still renders after a failed load.
                Assert.True(s.RunUntil(() => ++frames > 3));
            }
        }
    }
}
