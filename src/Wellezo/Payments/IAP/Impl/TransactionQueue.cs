/*
 * Retries saving transactions whose save failed, one at a time, from a coroutine that Start
 * begins. Each entry holds its own delay and due time. The loop saves an entry whose due time has
 * passed and, on failure, queues it again with the delay doubled: an initial delay of 5 gives
 * retries after 5, 10, then 20 seconds. Entries stay queued across Stop and resume with the next
 * Start.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Wellezo.Core.CustomCoroutines;

namespace Wellezo.Payments.IAP.Impl
{
    /// <summary>
    /// Transactions that could not be saved (the payments service was not reached) wait here and are
    /// saved again while the queue runs: first after TransactionRetryInitialDelay seconds, then after
    /// twice as long each time a save fails again.
    /// </summary>
    public class TransactionQueue
    {
        private static readonly Wellezo.Core.ZLogger.Logger logger = new Wellezo.Core.ZLogger.Logger(typeof(TransactionQueue));

        private class Entry
        {
            public Transaction Transaction;
            public float Delay;
            public float DueTime;
        }

        private readonly Coroutines coroutines;
        private readonly InAppPurchaseSettings settings;
        private readonly List<Entry> entries = new List<Entry>();
        private CoroutineEnumerator loop;

        public TransactionQueue(Coroutines coroutines, InAppPurchaseSettings settings)
        {
            this.coroutines = coroutines;
            this.settings = settings;
        }

        public void Enqueue(Transaction transaction)
        {
            // Delays under 1 second are raised to 1, which also keeps the doubling from staying at
            // zero.
            Enqueue(transaction, Mathf.Max(1, settings.TransactionRetryInitialDelay));
        }

        private void Enqueue(Transaction transaction, float delay)
        {
            Entry entry = new Entry();
            entry.Transaction = transaction;
            entry.Delay = delay;
            // Time.time follows Time.timeScale, so entries do not come due while the game runs at
            // a zero time scale.
            entry.DueTime = Time.time + delay;
            entries.Add(entry);
        }

        /// <summary>
        /// Starts retrying; a queue already running is left as it is.
        /// </summary>
        public void Start()
        {
            if (loop == null || loop.Executed)
            {
                loop = coroutines.Begin(RetryLoop());
            }
        }

        public void Stop()
        {
            if (loop != null)
            {
                coroutines.Stop(loop);
                loop = null;
            }
        }

        private IEnumerator RetryLoop()
        {
            while (true)
            {
                // Find takes the first due entry in list order, not the earliest due time. The
                // loop yields null between checks and never ends by itself.
                Entry due = entries.Find(e => e.DueTime <= Time.time);
                if (due == null)
                {
                    yield return null;
                    continue;
                }

                // The entry leaves the list before its save starts, so the loop cannot pick it
                // twice.
                entries.Remove(due);
                bool failed = false;
                CoroutineEnumerator save = new CoroutineEnumerator(due.Transaction.Save()).TryCatch(delegate(Exception e, CoroutineStack stack)
                {
                    failed = true;
                    logger.Error("Saving transaction {0} failed again, retrying in {1}s. ErrorMessage={2}", due.Transaction.TransactionId, due.Delay * 2, e.Message);
                });
                yield return save;

                // Only an exception from Save counts as a failure; a save that completes drops the
                // transaction from the queue for good.
                if (failed)
                {
                    Enqueue(due.Transaction, due.Delay * 2);
                }
            }
        }
    }
}
