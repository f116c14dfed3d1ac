using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;

using Nokia.LBDBConv;
using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MItems;

namespace Nokia.LBDBConv.Tests
{
    /// <summary>
    /// An old database folder in a temporary directory: the XML database file and the objects'
    /// files under DataStore, as the stand-in mapper reads them.
    /// </summary>
    public sealed class OldDatabase : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "lbdb-" + Guid.NewGuid().ToString("N"));

        public OldDatabase(string objects)
        {
            Write(objects);
        }

        /// <summary>
        /// Writes the database file with these objects in place of what it held.
        /// </summary>
        public void Write(string objects)
        {
            Directory.CreateDirectory(Path.Combine(Folder, "DataBase_2"));
            System.IO.File.WriteAllText(Path.Combine(Folder, "DataBase_2", "NokiaLifeblogDataBase.db3"),
                "<LifeblogDatabase>" + objects + "</LifeblogDatabase>");
        }

        /// <summary>
        /// Writes an object's file under DataStore.
        /// </summary>
        public OldDatabase File(string name, string content)
        {
            Directory.CreateDirectory(Path.Combine(Folder, "DataStore"));
            System.IO.File.WriteAllText(Path.Combine(Folder, "DataStore", name), content);
            return this;
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>
    /// One run of the converter on a BackgroundWorker, as its caller runs it, with what its events
    /// reported.
    /// </summary>
    public sealed class Conversion
    {
        public static readonly Dictionary<string, string> Strings = new Dictionary<string, string> {
            { "IDS_LIFEBLOG", "Lifeblog" },
            { "IDS_OLDDB_CONVERSION_GETOLDDATA", "Reading the old database" },
            { "IDS_OLDDB_CONVERSION_PROGRESS", "Converted {0} of {1}" },
            { "IDS_OLDDB_CONVERSION_PROGRESS_FINALIZING", "Finalizing" },
            { "ids-ovi-suite", "Suite" },
            { "IDS_PROBLEM_DURING_OLD_DB_CONVERISON", "Conversion stopped.{0}{1} of {2} converted" },
            { "IDS_PROBLEM_WITH_OLD_DB_CONNECTION", "Cannot read the old database.{0}" } };

        public readonly IMDataStore Store;
        public readonly LifeblogDBConverter Converter;
        public readonly List<string> Problems = new List<string>();
        public readonly List<IMEnum> Added = new List<IMEnum>();
        public readonly List<string> Progress = new List<string>();
        public object Result;
        public bool Cancelled;

        public Conversion(string folder, IMDataStore store = null, Func<string, string> localize = null)
        {
            Store = store ?? new MDataStoreClass();
            Converter = folder == null ? new LifeblogDBConverter() : new LifeblogDBConverter(folder);
            Converter.DataStore = Store;
            Converter.LocalizeString += new LifeblogDBConverter.LocalizeStringDelegate(localize ?? (id => Strings[id]));
            Converter.OnExceptionSSE += (source, message, ex) => Problems.Add(source + ": " + message);
            Converter.AddedToDS += items => Added.Add(items);
        }

        /// <summary>
        /// Runs Work with the batch size and waits for the worker to complete.
        /// </summary>
        public Conversion Run(int batchSize, Action<BackgroundWorker> afterBatch = null)
        {
            BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            if (afterBatch != null)
                Converter.AddedToDS += items => afterBatch(worker);
            Exception error = null;
            ManualResetEvent done = new ManualResetEvent(false);
            worker.DoWork += (sender, e) => e.Result = Converter.Work(e.Argument, worker, e);
            worker.ProgressChanged += (sender, e) => { lock (Progress) Progress.Add((string)e.UserState); };
            worker.RunWorkerCompleted += (sender, e) =>
            {
                error = e.Error;
                Cancelled = e.Cancelled;
                if (error == null && !Cancelled)
                    Result = e.Result;
                done.Set();
            };
            worker.RunWorkerAsync(batchSize);
            done.WaitOne();
            if (error != null)
                throw new Exception("The worker failed", error);
            return this;
        }

        /// <summary>
        /// The names of the failed objects.
        /// </summary>
        public List<string> Failed
        {
            get { return ((List<LBDomainObjectsLib.ILBObject>)((object[])Result)[1]).Select(o => o.Name).ToList(); }
        }

        public List<IMItem> Items(string schema, string filter = "")
        {
            return Store.Get(schema, filter, "").Cast<IMItem>().ToList();
        }

        public IMItem Item(string guid)
        {
            return Items("Item", "Item.GUID = \"" + guid + "\"").Single();
        }

        /// <summary>
        /// The links from the item, as "relation:to GUID" strings.
        /// </summary>
        public List<string> LinksFrom(string fromGUID)
        {
            return Items("Link", "Link.FromGUID = \"" + fromGUID + "\"")
                .Select(l => l.Properties["Relation", MDSConstants.M_MDE_NS] + ":" + l.Properties["ToGUID", MDSConstants.M_MDE_NS]).ToList();
        }
    }
}
