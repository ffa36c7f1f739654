/*
 * STAND-IN engine behind IUIManager. It keeps a table of simulated drives, USB sticks, features,
 * system data and system notices, read from UIManager.json beside this assembly. A page's request
 * arrives as JSON under the page's GUID and goes to that page's handler on the worker thread; the
 * reply goes back as JSON through the function pointer registered for that GUID, and a GUID with
 * no handler gets no reply. The engine cannot see the page assemblies, so it builds the JSON itself.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UIManager
{
    internal unsafe class Engine
    {
        internal readonly JObject Table;
        private readonly Dictionary<eUIM_CALLBACK, IntPtr> m_callbacks = new Dictionary<eUIM_CALLBACK, IntPtr>();
        private readonly Dictionary<string, IntPtr> m_msgCallbacks = new Dictionary<string, IntPtr>();
        private readonly Dictionary<string, Action<JObject>> m_handlers;
        private readonly BlockingCollection<Action> m_queue = new BlockingCollection<Action>();

        internal Engine()
        {
            Table = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "UIManager.json")));
            m_handlers = new Dictionary<string, Action<JObject>>
            {
                { DDHandler.GUID, request => DDHandler.Handle(this, request) },
                { DISHandler.GUID, request => DISHandler.Handle(this, request) },
                { DSHandler.GUID, request => DSHandler.Handle(this, request) },
                { HOMEHandler.GUID, request => HOMEHandler.Handle(this, request) },
                { PBHandler.GUID, request => PBHandler.Handle(this, request) },
                { POHandler.GUID, request => POHandler.Handle(this, request) },
                { SCHandler.GUID, request => SCHandler.Handle(this, request) },
                { SEHandler.GUID, request => SEHandler.Handle(this, request) },
            };

            Thread worker = new Thread(() =>
            {
                foreach (Action job in m_queue.GetConsumingEnumerable())
                {
                    job();
                }
            });
            worker.IsBackground = true;
            worker.Start();
        }

        internal JArray Drives
        {
            get { return (JArray)Table["DRIVES"]; }
        }

        internal JObject Drive(uint index)
        {
            return Drives.Cast<JObject>().FirstOrDefault(d => (uint)d["INDEX"] == index);
        }

        internal static JValue Bytes(string text)
        {
            return new JValue(Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// Sleeps one step of a long operation; STEP_MS in the table sets its length.
        /// </summary>
        internal void Step()
        {
            Thread.Sleep((int)Table["STEP_MS"]);
        }

        /// <summary>
        /// Runs a long operation on its own thread, so the worker stays free for stop requests.
        /// </summary>
        internal void Run(Action operation)
        {
            new Thread(() => operation()) { IsBackground = true }.Start();
        }

        internal void RegisterCallback(eUIM_CALLBACK type, IntPtr callback)
        {
            lock (m_callbacks)
            {
                m_callbacks[type] = callback;
            }
        }

        internal void RegisterMessageCallback(string guid, IntPtr callback)
        {
            lock (m_msgCallbacks)
            {
                m_msgCallbacks[guid] = callback;
            }
        }

        internal void Push(string guid, string message)
        {
            m_queue.Add(() =>
            {
                if (m_handlers.TryGetValue(guid, out Action<JObject> handler))
                {
                    handler(JObject.Parse(message));
                }
            });
        }

        /// <summary>
        /// Answers a page's blocking start or completion with the engine's own notice of it.
        /// </summary>
        internal void BlockingOperation(eUIM_CALLBACK type, uint featId)
        {
            m_queue.Add(() =>
            {
                IntPtr callback = Callback(type);
                if (callback != IntPtr.Zero)
                {
                    ((delegate* unmanaged[Cdecl]<uint, void>)callback)(featId);
                }
            });
        }

        /// <summary>
        /// Sends a reply to the page registered for guid, on the calling thread.
        /// </summary>
        internal void Reply(string guid, JObject reply)
        {
            IntPtr callback;
            lock (m_msgCallbacks)
            {
                if (!m_msgCallbacks.TryGetValue(guid, out callback))
                {
                    return;
                }
            }

            IntPtr g = Marshal.StringToHGlobalAnsi(guid);
            IntPtr m = Marshal.StringToHGlobalAnsi(reply.ToString(Formatting.None));
            try
            {
                ((delegate* unmanaged[Cdecl]<sbyte*, sbyte*, void>)callback)((sbyte*)g, (sbyte*)m);
            }
            finally
            {
                Marshal.FreeHGlobal(g);
                Marshal.FreeHGlobal(m);
            }
        }

        internal void Record(string name, string value)
        {
            lock (Table)
            {
                ((JArray)Table["RECORDS"]).Add(name + ":" + value);
            }
        }

        /// <summary>
        /// Installs a feature's update: the feature no longer offers one.
        /// </summary>
        internal bool UpdateFeature(string serial, string featureName)
        {
            Record("UPDATE", serial + "," + featureName);
            foreach (JToken feature in Table["FEATURES"])
            {
                if ((string)feature["m_feat"]["m_name"] == featureName)
                {
                    feature["m_feat"]["m_updateAvail"] = false;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The scan's result: the system notices go out first, then the drives and features are
        /// returned in the shape of UIMPW_DeviceAndFeatInfo.
        /// </summary>
        internal string DeviceAndFeatInfo()
        {
            SendNotices();

            JArray devices = new JArray();
            foreach (JObject drive in Drives)
            {
                devices.Add(new JObject
                {
                    ["m_index"] = drive["INDEX"],
                    ["m_pbSR"] = drive["SPEEDS"]["SR"],
                    ["m_pbSW"] = drive["SPEEDS"]["SW"],
                    ["m_pbRR"] = drive["SPEEDS"]["RR"],
                    ["m_pbRW"] = drive["SPEEDS"]["RW"],
                    ["m_newFwName"] = drive["NEW_FW_NAME"],
                    ["m_newFwURL"] = drive["NEW_FW_URL"],
                    ["m_fwNotice"] = drive["FW_NOTICE"],
                    ["m_mn"] = drive["MODEL"],
                    ["m_sn"] = drive["SERIAL"],
                    ["m_fr"] = drive["FIRMWARE"],
                    ["m_isQuavilorSSD"] = drive["QUAVILOR"],
                    ["m_isQuavilorGenuine"] = drive["GENUINE"],
                });
            }

            JObject info = new JObject
            {
                ["m_deviceList"] = devices,
                ["m_featInfoList"] = Table["FEATURES"],
            };
            return info.ToString(Formatting.None);
        }

        private void SendNotices()
        {
            IntPtr callback = Callback(eUIM_CALLBACK.eUIM_CALLBACK_NOTICE);
            if (callback == IntPtr.Zero)
            {
                return;
            }

            JArray notices = new JArray();
            foreach (JObject notice in Table["NOTICES"])
            {
                JObject sent = (JObject)notice.DeepClone();
                sent["FEEDBACK"] = Bytes((string)notice["FEEDBACK"]);
                notices.Add(sent);
            }

            IntPtr text = Marshal.StringToHGlobalAnsi(new JObject { ["SYS_NOTICE"] = notices }.ToString(Formatting.None));
            try
            {
                ((delegate* unmanaged[Cdecl]<eUIM_NOTICE, sbyte*, void>)callback)(eUIM_NOTICE.eUIM_NOTICE_SYSTEM_NOTICE, (sbyte*)text);
            }
            finally
            {
                Marshal.FreeHGlobal(text);
            }
        }

        private IntPtr Callback(eUIM_CALLBACK type)
        {
            lock (m_callbacks)
            {
                m_callbacks.TryGetValue(type, out IntPtr callback);
                return callback;
            }
        }
    }
}
