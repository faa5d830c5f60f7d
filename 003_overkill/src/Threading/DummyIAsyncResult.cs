/*
 * Provides completion objects whose state is set by hand: an IAsyncResult whose IsCompleted setter
 * also signals or resets its wait handle, a subclass that carries a result, and a job that returns
 * a value given at construction.
 */
using System;
using System.Threading;

namespace Ixrero.Threading
{
    public class DummyIAsyncResult : IAsyncResult
    {
        public object AsyncState { get; set; }
        public bool CompletedSynchronously { get; set; }
        public WaitHandle AsyncWaitHandle { get { return completeEvent; } }
        public bool IsCompleted { 
            get { return completed; } 
            // Setting true signals the event to release waiters on AsyncWaitHandle, and setting
            // false resets it so later waits block again.
            set 
            { 
                completed = value;
                if (value == true)
                    completeEvent.Set();
                else
                    completeEvent.Reset();
            } }
        /// <summary>
        /// Starts unsignaled, matching completed being false.
        /// </summary>
        ManualResetEvent completeEvent = new ManualResetEvent(false);
        bool completed = false;
    }

    public class DummyIAsyncResult<ReturnValue> : DummyIAsyncResult, IAsyncResult<ReturnValue>
    {
        public ReturnValue Result { get; set; }
    }

    public sealed class DummyAsyncJob<ReturnValue> : AsyncJob<ReturnValue>
    {
        public DummyAsyncJob(ReturnValue result, bool Completed, bool CompletedSynchronously, object asyncState) :
            base(asyncState)
        {
            m_result = result;
            // When Completed is false neither base method is called, so no run is started. When it
            // is true, CompletedSynchronously chooses RunSynchronously over Start.
            if (Completed)
            {
                if (CompletedSynchronously)
                    RunSynchronously();
                else
                    Start();
            }
        }

        ReturnValue m_result;

        protected override ReturnValue DoWorkAndReturn()
        {
            return m_result;
        }
    }
}
