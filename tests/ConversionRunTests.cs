/*
 * Runs the converter end to end over temporary old databases and checks the store it leaves
 * behind. The cases cover a second run into the same store, system albums, unreadable databases, a
 * failure inside the loop, refused batches, cancellation, the global mutex, the UI culture and the
 * default paths. Each test writes an OldDatabase and wraps it in a Conversion, which runs Work on
 * a BackgroundWorker and blocks until it completes. The test then queries the store through Items,
 * Item and LinksFrom. Disposing the OldDatabase at the end of each using block deletes its
 * temporary folder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;

using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MItems;
using Xunit;

namespace Nokia.LBDBConv.Tests
{
    public class ConversionRunTests
    {
        /// <summary>
        /// Namespace passed as the second key of every Properties lookup below.
        /// </summary>
        const string MDE = MDSConstants.M_MDE_NS;

        /// <summary>
        /// Two objects that share one tag, one location keyword and one cell: p1 is a JPEG photo
        /// and p2 an SMS with a sender. Only p1's LastModifiedTime comes from the argument, and
        /// p2's stays at 2006-06-14. Passing a later date on a second write therefore makes p1
        /// alone look changed.
        /// </summary>
        static string Objects(string modified)
        {
            return "<Object LBObjectGUID='p1' Name='One' ObjectMimeType='image/jpeg' File='p1.jpg' ObjectTime='2006-05-14T10:30:00'" +
                " LastModifiedTime='" + modified + "'><Tag Keyword='beach'/><LocationTag Keyword='Harbour' KeywordType='8'/>" +
                "<Place CellID='77' CellName='Harbour' Country='Finland' LAC='3' MCC='244' MNC='5'/></Object>" +
                "<Object LBObjectGUID='p2' Name='Two' ObjectMimeType='application/vnd.nokia.lifeblog.sms' File='p2.txt' LBSubTypeID='1'" +
                " ObjectTime='2006-06-14T10:30:00' LastModifiedTime='2006-06-14T10:30:00'><Tag Keyword='beach'/>" +
                "<LocationTag Keyword='Harbour' KeywordType='8'/><Place CellID='77' CellName='Harbour' Country='Finland' LAC='3' MCC='244' MNC='5'/>" +
                "<Sender Name='Ann' Number='111' Email='ann@example.com'/></Object>";
        }

        /// <summary>
        /// Counts each schema's items in the run's store, keyed by schema name, so two runs can be
        /// compared as whole dictionaries.
        /// </summary>
        static Dictionary<string, int> Counts(Conversion run)
        {
            return new[] { "Item", "Tag", "LocationContext", "LocationTag", "ContactContext", "Album" }
                .ToDictionary(schema => schema, schema => run.Items(schema).Count);
        }

        [Fact]
        public void ASecondConversionSkipsStoredObjectsAndRelinksNewerOnes()
        {
            using (OldDatabase db = new OldDatabase(Objects("2006-05-14T10:30:00")).File("p1.jpg", "jpeg").File("p2.txt", "Hi"))
            {
                // Batches of ten put both objects in a single batch.
                Conversion first = new Conversion(db.Folder).Run(10);
                Dictionary<string, int> counts = Counts(first);
                int p1Links = first.LinksFrom("{p1}").Count, p2Links = first.LinksFrom("{p2}").Count;

                // Rewrites the database with p1 modified on 2006-07-01, later than the 2006-05-14
                // stored by the first run.
                db.Write(Objects("2006-07-01T00:00:00"));
                // Passing the first run's store makes the second run see the items it already
                // holds.
                Conversion second = new Conversion(db.Folder, first.Store).Run(10);

                Assert.Empty(second.Failed);
                // Equal counts mean the second run added no item of any of the six schemas.
                Assert.Equal(counts, Counts(second));
                Assert.Equal(new Dictionary<string, int> { { "Item", 9 }, { "Tag", 1 }, { "LocationContext", 1 },
                    { "LocationTag", 1 }, { "ContactContext", 1 }, { "Album", 3 } }, counts);
                // p1 is newer, so its links are expected to be written again and its link count to
                // double, while the unchanged p2 keeps the same count.
                Assert.Equal(2 * p1Links, second.LinksFrom("{p1}").Count);
                Assert.Equal(p2Links, second.LinksFrom("{p2}").Count);
            }
        }

        /// <summary>
        /// Two system albums are stored before the run without any Type property, and the database
        /// itself is empty.
        /// </summary>
        [Fact]
        public void SystemAlbumsWithoutATypeGetTheirOwnType()
        {
            MDataStoreClass store = new MDataStoreClass();
            store.Add(MDataStoreUtils.CreateAlbum("Favourites", MDSConstants.NP_FAVOURITES_GUID), 0);
            store.Add(MDataStoreUtils.CreateAlbum("Latest images and videos", MDSConstants.NP_LATEST_IMAGES_AND_VIDEOS_GUID), 0);
            using (OldDatabase db = new OldDatabase(""))
            {
                Conversion run = new Conversion(db.Folder, store).Run(10);

                // After the run, each album is expected to carry the type matching its GUID.
                Assert.Equal((Int64)EMAlbumType.EMFreeUserAlbum, run.Item(MDSConstants.NP_FAVOURITES_GUID).Properties["Type", MDE]);
                Assert.Equal((Int64)EMAlbumType.EMLastImagesAlbum, run.Item(MDSConstants.NP_LATEST_IMAGES_AND_VIDEOS_GUID).Properties["Type", MDE]);
                // Exactly two albums means the run adds no second copy of either system album.
                Assert.Equal(2, run.Items("Album").Count);
            }
        }

        [Fact]
        public void AMissingOrUnreadableDatabaseIsReportedWithTheElapsedTimeAlone()
        {
            using (OldDatabase db = new OldDatabase(""))
            {
                // Overwrites the database file with text that is not XML, so the first folder
                // holds an unreadable file and the second, "none", does not exist.
                File.WriteAllText(Path.Combine(db.Folder, "DataBase_2", "NokiaLifeblogDataBase.db3"), "not a database");
                foreach (string folder in new[] { db.Folder, Path.Combine(db.Folder, "none") })
                {
                    Conversion run = new Conversion(folder).Run(10);

                    // Here Result is a bare TimeSpan rather than the array a finished run returns.
                    Assert.IsType<TimeSpan>(run.Result);
                    // Problems holds source + ": " + message. The source is "Suite", and the "{0}"
                    // in the connection message is filled with a blank line.
                    Assert.Equal(new[] { "Suite: Cannot read the old database.\n\n" }, run.Problems);
                    // Only albums may be present, so no object was converted.
                    Assert.DoesNotContain(run.Items("Item"), i => i.SchemaType != "Album");
                }
            }
        }

        [Fact]
        public void AFailureInTheLoopIsReportedWithTheCounts()
        {
            using (OldDatabase db = new OldDatabase(Objects("2006-05-14T10:30:00")).File("p1.jpg", "jpeg").File("p2.txt", "Hi"))
            {
                // The localizer returns null for the progress text only, so that lookup is the
                // step expected to fail inside the loop.
                Conversion run = new Conversion(db.Folder, null,
                    id => id == "IDS_OLDDB_CONVERSION_PROGRESS" ? null : Conversion.Strings[id]).Run(10);

                Assert.IsType<TimeSpan>(run.Result);
                // The stop message's format receives a blank line for {0}, 0 converted for {1} and
                // 2 objects for {2}.
                Assert.Equal(new[] { "Suite: Conversion stopped.\n\n0 of 2 converted" }, run.Problems);
            }
        }

        [Fact]
        public void ARefusedBatchIsRetriedOneObjectAtATime()
        {
            // p3's file is never written, so p3 cannot convert even on its own.
            string lost = "<Object LBObjectGUID='p3' Name='Three' ObjectMimeType='image/jpeg' File='p3.jpg'/>";
            using (OldDatabase db = new OldDatabase(Objects("2006-05-14T10:30:00") + lost).File("p1.jpg", "jpeg").File("p2.txt", "Hi"))
            {
                // The whole ten-object batch contains {p2} and is refused, so each object must be
                // retried alone. p1 then succeeds, while p2 is refused again and p3 fails.
                Conversion run = new Conversion(db.Folder, new RefusingStore("{p2}")).Run(10);

                Assert.Equal(new[] { "Two", "Three" }, run.Failed);
                Assert.Equal("Image", run.Item("{p1}").SchemaType);
                Assert.Empty(run.Items("Item", "Item.GUID = \"{p2}\""));
                Assert.NotEmpty(run.LinksFrom("{p1}"));
                // Item uses Single, which throws unless exactly one item has the GUID, so both
                // ends of every stored link must exist.
                Assert.All(run.Items("Link"), link => Assert.All(new[] { "FromGUID", "ToGUID" }, end => run.Item((string)link.Properties[end, MDE])));
            }
        }

        [Fact]
        public void CancellationStopsBeforeTheNextBatch()
        {
            using (OldDatabase db = new OldDatabase(Objects("2006-05-14T10:30:00")).File("p1.jpg", "jpeg").File("p2.txt", "Hi"))
            {
                // Batches of one, with CancelAsync called on the worker after each batch has been
                // added.
                Conversion run = new Conversion(db.Folder).Run(1, worker => worker.CancelAsync());

                Assert.True(run.Cancelled);
                // A single AddedToDS event means the loop stopped before the second batch.
                Assert.Single(run.Added);
                Assert.Empty(run.Items("Item", "Item.GUID = \"{p2}\""));
            }
        }

        [Fact]
        public void TheGlobalConversionMutexHasOneHolder()
        {
            LifeblogDBConverter first = new LifeblogDBConverter(), second = new LifeblogDBConverter();
            // Starts a thread, joins it and returns what the call returned, so the lock attempt
            // runs on a thread other than the one holding the first lock.
            Func<Func<bool>, bool> onOtherThread = call =>
            {
                bool result = false;
                Thread thread = new Thread(() => result = call());
                thread.Start();
                thread.Join();
                return result;
            };

            Assert.True(first.LockGlobalConversionMutex());
            // While first holds the mutex, second cannot take it.
            Assert.False(onOtherThread(second.LockGlobalConversionMutex));
            first.UnlockGlobalConversionMutex();
            // After the release, second takes the mutex and releases it on that same thread.
            Assert.True(onOtherThread(() => { bool locked = second.LockGlobalConversionMutex(); second.UnlockGlobalConversionMutex(); return locked; }));
        }

        [Fact]
        public void WorkTakesTheUICultureFromTheLauncherSetting()
        {
            const string key = @"Software\Nokia\NSLauncher";
            // Records the highest key that did not exist, so the cleanup removes only what this
            // test created. If Software\Nokia is missing, the whole Software\Nokia tree goes. If
            // only NSLauncher is missing, that key goes, and if both exist, null leaves the keys
            // in place.
            string created = Registry.LocalMachine.OpenSubKey(@"Software\Nokia") == null ? @"Software\Nokia"
                : Registry.LocalMachine.OpenSubKey(key) == null ? key : null;
            List<string> cultures = new List<string>();
            try
            {
                using (RegistryKey launcher = Registry.LocalMachine.CreateSubKey(key))
                    launcher.SetValue("CurrentUICulture", "fi-FI");
                using (OldDatabase db = new OldDatabase(""))
                    new Conversion(db.Folder, null, id => { cultures.Add(CultureInfo.CurrentUICulture.Name); return Conversion.Strings[id]; }).Run(10);
            }
            finally
            {
                using (RegistryKey launcher = Registry.LocalMachine.OpenSubKey(key, true))
                    launcher.DeleteValue("CurrentUICulture");
                if (created != null)
                    Registry.LocalMachine.DeleteSubKeyTree(created);
            }

            // At least one string must have been looked up, or the culture check below would pass
            // with no evidence.
            Assert.NotEmpty(cultures);
            Assert.All(cultures, culture => Assert.Equal("fi-FI", culture));
        }

        [Fact]
        public void TheDatabaseIsReadFromTheDefaultFolderOrTheOneGiven()
        {
            // With no folder given, the base is NokiaLifeblogData under the user's Personal
            // folder.
            string documents = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "NokiaLifeblogData");

            Assert.Equal(Path.Combine(documents, "DataBase_2\\NokiaLifeblogDataBase.db3"), new LifeblogDBConverter().ConnectionInfo.DatabasePath);
            Assert.Equal(Path.Combine(documents, "DataStore"), new LifeblogDBConverter().ConnectionInfo.DataStorePath);
            // A given folder replaces that base for the DataStore path as well.
            Assert.Equal(Path.Combine("/data/old", "DataStore"), new LifeblogDBConverter("/data/old").ConnectionInfo.DataStorePath);
        }

        /// <summary>
        /// A store that refuses every add that holds the item with this GUID.
        /// </summary>
        sealed class RefusingStore : IMDataStore
        {
            /// <summary>
            /// The real store to which every member delegates.
            /// </summary>
            readonly MDataStoreClass store = new MDataStoreClass();
            readonly string refused;

            public RefusingStore(string refused)
            {
                this.refused = refused;
            }

            public object Tools { get { return store.Tools; } }
            public object Config { get { return store.Config; } }
            public IMEnum Get(string schema, string filter, object sort) { return store.Get(schema, filter, sort); }
            public void Update(IMItem item, EMDataStoreUpdateFlags flags) { store.Update(item, flags); }

            public object Add(object items, EMDataStoreAddFlags flags)
            {
                // Only an IMEnum batch is inspected. Throwing before the call reaches the inner
                // store means a refused batch adds nothing.
                if (items is IMEnum && ((IMEnum)items).Cast<IMItem>().Any(i => i.GUID == refused))
                    throw new InvalidOperationException("refused");
                return store.Add(items, flags);
            }
        }
    }
}
