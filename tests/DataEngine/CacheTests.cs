/*
 * Tests the data engine's XmlBasedCache, FilteredArrayStorage and DMSPDataCacheItem. Each test
 * works on a new folder from TempDir or on a memory stream. The cache tests fill a cache through
 * Put, dispose it, and open a new cache on the same folder, which must read back the index the
 * first one wrote, evictions included. The DMSP tests follow the same pattern: set data, dispose,
 * then reopen on the same XML file with the same or other dimensions.
 */
using System;
using System.IO;
using System.Threading;
using VisualEsse.DataEngine;
using Xunit;

namespace Tests.DataEngine
{
    public class CacheTests
    {
        internal static string TempDir()
        {
            // The Guid in N format makes the folder name unique for each call, so tests do not
            // share a folder.
            string dir = Path.Combine(Path.GetTempPath(), "engine-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Writes length zero bytes under the key. The 20 ms pause spaces out the access times so
        /// that least-recently-used order between entries is clear.
        /// </summary>
        static void Put(ICache cache, CacheKey key, int length)
        {
            using (Stream s = cache.CreateFile(key, FileAccess.ReadWrite))
                s.Write(new byte[length], 0, length);
            Thread.Sleep(20);
        }

        [Fact]
        public void CacheEvictsLeastRecentlyUsedAndReloadsItsIndex()
        {
            string dir = TempDir();
            // Worked example with a limit of 100: a holds 60 bytes and b holds 30, 90 in all.
            // Reading a makes b the least recently used. Adding c would bring the total to 120, so
            // b is evicted and 90 bytes remain.
            CacheKey a = new CacheKey("air", 500), b = new CacheKey("air", 850), c = new CacheKey("slp", 0);
            XmlBasedCache cache = new XmlBasedCache(dir, 100);
            Put(cache, a, 60);
            Put(cache, b, 30);
            cache.OpenFile(a, FileAccess.Read).Close();
            Thread.Sleep(20);
            Put(cache, c, 30);
            Assert.Null(cache.OpenFile(b, FileAccess.Read));
            cache.Dispose();

            // The new cache rebuilds its index from the folder. A key built afresh with equal
            // fields finds the 60-byte file, c is still present, and b stays evicted.
            XmlBasedCache again = new XmlBasedCache(dir, 100);
            using (Stream s = again.OpenFile(new CacheKey("air", 500), FileAccess.Read))
                Assert.Equal(60, s.Length);
            Assert.NotNull(again.OpenOrCreateFile(c, FileAccess.Read));
            Assert.Null(again.OpenFile(b, FileAccess.Read));
        }

        [Fact]
        public void ReloadedIndexOverTheLimitIsCompressed()
        {
            string dir = TempDir();
            XmlBasedCache cache = new XmlBasedCache(dir, 1000);
            Put(cache, new CacheKey(1), 40);
            Put(cache, new CacheKey(2), 40);
            cache.Dispose();
            // The two entries hold 80 bytes, more than the new limit of 50. On loading, the older
            // key 1 is dropped and key 2 is kept.
            XmlBasedCache small = new XmlBasedCache(dir, 50);
            Assert.Null(small.OpenFile(new CacheKey(1), FileAccess.Read));
            Assert.NotNull(small.OpenFile(new CacheKey(2), FileAccess.Read));
        }

        [Fact]
        public void EntryThatCannotBeOpenedIsDroppedWithItsFile()
        {
            string dir = TempDir();
            XmlBasedCache cache = new XmlBasedCache(dir, 1000);
            CacheKey key = new CacheKey("x");
            // While the created stream is still held, OpenFile on the same key fails. The cache
            // then returns null and deletes the entry's file, and closing the held stream
            // afterwards throws ArgumentException.
            Stream held = cache.CreateFile(key, FileAccess.ReadWrite);
            string path = cache.GetFileName(key, false);
            Assert.Null(cache.OpenFile(key, FileAccess.ReadWrite));
            Assert.False(File.Exists(path));
            Assert.Throws<ArgumentException>(() => held.Close());
        }

        [Fact]
        public void StreamClosedInsideItsUsingBlockIsRecorded()
        {
            XmlBasedCache cache = new XmlBasedCache(TempDir(), 100);
            using (Stream s = cache.CreateFile(new CacheKey("x"), FileAccess.ReadWrite))
            {
                s.Write(new byte[10], 0, 10);
                // The Dispose at the end of the using block follows this Close, and the 10 bytes
                // must still be recorded for the later open.
                s.Close();
            }
            using (Stream s = cache.OpenFile(new CacheKey("x"), FileAccess.Read))
                Assert.Equal(10, s.Length);
        }

        [Fact]
        public void StorageReadsZerosWhereNothingWasSavedAndIsRebuiltFromItsStart()
        {
            MemoryStream ms = new MemoryStream();
            // A new storage over an empty stream loads zeros for any range it is asked for.
            FilteredArrayStorage<float> orbit = new FilteredArrayStorage<float>(5, 4, ms);
            Assert.Equal(new float[4], orbit.Load(2, 0, 1, 4));
            Assert.Equal(new byte[2, 3], new FilteredArrayStorage<byte>(4, 3, new MemoryStream()).Load(1, 2, 2, 0, 1, 3));
            // Rewinding before each new storage makes it start from the head of the stream.
            // OpenOrCreateStorage with width 3 writes there a header that the stream-only
            // constructor reads back, giving Width 3.
            ms.Position = 0;
            FilteredArrayStorage<float>.OpenOrCreateStorage(3, 4, ms).Save(2, 0, 1, new float[] { 1, 2, 3, 4 });
            ms.Position = 0;
            FilteredArrayStorage<float> reopened = new FilteredArrayStorage<float>(ms);
            Assert.Equal(3, reopened.Width);
            Assert.Equal(new float[] { 1, 2, 3, 4 }, reopened.Load(2, 0, 1, 4));
        }

        [Fact]
        public void DmspItemStoresImageryAndOrbitAcrossReopen()
        {
            string dir = TempDir(), xml = Path.Combine(dir, "item.xml");
            // The 4 by 3 visible image is the 8 by 6 frame taken at step 2 in both directions:
            // rows 0 to 7 in steps of 2 give 4, and columns 0 to 5 in steps of 2 give 3. Thermal
            // imagery is stored at step 1.
            byte[,] visible = { { 1, 2, 3 }, { 4, 5, 6 }, { 7, 8, 9 }, { 10, 11, 12 } };
            byte[,] thermal = new byte[8, 6];
            thermal[7, 5] = 200;
            float[] lons = { 0, 1, 2, 3, 4, 5, 6, 7 };
            DMSPDataCacheItem item = new DMSPDataCacheItem(dir, new FileStream(xml, FileMode.OpenOrCreate), 8, 6);
            item.SetVisibleImagery(visible, 0, 7, 2, 0, 5, 2);
            item.SetThermalImagery(thermal, 0, 7, 1, 0, 5, 1);
            item.SetOrbitalData(lons, DMSPDataCacheItem.OrbitalData.Longitudes, 0, 7, 1);
            // Orbit data reads as null until OrbitalDataPresented is set to true.
            Assert.Null(item.GetOrbitalData(DMSPDataCacheItem.OrbitalData.Longitudes, 0, 7, 1));
            item.OrbitalDataPresented = true;
            item.Dispose();

            item = new DMSPDataCacheItem(dir, new FileStream(xml, FileMode.Open), 8, 6);
            Assert.Equal(visible, item.GetVisibleImagery(0, 7, 2, 0, 5, 2));
            // Only step 2 was saved for visible imagery, so a request at step 1 finds nothing.
            Assert.Null(item.GetVisibleImagery(0, 7, 1, 0, 5, 1));
            Assert.Equal(thermal, item.GetThermalImagery(0, 7, 1, 0, 5, 1));
            Assert.Equal(lons, item.GetOrbitalData(DMSPDataCacheItem.OrbitalData.Longitudes, 0, 7, 1));
            // Taking longitudes from 1 to 7 in steps of 2 gives 1, 3, 5, 7.
            Assert.Equal(new float[] { 1, 3, 5, 7 }, item.GetOrbitalData(DMSPDataCacheItem.OrbitalData.Longitudes, 1, 7, 2));
            item.Dispose();
            // After Dispose, the item returns null.
            Assert.Null(item.GetThermalImagery(0, 7, 1, 0, 5, 1));
        }

        [Fact]
        public void DmspItemWithOtherDimensionsStartsEmpty()
        {
            string dir = TempDir(), xml = Path.Combine(dir, "item.xml");
            byte[,] image = new byte[10, 6];
            image[9, 5] = 7;
            DMSPDataCacheItem item = new DMSPDataCacheItem(dir, new FileStream(xml, FileMode.OpenOrCreate), 8, 6);
            item.SetVisibleImagery(new byte[8, 6], 0, 7, 1, 0, 5, 1);
            item.SetThermalImagery(new byte[8, 6], 0, 7, 1, 0, 5, 1);
            item.Dispose();
            // No orbit was saved: the imagery is kept all the same.
            item = new DMSPDataCacheItem(dir, new FileStream(xml, FileMode.Open), 8, 6);
            Assert.Equal(new byte[8, 6], item.GetVisibleImagery(0, 7, 1, 0, 5, 1));
            item.Dispose();
            // Reopening with 10 rows instead of 8 finds data of other dimensions, so the item
            // starts empty.
            item = new DMSPDataCacheItem(dir, new FileStream(xml, FileMode.Open), 10, 6);
            Assert.Null(item.GetVisibleImagery(0, 7, 1, 0, 5, 1));
            // The rebuilt files and the shorter entry serve the next open.
            item.SetVisibleImagery(image, 0, 9, 1, 0, 5, 1);
            item.Dispose();
            item = new DMSPDataCacheItem(dir, new FileStream(xml, FileMode.Open), 10, 6);
            // The 10 by 6 image, with its marker at [9,5], survives reopening. Thermal imagery was
            // not set after the rebuild, so it stays null.
            Assert.Equal(image, item.GetVisibleImagery(0, 9, 1, 0, 5, 1));
            Assert.Null(item.GetThermalImagery(0, 7, 1, 0, 5, 1));
            item.Dispose();
        }
    }
}
