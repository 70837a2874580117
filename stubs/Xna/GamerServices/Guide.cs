// Stands in for XNA 3.1: Microsoft.Xna.Framework.GamerServices.Guide (never shown; a trial unless a caller says otherwise).
using System;
using System.Threading;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        /// <summary>
        /// Starts true, unlike XNA, where SimulateTrialMode is false until a caller sets it, so
        /// IsTrialMode reports a trial here from the start.
        /// </summary>
        private static volatile bool simulateTrialMode = true;

        /// <summary>
        /// The Guide overlay never opens here.
        /// </summary>
        public static bool IsVisible
        {
            get { return false; }
        }

        /// <summary>
        /// True (a trial, unpaid) unless a caller set SimulateTrialMode to false.
        /// </summary>
        public static bool IsTrialMode
        {
            get { return simulateTrialMode; }
        }

        public static bool SimulateTrialMode
        {
            get { return simulateTrialMode; }
            set { simulateTrialMode = value; }
        }

        /// <summary>
        /// Writes one line saying that the marketplace was shown; nothing else changes.
        /// </summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
            Console.Out.WriteLine("Marketplace shown for player " + player.ToString());
            Console.Out.Flush();
        }

        /// <summary>
        /// Completes at once: the callback runs before this returns.
        /// </summary>
        public static IAsyncResult BeginShowStorageDeviceSelector(AsyncCallback callback, object state)
        {
            // Unlike XNA, no selector is shown and nothing waits: a new StorageDevice is made at
            // once, and the callback runs on the calling thread before this returns.
            CompletedResult result = new CompletedResult(state, new StorageDevice());
            if (callback != null)
            {
                callback(result);
            }
            return result;
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            CompletedResult completed = result as CompletedResult;
            if (completed == null)
            {
                throw new ArgumentException("The result did not come from BeginShowStorageDeviceSelector.", "result");
            }
            return completed.Device;
        }

        private sealed class CompletedResult : IAsyncResult
        {
            private readonly object state;
            private readonly StorageDevice device;
            private ManualResetEvent handle;

            internal CompletedResult(object state, StorageDevice device)
            {
                this.state = state;
                this.device = device;
            }

            internal StorageDevice Device
            {
                get { return device; }
            }

            public object AsyncState
            {
                get { return state; }
            }

            public WaitHandle AsyncWaitHandle
            {
                get
                {
                    lock (this)
                    {
                        if (handle == null)
                        {
                            handle = new ManualResetEvent(true);
                        }
                        return handle;
                    }
                }
            }

            public bool CompletedSynchronously
            {
                get { return true; }
            }

            public bool IsCompleted
            {
                get { return true; }
            }
        }
    }
}
