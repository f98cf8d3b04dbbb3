/*
 * Awaiting the struct returned by either helper moves the rest of an async method onto a
 * thread-pool thread. On a pool thread IsCompleted is true, so await goes straight on without a
 * new frame; elsewhere it hands its continuation to OnCompleted, which queues it to the pool.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Utilities
{
    public static class TaskHelper
    {
        #region FOREGROUND THREAD CONTROL

        /// <summary>
        /// Returns the awaiter without awaiting or reading the task it extends.
        /// </summary>
        public static SwitchContextToThreadPoolAwaiter ContinueOnScope<TResult>(this Task<TResult> task)
        {
            return default(SwitchContextToThreadPoolAwaiter);
        }

        #endregion

        #region BACKGROUND THREAD CONTROL

        public static SwitchContextToThreadPoolAwaiter SwitchToThreadPool()
        {
            return default(SwitchContextToThreadPoolAwaiter);
        }
        #endregion
    }

    public struct SwitchContextToThreadPoolAwaiter : INotifyCompletion
    {
        public SwitchContextToThreadPoolAwaiter GetAwaiter() { return this; }

        public bool IsCompleted { get { return Thread.CurrentThread.IsThreadPoolThread; } }

        public void OnCompleted(Action continuation)
        {
            if (!Thread.CurrentThread.IsThreadPoolThread)
                ThreadPool.QueueUserWorkItem(state => ((Action)state)(), continuation);
            else
                continuation();
        }

        public void GetResult()
        {
            // do nothing
        }
    }
}
