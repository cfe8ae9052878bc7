/*
 * Makes the non-generic queue usable from several threads by overriding Count, Dequeue, Enqueue
 * and Clear so that each runs while holding the base SyncRoot monitor. Other inherited members
 * keep the base behaviour.
 */
using System;
using System.Collections;
using System.Threading;
namespace GGdotNet
{
    internal class Queue : System.Collections.Queue
    {
        /// <summary>
        /// Count is locked so that it is read consistently with concurrent Enqueue and Dequeue
        /// calls, though it may already be stale when the caller acts on it.
        /// </summary>
        public override int Count
        {
            get
            {
                try
                {
                    Monitor.Enter(base.SyncRoot);
                    return base.Count;
                }
                finally
                {
                    Monitor.Exit(base.SyncRoot);
                }
            }
        }

        /// <summary>
        /// Dequeue on an empty queue still throws InvalidOperationException from the base class,
        /// and the finally block releases the monitor before that exception propagates.
        /// </summary>
        public override object Dequeue()
        {
            object ret;
            try
            {
                Monitor.Enter(base.SyncRoot);
                ret = base.Dequeue();
            }
            finally
            {
                Monitor.Exit(base.SyncRoot);
            }
            return ret;
        }

        public override void Enqueue(Object obj)
        {
            try
            {
                Monitor.Enter(base.SyncRoot);
                base.Enqueue(obj);
            }
            finally
            {
                Monitor.Exit(base.SyncRoot);
            }
        }

        public override void Clear()
        {
            try
            {
                Monitor.Enter(base.SyncRoot);
                base.Clear();
            }
            finally
            {
                Monitor.Exit(base.SyncRoot);
            }
        }

        public Queue() : base()
        {
        }
    }
}
