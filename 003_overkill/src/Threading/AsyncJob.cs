/*
 * Runs DoWorkAndReturn either on a thread-pool thread (Start) or on the caller's thread
 * (RunSynchronously). Both paths go through Run, which stores Result and then signals completion,
 * so code polling IsCompleted or waiting on AsyncWaitHandle can read Result afterwards.
 */
using System;
using System.Threading;

namespace Ixrero.Threading
{
    public interface IAsyncResult<ReturnValue> : IAsyncResult
    {
        ReturnValue Result { get; }
    }

    /// <summary>
    /// A job whose DoWorkAndReturn runs once, on a worker thread (Start) or on the caller's (RunSynchronously).
    /// </summary>
    public abstract class AsyncJob<ReturnValue> : IAsyncResult<ReturnValue>
    {
        /// <summary>
        /// Manual-reset, so the event stays signalled after Run finishes and later waits return at
        /// once.
        /// </summary>
        ManualResetEvent m_completeEvent = new ManualResetEvent(false);
        volatile bool m_completed = false;

        protected AsyncJob(object asyncState)
        {
            AsyncState = asyncState;
        }

        public object AsyncState { get; private set; }
        public bool CompletedSynchronously { get; private set; }
        public WaitHandle AsyncWaitHandle { get { return m_completeEvent; } }
        public bool IsCompleted { get { return m_completed; } }
        public ReturnValue Result { get; private set; }

        public void Start()
        {
            ThreadPool.QueueUserWorkItem(state => Run());
        }

        public void RunSynchronously()
        {
            // Set before Run, so it already holds when completion becomes visible.
            CompletedSynchronously = true;
            Run();
        }

        void Run()
        {
            // Result is assigned before the volatile flag and the event are set, so any thread
            // that sees completion also sees the result.
            Result = DoWorkAndReturn();
            m_completed = true;
            m_completeEvent.Set();
        }

        protected abstract ReturnValue DoWorkAndReturn();
    }
}
