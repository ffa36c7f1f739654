/*
 * Test helper: sends a request through UIMPW.Instance and collects the engine's replies for one
 * GUID until a reply satisfies the caller's condition.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using CLI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    internal static class Bridge
    {
        private static readonly object s_lock = new object();
        private static readonly Dictionary<string, List<string>> s_replies = new Dictionary<string, List<string>>();

        internal static void Listen(string guid)
        {
            lock (s_lock)
            {
                if (s_replies.ContainsKey(guid))
                {
                    return;
                }
                s_replies[guid] = new List<string>();
            }
            UIMPW.Instance.RegisterMessageCallbackFunc(guid, (g, message) =>
            {
                lock (s_lock)
                {
                    s_replies[g].Add(message);
                    Monitor.PulseAll(s_lock);
                }
            });
        }

        /// <summary>
        /// Pushes json under guid and returns every reply up to the first one that done accepts.
        /// </summary>
        internal static List<string> Request(string guid, string json, Func<string, bool> done, int timeoutMs = 20000)
        {
            return Request(guid, () => UIMPW.Instance.PushMessageP2F(guid, json), done, timeoutMs);
        }

        /// <summary>
        /// Runs send, which sends through UIMPW, and returns the replies as Request above does.
        /// </summary>
        internal static List<string> Request(string guid, Action send, Func<string, bool> done, int timeoutMs = 20000)
        {
            Listen(guid);
            lock (s_lock)
            {
                s_replies[guid].Clear();
            }
            send();

            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            lock (s_lock)
            {
                while (true)
                {
                    List<string> replies = s_replies[guid];
                    int last = replies.FindIndex(r => done(r));
                    if (last >= 0)
                    {
                        return replies.GetRange(0, last + 1);
                    }
                    TimeSpan left = end - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero || !Monitor.Wait(s_lock, left))
                    {
                        throw new TimeoutException("no reply under " + guid);
                    }
                }
            }
        }

        internal static List<string> Replies(string guid)
        {
            lock (s_lock)
            {
                return new List<string>(s_replies[guid]);
            }
        }
    }
}
