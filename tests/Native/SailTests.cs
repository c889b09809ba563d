/*
 * Tests SailConfig and Sail against small configuration files written to a temporary path. Load
 * writes the config text to that path and calls Init on a fresh SailConfig, which the caller then
 * disposes. The Sail tests build a Sail from such a config, copy bytes into its buffer, swap
 * frames, and check the log file and how often Release runs. The temporary file is removed in
 * Dispose.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using ManagedSail;
using Xunit;

namespace Tests.Native
{
    public class SailTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own temporary
        /// file, and Dispose deletes it afterwards.
        /// </summary>
        private readonly string file = Path.GetTempFileName();

        public void Dispose()
        {
            File.Delete(file);
        }

        /// <summary>
        /// Init has to run after the text is written, since it reads the file.
        /// </summary>
        private SailConfig Load(string text)
        {
            File.WriteAllText(file, text);
            SailConfig config = new SailConfig();
            config.Init(file);
            return config;
        }

        [Fact]
        public void ConfigIsLoadedReadAndChanged()
        {
            using (SailConfig c = Load("appName wall viewer\nwinX 1\nwinY 2\nwinWidth 300\nwinHeight 200\n"
                + "resX 40\nresY 30\npixFmt 7\nimageMap 5 6 30 20\n"))
            {
                Assert.Equal(new object[] { "wall viewer", 1, 2, 300, 200, 40, 30, PixelFormat.format8888 },
                    new object[] { c.ApplicationName, c.WindowX, c.WindowY, c.WindowWidth, c.WindowHeight,
                        c.ResolutionX, c.ResolutionY, c.SagePixelFormat });
                SageRectangle map = c.ImageMap;
                Assert.Equal(new[] { 5, 6, 30, 20 }, new[] { map.X, map.Y, map.Width, map.Height });
                c.ApplicationName = "app";
                c.WindowHeight = 480;
                c.SagePixelFormat = PixelFormat.format565;
                Assert.Equal(new object[] { "app", 300, 480, PixelFormat.format565 },
                    new object[] { c.ApplicationName, c.WindowWidth, c.WindowHeight, c.SagePixelFormat });
                // A 300-character name reads back as 255 characters, so the setter caps the name's
                // length.
                c.ApplicationName = new string('n', 300);
                Assert.Equal(new string('n', 255), c.ApplicationName);
            }
        }

        [Fact]
        public void ImageMapWithoutPixelSizeIsTheNormalizedBounds()
        {
            using (SailConfig c = Load("imageBounds 0.25 0.75 0 0.5\n"))
            {
                // Bounds 0.25 0.75 0 0.5 applied to (10, 20, 200, 100) give x = 10 + 0.25·200 =
                // 60, width = 0.5·200 = 100, y = 20 + 0·100 = 20, height = 0.5·100 = 50.
                SageRectangle r = new SageRectangle(10, 20, 200, 100) * c.ImageMap;
                Assert.Equal(new[] { 60, 20, 100, 50 }, new[] { r.X, r.Y, r.Width, r.Height });
            }
        }

        [Fact]
        public void InitOfAMissingFileThrows()
        {
            using (SailConfig c = new SailConfig())
                Assert.Throws<Exception>(() => c.Init(file + ".missing"));
        }

        [Fact]
        public void FramesAreSwappedInEachModeAndLoggedUntilShutdown()
        {
            // The relative name resolves against the current working directory.
            const string log = "managedsail.txt";
            bool existed = File.Exists(log);
            // Counting the existing lines lets the test pass when an earlier run left the log in
            // place.
            int before = existed ? File.ReadAllLines(log).Length : 0;
            using (SailConfig c = Load("resX 4\nresY 2\npixFmt 5\n"))
            using (Sail sail = new Sail(c))
            {
                foreach (SwapBufferMode mode in Enum.GetValues(typeof(SwapBufferMode)))
                {
                    Marshal.Copy(new byte[24], 0, sail.GetBuffer(), 24);
                    sail.SwapBuffer(mode);
                }
                sail.Shutdown();
                Assert.Throws<Exception>(() => sail.SwapBuffer(SwapBufferMode.Blocking));
            }
            // The count is checked only after the using block has disposed both objects, and the
            // log is deleted only if this test created it.
            Assert.Equal(before + 4, File.ReadAllLines(log).Length);
            if (!existed)
                File.Delete(log);
        }

        private class CountingSail : Sail
        {
            public int Releases;

            public CountingSail(SailConfig config) : base(config)
            {
            }

            /// <summary>
            /// This override does not call the base Release, so it only counts calls.
            /// </summary>
            protected override void Release()
            {
                Releases++;
            }
        }

        [Fact]
        public void ASecondDisposeFreesNothing()
        {
            using (SailConfig c = Load("resX 4\nresY 2\n"))
            {
                CountingSail sail = new CountingSail(c);
                sail.Dispose();
                sail.Dispose();
                // The second Dispose must not call Release again.
                Assert.Equal(1, sail.Releases);
            }
        }
    }
}
