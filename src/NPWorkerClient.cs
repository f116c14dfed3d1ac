/*
 * Abstract base: subclasses implement Work, which receives a BackgroundWorker, and Dispose.
 */
using System;
using System.ComponentModel;

namespace Nokia.LBDBConv
{

    public abstract class NPWorkerClient : IDisposable
    {
        public abstract Object Work(Object param, BackgroundWorker worker, DoWorkEventArgs e);
        public abstract void Dispose();
    }
}
