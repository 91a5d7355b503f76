namespace ValvoVan
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Threading;

    /// <summary>
    /// Hands the USB reader's received packets to Read: Enqueue from the reader's callback thread,
    /// Dequeue on the caller's thread, which throws TimeoutException when nothing came in time.
    /// </summary>
    internal class BlockingQueue
    {
        private readonly Queue<object> Items = new Queue<object>();

        public void Enqueue(object Item)
        {
            lock (Items)
            {
                Items.Enqueue(Item);
                Monitor.Pulse(Items);
            }
        }

        public object Dequeue(int timeoutMs)
        {
            Stopwatch Waited = Stopwatch.StartNew();
            lock (Items)
            {
                while (Items.Count == 0)
                {
                    int Remaining = timeoutMs - (int)Waited.ElapsedMilliseconds;
                    if (Remaining <= 0 || !Monitor.Wait(Items, Remaining))
                    {
                        throw new TimeoutException("No USB data within " + timeoutMs.ToString() + " ms");
                    }
                }
                return Items.Dequeue();
            }
        }
    }
}
