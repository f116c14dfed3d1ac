/*
 * Main connects the converter's string lookup, error events and added-item event to the console,
 * then takes the global conversion mutex. It runs the conversion on a BackgroundWorker while the
 * main thread blocks until RunWorkerCompleted signals. The mutex is released in a finally block
 * whatever the outcome. Print then reports the result and lists the data store's items and links,
 * naming link ends by the item titles gathered in the same pass.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

using LBDomainObjectsLib;
using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MItems;

namespace Nokia.LBDBConv.Example
{
    /// <summary>
    /// Does the caller's part of a conversion: creates the converter for the old database's folder
    /// (first argument, or the default location), hands it the stand-in data store, answers its
    /// events, runs it on a BackgroundWorker and prints what the store then holds.
    /// </summary>
    static class Program
    {
        const string MDE = MDSConstants.M_MDE_NS;

        static readonly Dictionary<string, string> Strings = new Dictionary<string, string> {
            { "IDS_LIFEBLOG", "Lifeblog" },
            { "IDS_OLDDB_CONVERSION_GETOLDDATA", "Reading the old database" },
            { "IDS_OLDDB_CONVERSION_PROGRESS", "Converting: {0} of {1} objects done" },
            { "IDS_OLDDB_CONVERSION_PROGRESS_FINALIZING", "Finalizing" },
            { "ids-ovi-suite", "Suite" },
            { "IDS_PROBLEM_DURING_OLD_DB_CONVERISON", "The conversion of the old database stopped.{0}{1} of {2} objects were converted." },
            { "IDS_PROBLEM_WITH_OLD_DB_CONNECTION", "The old database cannot be read.{0}Check that it is in its folder." } };

        static int Main(string[] args)
        {
            LifeblogDBConverter converter = args.Length > 0 ? new LifeblogDBConverter(args[0]) : new LifeblogDBConverter();
            // The second argument becomes the worker's argument, 10 when absent; Int32.Parse
            // throws on non-numeric input before the mutex is taken.
            int batchSize = args.Length > 1 ? Int32.Parse(args[1]) : 10;
            MDataStoreClass store = new MDataStoreClass();
            converter.DataStore = store;
            // An id with no entry in Strings is returned unchanged, so an unknown id prints as
            // itself.
            converter.LocalizeString += id => Strings.ContainsKey(id) ? Strings[id] : id;
            converter.OnException += ex => Console.WriteLine("Exception: " + ex.Message);
            converter.OnExceptionSSE += (source, message, ex) => Console.WriteLine(source + ": " + message + "\n(" + ex.Message + ")");
            converter.AddedToDS += items => Console.WriteLine("Added to the data store: " + items.Count + " items and links");

            // The check sits outside the try, so UnlockGlobalConversionMutex is reached only after
            // a successful lock.
            if (!converter.LockGlobalConversionMutex())
            {
                Console.WriteLine("Another conversion is running.");
                return 1;
            }
            try
            {
                BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
                RunWorkerCompletedEventArgs completed = null;
                ManualResetEvent done = new ManualResetEvent(false);
                // Work runs on a pool thread with the batch size as e.Argument; its return value
                // becomes completed.Result, and an exception it throws surfaces as
                // completed.Error.
                worker.DoWork += (sender, e) => e.Result = converter.Work(e.Argument, worker, e);
                worker.ProgressChanged += (sender, e) => Console.WriteLine("{0,3}% {1}", e.ProgressPercentage, e.UserState);
                // With no synchronization context this handler runs on a pool thread, so blocking
                // Main on done cannot deadlock; completed is always set before WaitOne returns.
                worker.RunWorkerCompleted += (sender, e) => { completed = e; done.Set(); };
                // Ctrl+C asks for cancellation instead of ending the process; completed.Cancelled
                // reflects it only if Work honours CancellationPending.
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; worker.CancelAsync(); };
                worker.RunWorkerAsync(batchSize);
                done.WaitOne();

                if (completed.Error != null)
                    Console.WriteLine("The conversion failed: " + completed.Error);
                else if (completed.Cancelled)
                    Console.WriteLine("The conversion was cancelled.");
                else
                    Print(completed.Result, store);
            }
            finally
            {
                converter.UnlockGlobalConversionMutex();
            }
            return 0;
        }

        static void Print(object result, IMDataStore store)
        {
            // The result is either an object array, with the duration at index 0 and the failed
            // objects at index 1, or a single value printed as the duration alone.
            object[] results = result as object[];
            Console.WriteLine("Duration: " + (results != null ? results[0] : result));
            if (results == null)
                return;

            List<ILBObject> failed = (List<ILBObject>)results[1];
            Console.WriteLine("Failed objects: " + failed.Count);
            foreach (ILBObject obj in failed)
                Console.WriteLine("  " + obj.Name + "  " + obj.FullPath);

            Dictionary<string, object> titles = new Dictionary<string, object>();
            // The "Item" query returns every stored item except links, which are queried
            // separately below.
            IMEnum items = store.Get("Item", "", "");
            Console.WriteLine("Items: " + items.Count);
            foreach (IMItem item in items)
            {
                // A title is recorded for each GUID so links can name their ends; an item without
                // a Title falls back to its GUID.
                titles[item.GUID] = item.Properties["Title", MDE] ?? item.GUID;
                Console.WriteLine("  {0,-16} {1,-28} {2}", item.SchemaType, titles[item.GUID], item.Properties["ItemType", MDE]);
            }
            IMEnum links = store.Get("Link", "", "");
            Console.WriteLine("Links: " + links.Count);
            // Each link's FromGUID and ToGUID must name an item listed above, or the dictionary
            // lookup throws KeyNotFoundException.
            foreach (IMItem link in links)
                Console.WriteLine("  {0,-10} {1} -> {2}", link.Properties["Relation", MDE],
                    titles[(string)link.Properties["FromGUID", MDE]], titles[(string)link.Properties["ToGUID", MDE]]);
        }
    }
}
