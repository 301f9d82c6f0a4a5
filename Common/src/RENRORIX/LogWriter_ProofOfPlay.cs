/*
 * Writes proof-of-play records as XML to a log4net logger, pairing each content item's start
 * record with a later end record. A start call adds the item to a static tracker list that every
 * instance shares. It gives the item the current transaction number and a fresh transaction GUID,
 * and it refuses a second start for the same content while the first is still open. An end call
 * finds the open item, writes an end record that carries the same number and GUID, and drops the
 * item from the tracker; Flush closes every open item at once. Rejected input, duplicates and
 * caught exceptions go to a separate debug logger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Engine;
using CommonShared;

namespace RENRORIX
{
    public class LogWriter_ProofOfPlay : ILogWriter_ProofOfPlay
    {
        /// <summary>
        /// Receives the XML records. When it is null, every write and Flush does nothing and the
        /// write methods return false.
        /// </summary>
        private log4net.ILog ProofOfPlayLog;
        private log4net.ILog _Log;

        /// <summary>
        /// Holds the number the next start record will carry. The public setter lets a caller seed
        /// it before the first start.
        /// </summary>
        private long _LastTransactionId;
        public long LastTransactionId
        {
            get
            {
                return _LastTransactionId;
            }
            set
            {
                _LastTransactionId = value;
            }
        }

        /// <summary>
        /// Called after each increment with the new value, so a listener can keep its own copy of
        /// the counter in step.
        /// </summary>
        public LogWriter_ProofOfPlay.IncrimentTransactionIdDelegate OnIncrimentTransaction;

        /// <summary>
        /// Static, so the open items are shared by every instance. A start on one writer blocks a
        /// duplicate start on another, and Flush on any writer closes them all.
        /// </summary>
        private static List<LogReader_ProofOfPlay.PlayLogItem> LogTracker = new List<LogReader_ProofOfPlay.PlayLogItem>();
        public delegate void IncrimentTransactionIdDelegate(long transID);

        public LogWriter_ProofOfPlay(log4net.ILog proofOfPlayLog, log4net.ILog debugLog)
        {
            _Log = debugLog;
            ProofOfPlayLog = proofOfPlayLog;
        }



        /// <summary>
        /// A log indicating that the schedule item has begun to play.
        /// </summary>
        /// <param name="contentID">GUID of current item being played, needed for reporting / auditing.</param>
        /// <param name="friendlyContentName">Human readable name of content that is playing, needed for reporting and auditing. Preferably the content's title with extension.</param>
        /// <param name="regionID">GUID of the regionID for the current contents zone.</param>
        /// <param name="templateID">GUID of the current templateID.</param>
        /// <returns>true if successful.</returns>
        public bool WriteItemStartLog(string contentID, string friendlyContentName, string regionID, string templateID)
        {
            Guid contentIdGuid;
            // The IDs are parsed in turn, and the first one that fails ends the call with false.
            // Nothing is tracked or written for a call that is only partly valid.
            if (!Guid.TryParse(contentID, out contentIdGuid))
            {
                _Log.DebugFormat("log error, WriteItemStartLog: Invalid contenID: {0}", contentID);
                return false;
            }
            
            Guid regionIDGuid;
            if (!Guid.TryParse(regionID, out regionIDGuid))
            {
                _Log.DebugFormat("log error, WriteItemStartLog: Invalid regionIDGuid: {0}", regionID);
                return false;
            }

            Guid templateIDGuid;
            if (!Guid.TryParse(templateID, out templateIDGuid))
            {
                _Log.DebugFormat("log error, WriteItemStartLog: Invalid templateIDGuid: {0}", templateID);
                return false;
            }

            return WriteItemStartLog(contentIdGuid, friendlyContentName, regionIDGuid, templateIDGuid);
        }

        /// <summary>
        /// Returns true only when a new start record was serialized, written and tracked. A
        /// duplicate, a null logger, an empty serialization or a caught exception each gives false.
        /// </summary>
        public bool WriteItemStartLog(Guid contentID, string friendlyContentName, Guid regionID, Guid templateID)
        {
            bool result = false;
            if (ProofOfPlayLog != null)
            {
                try
                {
                    // will use exists in start, so never write out duplicate printlog

                    if (!LogTracker.Exists(delegate(LogReader_ProofOfPlay.PlayLogItem a) { return a.ContentId.Equals(contentID); }))
                    {
                        // Reached only when no open item has this content ID, so at most one start
                        // per content is open at a time.
                        LogReader_ProofOfPlay.PlayLogItem log = new LogReader_ProofOfPlay.PlayLogItem();
                        log.Action = "BeginPlay";
                        log.ContentId = contentID;
                        log.ContentName = friendlyContentName;
                        log.RegionId = regionID;
                        log.TemplateId = templateID;
                        log.SignStatus = "On";
                        log.When = DateTime.Now;
                        // The record takes the counter before it moves. With LastTransactionId at
                        // 41, this item carries 41, the counter becomes 42, and
                        // OnIncrimentTransaction receives 42.
                        log.TransactionId = LastTransactionId;
                        IncrimentTransactionId();
                        // This GUID ties the start record to its end record, which copies it from
                        // the tracked item.
                        log.TransactionGuid = Guid.NewGuid();

                        string info = MiscUtilityFunctions.ToXml(log, true, true);
                        // Only a non-empty serialization is written and added to the tracker.
                        if (!string.IsNullOrEmpty(info))
                        {
                            // Starts each XML record on a new line in the log output.
                            info = string.Format("\r\n{0}", info);
                            ProofOfPlayLog.Debug(info);

                            LogTracker.Add(log);
                            result = true;
                        }
                    }
                    else
                    {
                        _Log.DebugFormat("duplicate start play, for item: {0}, {1}", contentID, friendlyContentName);
                    }
                }
                catch (Exception ex)
                {
                    _Log.Error(ex);
                }
            }

            return result;
        }

        /// <summary>
        /// A log indicating that the schedule item has ended playing.
        /// </summary>
        /// <param name="contentID">GUID of current item that has ended, needed for reporting / auditing.</param>
        /// <returns>true if successful.</returns>
        public bool WriteItemEndLog(string contentID)
        {
            Guid contentIdGuid;
            // An unparsable ID is logged and returns false without touching the tracker.
            if (!Guid.TryParse(contentID, out contentIdGuid))
            {
                _Log.DebugFormat("log error, WriteItemEndLog: Invalid contentID: {0}", contentID);
                return false;
            }
            return this.WriteItemEndLog(contentIdGuid);
        }

        /// <summary>
        /// Returns false when no open item matches; otherwise it returns the result of writing the
        /// end record. The item is removed from the tracker even when that write returns false, so
        /// a later end for the same content finds nothing.
        /// </summary>
        public bool WriteItemEndLog(Guid contentID)
        {
            bool result = false;
            if (ProofOfPlayLog != null)
            {
                try
                {
                    // Find returns the first open item with this content ID, or null when none is
                    // open, for example after Flush or a second end call.
                    LogReader_ProofOfPlay.PlayLogItem log = LogTracker.Find(delegate(LogReader_ProofOfPlay.PlayLogItem a) { return a.ContentId.Equals(contentID); });
                    if (log != null)
                    {
                        result = WriteEndLog(log);
                        LogTracker.Remove(log);
                    }
                }
                catch (Exception ee)
                {
                    _Log.DebugFormat("WriteItemEndLog, did not find item to end: {0}", contentID, ee);
                }
            }

            return result;
        }

        /// <summary>
        /// Builds the end record from the tracked start item, copying its transaction number and
        /// GUID so the two records can be matched. Only the time and these two values are set here.
        /// </summary>
        private bool WriteEndLog(LogReader_ProofOfPlay.PlayLogItem playItem)
        {
            bool result = false;

            LogReader_ProofOfPlay.PlayLogItemEnd log = new LogReader_ProofOfPlay.PlayLogItemEnd();
            log.When = System.DateTime.Now;
            log.TransactionGuid = playItem.TransactionGuid;
            log.TransactionId = playItem.TransactionId;

            string info = MiscUtilityFunctions.ToXml(log, true, true);
            if (!string.IsNullOrEmpty(info))
            {
                info = string.Format("\r\n{0}", info);
                ProofOfPlayLog.Debug(info);
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Writes an end record for every open item and empties the tracker, so the next start for
        /// any content is accepted again. The results of the individual writes are ignored.
        /// </summary>
        public void Flush()
        {
            if (ProofOfPlayLog != null)
            {
                foreach (LogReader_ProofOfPlay.PlayLogItem p in LogTracker)
                {
                    WriteEndLog(p);
                }
                LogTracker.Clear();
            }
        }

        /// <summary>
        /// Raises the counter by one through the property, then passes the new value to the
        /// listener.
        /// </summary>
        void IncrimentTransactionId()
        {
            LastTransactionId++;
            if (OnIncrimentTransaction != null)
            {
                OnIncrimentTransaction(LastTransactionId);
            }
        }

        /// <summary>Get what the last played content was.</summary>
        /// <returns></returns>
        public LogReader_ProofOfPlay.PlayLogItem GetLastPlayedContent()
        {
            LogReader_ProofOfPlay.PlayLogItem result = null;
            try
            {
                // Items leave the list when they end, so this returns the most recently started
                // item that is still open, or null when none is open.
                result = LogTracker.LastOrDefault<LogReader_ProofOfPlay.PlayLogItem>();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            return result;
        }
    }
}
