/*
 * Keeps a process-wide list of logger objects and forwards fusion and event messages to each of
 * them through J2CBridge. One lock guards the list for registration, removal, the count check and
 * every emission, so a registration waits while messages are being sent.
 */
using System;
using System.Collections.Generic;

namespace SELRONIX.JCOBridge.C2JBridge.J2CBridgeWrapper
{
    class JCLogger
    {
        private static object sLoggersLock = new object();
        /// <summary>
        /// Duplicates are kept. A logger registered twice receives each message twice, and each
        /// UnregisterLogger call removes only one occurrence.
        /// </summary>
        private static List<object> sLoggers = new List<object>();

        /// <summary>
        /// True while at least one entry is registered, and a null entry counts.
        /// </summary>
        public static bool CanLog
        {
            get
            {
                try
                {
                    System.Threading.Monitor.Enter(sLoggersLock);
                    return sLoggers.Count != 0;
                }
                finally
                {
                    System.Threading.Monitor.Exit(sLoggersLock);
                }
            }
        }
        public static void RegisterLogger(Object logger)
        {
            try
            {
                System.Threading.Monitor.Enter(sLoggersLock);
                sLoggers.Add(logger);
            }
            finally
            {
                System.Threading.Monitor.Exit(sLoggersLock);
            }
        }

        public static void UnregisterLogger(Object logger)
        {
            try
            {
                System.Threading.Monitor.Enter(sLoggersLock);
                sLoggers.Remove(logger);
            }
            finally
            {
                System.Threading.Monitor.Exit(sLoggersLock);
            }
        }

        public static void EmitFusionLog(string msg)
        {
            try
            {
                System.Threading.Monitor.Enter(sLoggersLock);
                foreach (var obj in sLoggers)
                {
                    // Null entries are skipped instead of being passed on.
                    if (obj != null)
                        J2CBridge.EmitFusionLog(obj, msg);
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(sLoggersLock);
            }
        }

        public static void EmitEventLog(string msg)
        {
            try
            {
                System.Threading.Monitor.Enter(sLoggersLock);
                foreach (var obj in sLoggers)
                {
                    if (obj != null)
                        J2CBridge.EmitEventLog(obj, msg);
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(sLoggersLock);
            }
        }
    }
}
