/*
 * The Raise helpers invoke an event delegate only when it has subscribers. The
 * RaiseOnDifferentThread variants wrap that call in a task from Task.Factory.StartNew, so the
 * raiser returns without waiting for handlers, and an exception in a handler stays inside that
 * task.
 */
using System;
using System.Threading.Tasks;

namespace Utilities
{
    public static class EventHandler_Extentions
    {
        public static void Raise<T>(this EventHandler<T> handler, object sender, T e) where T : EventArgs
        {
            if (handler != null)
                handler(sender, e);
        }

        public static void Raise(this EventHandler handler, object sender, EventArgs e)
        {
            if (handler != null)
                handler(sender, e);
        }

        public static void RaiseOnDifferentThread<T>(this EventHandler<T> handler, object sender, T e) where T : EventArgs
        {
            if (handler != null)
                Task.Factory.StartNewOnDifferentThread(() => handler.Raise(sender, e));
        }

        public static void RaiseOnDifferentThread(this EventHandler handler, object sender, EventArgs e)
        {
            if (handler != null)
                Task.Factory.StartNewOnDifferentThread(() => handler.Raise(sender, e));
        }

        /// <summary>
        /// A thin wrapper over StartNew; the Task is returned, but the raise helpers discard it.
        /// </summary>
        public static Task StartNewOnDifferentThread(this TaskFactory taskFactory, Action action)
        {
            return taskFactory.StartNew(action);
        }
    }
}
