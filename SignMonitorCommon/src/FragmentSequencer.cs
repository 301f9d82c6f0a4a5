/*
 * Splits a payload length into fragment descriptors for sending, and puts received fragments of
 * several packet types back into one buffer. Each CompletePacket overload builds a key from the
 * header's type, machine id and transaction id, takes the shared lock, and passes the work to the
 * matching InternalCompletePacket. That method finds or creates a partial buffer in the dictionary
 * and copies the fragment to MaxPayloadFragmentSize times PacketIndex. It returns true once every
 * fragment has arrived, after putting the assembled buffer in the packet. An hourly timer, which
 * runs on another thread and takes the same lock, drops transactions idle for over 15 minutes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SignMonitorCommon;
using System.Timers;
namespace SignMonitorCommon
{
    /// <summary>
    /// One instance holds all reassemblies in progress; its constructor starts the purge timer, so
    /// each instance keeps purging until its finalizer disposes the timer.
    /// </summary>
    public class FragmentSequencer
    {
        /// <summary>
        /// Identifies one fragmented transaction in the dictionary; two keys are equal only when
        /// all three fields match, as Equals checks.
        /// </summary>
        internal class SeqTransactionKey
        {
            public readonly int MessageType;
            public readonly int AssignedMachineId;
            public readonly UInt32 TransactionId;
            /// <summary>
            /// Packed from the three fields and used only by GetHashCode; identity is decided by
            /// Equals, so two keys that happen to pack alike still stay distinct.
            /// </summary>
            private readonly UInt64 _HashVariable;
            public SeqTransactionKey(int messageType, int assignedId, UInt32 transactionId)
            {
                MessageType = messageType;
                AssignedMachineId = assignedId;
                TransactionId = transactionId;
                // For messageType 2, assignedId 5, transactionId 7: 2 shifted left 16 is 131072,
                // plus 5 is 131077, shifted left 16 again is 8590262272, plus 7 gives 8590262279.
                _HashVariable = (UInt32)MessageType;
                _HashVariable <<= 16;
                _HashVariable += (UInt32)AssignedMachineId;
                _HashVariable = (_HashVariable<<16) + TransactionId;      
            }
            public override bool Equals(object obj)
            {
                // The as-cast yields null for null or for any other type, so both compare unequal.
                var value = obj as SeqTransactionKey;
                if (value == null)
                    return false;
                return MessageType == value.MessageType && AssignedMachineId == value.AssignedMachineId && TransactionId == value.TransactionId;
            }
            public override int GetHashCode()
            {
                return _HashVariable.GetHashCode();
            }
        }
        /// <summary>
        /// Reassembly state for one transaction: a buffer sized to the whole payload, one flag per
        /// expected fragment, and the time of the last accepted fragment.
        /// </summary>
        internal class SeqTransactionValue
        {
            public byte[] TotalPayload;
            public bool[] FragmentFlags;
            /// <summary>
            /// Set only when a fragment is copied in; an entry created for a fragment that is then
            /// rejected keeps the default DateTime, which the purge sees as far older than 15
            /// minutes.
            /// </summary>
            public DateTime LastFragementTime;
            /// <summary>
            /// True only when every fragment flag has been set.
            /// </summary>
            public bool IsCompletePayload()
            {
                return FragmentFlags.All(flag => flag);
            }
        }

        /// <summary>
        /// Shared by all instances; when it is null, rejected fragments and exceptions are not
        /// logged.
        /// </summary>
        public static log4net.ILog Logger { get; set; }
        /// <summary>
        /// Every read or write of _TransactionCollection in this class happens under this lock,
        /// because the purge timer touches the dictionary from another thread.
        /// </summary>
        internal Object _CollectionLock = new Object();
        /// <summary>
        /// An entry leaves the dictionary either when its payload completes or when the purge finds
        /// it idle.
        /// </summary>
        internal readonly Dictionary<SeqTransactionKey, SeqTransactionValue> _TransactionCollection = new Dictionary<SeqTransactionKey, SeqTransactionValue>();
        
        Timer _PurgeStalePacketsTimer;
        public FragmentSequencer()
        {
            // 1000 * 60 * 60 ms is one hour; because idle entries are only checked on each tick,
            // one can stay up to about 75 minutes (15 idle plus up to 60 waiting).
            _PurgeStalePacketsTimer = new Timer(1000 * 60 * 60);
            _PurgeStalePacketsTimer.Elapsed += new ElapsedEventHandler(PurgeStalePacketsTimer_Elapsed);
            _PurgeStalePacketsTimer.Start();
        }
        /// <summary>
        /// Timer ticks run on a thread-pool thread, so the lock keeps removal from colliding with a
        /// CompletePacket call in progress.
        /// </summary>
        void PurgeStalePacketsTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (_CollectionLock)
            {
                var utcNow = DateTime.UtcNow;
                // ToList copies the stale keys first, since removing from a Dictionary while
                // enumerating it would throw.
                foreach (var seqTransaction in _TransactionCollection.Where(t => (utcNow - t.Value.LastFragementTime).TotalMinutes > 15).Select(s => s.Key).ToList())
                {
                    _TransactionCollection.Remove(seqTransaction);
                }
            }
        }
        /// <summary>
        /// Disposes the timer so its hourly ticks stop once the instance is collected.
        /// </summary>
        ~FragmentSequencer()
        {
            if (_PurgeStalePacketsTimer != null)
                _PurgeStalePacketsTimer.Dispose(); _PurgeStalePacketsTimer = null;
        }
        /// <summary>
        /// Client-side split using MAX_CLIENT_DATA_BUFFER as the fragment size, handed back through
        /// the out parameter; a receiver places fragment i at MaxPayloadFragmentSize times i, which
        /// matches StartIndex here only if that same size is used.
        /// </summary>
        public static PacketSequenceFragment[] CreateFragments(int totalPayloadLength, out uint maxFragmentLength)
        {
            maxFragmentLength = SignMonitorMessagePackets.MAX_CLIENT_DATA_BUFFER;
            return InternalCreateFragments(totalPayloadLength, maxFragmentLength);
        }
        /// <summary>
        /// Server-side split with a fixed fragment size of 1472 bytes, returned through the out
        /// parameter like the client version.
        /// </summary>
        public static PacketSequenceFragment[] CreateServerFragments(int totalPayloadLength, out uint maxFragmentLength)
        {
            maxFragmentLength = 1472;
            return InternalCreateFragments(totalPayloadLength, maxFragmentLength);
        }
        /// <summary>
        /// Returns null for a zero length; otherwise contiguous fragments in which all but the last
        /// are exactly maxFragmentLength long.
        /// </summary>
        private static PacketSequenceFragment[] InternalCreateFragments(int totalPayloadLength, uint maxFragmentLength)
        {
            if (totalPayloadLength == 0)
                return null;
            // Ceiling division, done in long because int plus uint widens: 3000 bytes at 1472
            // gives (3000 + 1471) / 1472 = 3 fragments.
            var fragments = new PacketSequenceFragment[(totalPayloadLength + maxFragmentLength - 1) / (maxFragmentLength)];
            long runningPayloadIndex = 0;
            for (uint i = 0; i < fragments.Length; i++)
            {
                // The last fragment takes what remains: for 3000 at 1472 the starts are 0, 1472
                // and 2944 with lengths 1472, 1472 and 56.
                fragments[i] = new PacketSequenceFragment
                {
                    PacketIndex = i,
                    StartIndex = (uint)runningPayloadIndex,
                    FragmentLength = (uint)Math.Min(totalPayloadLength - runningPayloadIndex, maxFragmentLength)
                };
                // Advancing by the actual length keeps each next StartIndex directly after the
                // previous fragment.
                runningPayloadIndex += fragments[i].FragmentLength;

            }
            return fragments;
        }


        #region packet fragment test code
        public static void TestPacketFragment()
        {
        }
        /// <summary>
        /// Throws on the first mismatch between fragments and the expected count, index order,
        /// contiguous starts, or lengths (packetSize for each fragment, lastPacketSize for the
        /// final one).
        /// </summary>
        private static void TestFragments(PacketSequenceFragment[] fragments, int packetCount, uint packetSize, uint lastPacketSize)
        {
            try
            {
                if (fragments.Length != packetCount)
                    throw new Exception(String.Format("Invalid number of packets for this fragment. Expected: {0} Actual: {1} ", packetCount, fragments.Length));
                uint fragmentEnd = 0;
                for (int i = 0; i < fragments.Length; i++)
                {
                    if (fragments[i].PacketIndex != i)
                        throw new Exception(String.Format("Invalid fragment index. Expected: {0} Actual: {1} ", i, fragments[i].PacketIndex));

                    if (fragments[i].StartIndex != fragmentEnd)
                        throw new Exception(String.Format("Invalid fragment payload start. Expected: {0} Actual: {1} ", fragmentEnd, fragments[i].StartIndex));
                    uint expectedLength = (i == fragments.Length - 1) ? lastPacketSize : packetSize;
                    if (fragments[i].FragmentLength != expectedLength)
                        throw new Exception(String.Format("Invalid fragment length. Expected: {0} Actual: {1} ", expectedLength, fragments[i].FragmentLength));
                    fragmentEnd += expectedLength;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return;
        }
        #endregion packet fragment test code
        #region requests

        /// <summary>
        /// Returns true at once for unfragmented messages (one packet, empty payload, or zero
        /// fragment size), leaving the payload as received. Otherwise it returns false while
        /// fragments are missing or one is rejected, and true only on the call that completes the
        /// set, so the message should be handled only on true.
        /// </summary>
        public bool CompletePacket(SignMonitorPacket<SignMonitorMessagePackets.SignPayloadRequest> request)
        {
            if (request.SignMessage.TotalPackets == 1 ||
                request.SignMessage.TotalPayloadSize == 0 ||
                request.SignMessage.MaxPayloadFragmentSize <= 0)
                return true;  // no fragments

            // Requests are keyed by RequestType plus machine id and transaction id.
            SeqTransactionKey key = new SeqTransactionKey(request.SignMessage.RequestType, request.SignMessage.AssignedMachineId, request.SignMessage.TransactionId);
            bool payloadComplete = false;
            lock (_CollectionLock)
            {
                payloadComplete = InternalCompletePacket(request, key);
            }
            return payloadComplete;
        }
        /// <summary>
        /// Caller must hold _CollectionLock; each overload's public CompletePacket takes it.
        /// </summary>
        private bool InternalCompletePacket(SignMonitorPacket<SignMonitorMessagePackets.SignPayloadRequest> request, SeqTransactionKey key)
        {
            SeqTransactionValue transactionValue;
            // Whichever fragment of a transaction arrives first, in any order, sets the buffer and
            // flag array sizes from its own header.
            if (!_TransactionCollection.TryGetValue(key, out transactionValue))
            {
                transactionValue = new SeqTransactionValue()
                {
                    TotalPayload = new byte[request.SignMessage.TotalPayloadSize],
                    FragmentFlags = new bool[request.SignMessage.TotalPackets]
                };
                _TransactionCollection.Add(key, transactionValue);
            }
            // A later fragment whose header disagrees with the sizes set by the first is rejected
            // and leaves the stored state untouched.
            if (request.SignMessage.TotalPackets != transactionValue.FragmentFlags.Length || request.SignMessage.TotalPayloadSize != transactionValue.TotalPayload.Length)
                return false;
            // The product is taken in ulong so a large index times the fragment size cannot wrap
            // and slip past the bound; once it passes, the product is at most the buffer length,
            // so the uint offset below cannot overflow.
            if (request.SignMessage.PacketIndex >= transactionValue.FragmentFlags.Length ||
                (ulong)request.SignMessage.MaxPayloadFragmentSize * request.SignMessage.PacketIndex > (ulong)transactionValue.TotalPayload.Length)
                return false;
            // For a fragment size of 1000 and PacketIndex 2 the offset is 2000; with a 2500-byte
            // total a 500-byte fragment fits exactly.
            uint toffset = request.SignMessage.MaxPayloadFragmentSize * request.SignMessage.PacketIndex;
            // uint plus int is computed as long, so this end check cannot wrap; a 600-byte
            // fragment at offset 2000 of a 2500-byte buffer needs 2600 and is rejected here.
            if (toffset + request.SignMessagePayload.Length > transactionValue.TotalPayload.Length)
            {
                var lastByteInBuffer = toffset + request.SignMessagePayload.Length;
                string logMessage = String.Format("Message fragment failed because the fragment will not fit in the buffer.\n" +
                                     "  Need buffer last index to be {0} but the buffer is only {1}.",
                                     lastByteInBuffer, transactionValue.TotalPayload.Length);
                if (Logger != null)
                    Logger.Debug(logMessage);

                return false;
            }

            // after all checks we will copy this fragment into the buff and mark it as colected

            Buffer.BlockCopy(request.SignMessagePayload, 0, transactionValue.TotalPayload, (int)toffset, request.SignMessagePayload.Length);
            // A repeated fragment overwrites the same bytes and its flag stays set, so it never
            // counts twice toward completion.
            transactionValue.FragmentFlags[request.SignMessage.PacketIndex] = true;
            transactionValue.LastFragementTime = DateTime.UtcNow;
            bool payloadComplete = transactionValue.IsCompletePayload();

            // On completion the packet's payload becomes the whole buffer and the entry is
            // removed, so a later fragment with the same key starts a fresh transaction.
            if (payloadComplete)
            {
                request.SignMessagePayload = transactionValue.TotalPayload;
                _TransactionCollection.Remove(key);
            }
            return payloadComplete;
        }

        #endregion requests
        #region responses
        /// <summary>
        /// Same flow as the request overload, but keyed by ResponseType, machine id and transaction
        /// id.
        /// </summary>
        public bool CompletePacket(SignMonitorPacket<SignMonitorMessagePackets.SignPayloadResponse> response)
        {
            if (response.SignMessage.TotalPackets == 1 ||
                 response.SignMessage.TotalPayloadSize == 0 ||
                 response.SignMessage.MaxPayloadFragmentSize <= 0)
                return true;  // no fragments

            SeqTransactionKey key = new SeqTransactionKey(response.SignMessage.ResponseType, response.SignMessage.AssignedMachineId, response.SignMessage.TransactionId);
            bool payloadComplete =false;
            lock(_CollectionLock)
            {
                payloadComplete = InternalCompletePacket(response, key);
            }
            return payloadComplete;
        }


        /// <summary>
        /// Same steps as the request version: size checks, bounds checks, copy, flag, and hand over
        /// on completion; the caller holds the lock.
        /// </summary>
        private bool InternalCompletePacket(SignMonitorPacket<SignMonitorMessagePackets.SignPayloadResponse> response, SeqTransactionKey key)
        {
            SeqTransactionValue transactionValue;
            if (!_TransactionCollection.TryGetValue(key, out transactionValue))
            {
                transactionValue = new SeqTransactionValue()
                {
                    TotalPayload = new byte[response.SignMessage.TotalPayloadSize],
                    FragmentFlags = new bool[response.SignMessage.TotalPackets]
                };
                _TransactionCollection.Add(key, transactionValue);
            }
            if (response.SignMessage.TotalPackets != transactionValue.FragmentFlags.Length || response.SignMessage.TotalPayloadSize != transactionValue.TotalPayload.Length)
                return false;
            if (response.SignMessage.PacketIndex >= transactionValue.FragmentFlags.Length ||
                (ulong)response.SignMessage.MaxPayloadFragmentSize * response.SignMessage.PacketIndex > (ulong)transactionValue.TotalPayload.Length)
                return false;
            uint toffset = response.SignMessage.MaxPayloadFragmentSize * response.SignMessage.PacketIndex;
            if (toffset + response.SignMessagePayload.Length > transactionValue.TotalPayload.Length)
            {
                var lastByteInBuffer = toffset + response.SignMessagePayload.Length;
                string logMessage = String.Format("Message fragment failed because the fragment will not fit in the buffer.\n" +
                                     "  Need buffer last index to be {0} but the buffer is only {1}.",
                                     lastByteInBuffer, transactionValue.TotalPayload.Length);
                if (Logger != null)
                    Logger.Debug(logMessage);
                return false;
            }

            // after all checks we will copy this fragment into the buff and mark it as colected

            Buffer.BlockCopy(response.SignMessagePayload, 0, transactionValue.TotalPayload, (int)toffset, response.SignMessagePayload.Length);
            transactionValue.FragmentFlags[response.SignMessage.PacketIndex] = true;
            transactionValue.LastFragementTime = DateTime.UtcNow;
            bool payloadComplete = transactionValue.IsCompletePayload();
            if (payloadComplete)
            {
                response.SignMessagePayload = transactionValue.TotalPayload;
                _TransactionCollection.Remove(key);
            }
            return payloadComplete;
        }

        /// <summary>
        /// Keyed with machine id 0, so these transactions are told apart only by ResponseType and
        /// TransactionId.
        /// </summary>
        public bool CompletePacket(SignMonitorPacket<SignMonitorMessagePackets.CMClientDataResponse> response)
        {
            if (response.SignMessage.TotalPackets == 1 ||
                 response.SignMessage.TotalPayloadSize == 0 ||
                 response.SignMessage.MaxPayloadFragmentSize <= 0)
                return true;  // no fragments

            SeqTransactionKey key = new SeqTransactionKey(response.SignMessage.ResponseType, 0, response.SignMessage.TransactionId);
            bool payloadComplete = false;
            lock(_CollectionLock)
            {
                payloadComplete = InternalCompletePacket(response, key);
            }
            return payloadComplete;
        }


        /// <summary>
        /// Same checks and assembly as the other overloads; caller holds _CollectionLock.
        /// </summary>
        private bool InternalCompletePacket(SignMonitorPacket<SignMonitorMessagePackets.CMClientDataResponse> response, SeqTransactionKey key)
        {
            SeqTransactionValue transactionValue;
            if (!_TransactionCollection.TryGetValue(key, out transactionValue))
            {
                transactionValue = new SeqTransactionValue()
                {
                    TotalPayload = new byte[response.SignMessage.TotalPayloadSize],
                    FragmentFlags = new bool[response.SignMessage.TotalPackets]
                };
                _TransactionCollection.Add(key, transactionValue);
            }
            if (response.SignMessage.TotalPackets != transactionValue.FragmentFlags.Length || response.SignMessage.TotalPayloadSize != transactionValue.TotalPayload.Length)
                return false;
            if (response.SignMessage.PacketIndex >= transactionValue.FragmentFlags.Length ||
                (ulong)response.SignMessage.MaxPayloadFragmentSize * response.SignMessage.PacketIndex > (ulong)transactionValue.TotalPayload.Length)
                return false;
            uint toffset = response.SignMessage.MaxPayloadFragmentSize * response.SignMessage.PacketIndex;
            if (toffset + response.SignMessagePayload.Length > transactionValue.TotalPayload.Length)
            {
                var lastByteInBuffer = toffset + response.SignMessagePayload.Length;
                string logMessage = String.Format("Message fragment failed because the fragment will not fit in the buffer.\n" +
                                     "  Need buffer last index to be {0} but the buffer is only {1}.",
                                     lastByteInBuffer, transactionValue.TotalPayload.Length);
                if (Logger != null)
                    Logger.Debug(logMessage);
                return false;
            }

            // after all checks we will copy this fragment into the buff and mark it as colected

            Buffer.BlockCopy(response.SignMessagePayload, 0, transactionValue.TotalPayload, (int)toffset, response.SignMessagePayload.Length);
            transactionValue.FragmentFlags[response.SignMessage.PacketIndex] = true;
            transactionValue.LastFragementTime = DateTime.UtcNow;
            bool payloadComplete = transactionValue.IsCompletePayload();
            if (payloadComplete)
            {
                response.SignMessagePayload = transactionValue.TotalPayload;
                _TransactionCollection.Remove(key);
            }
            return payloadComplete;
        }

        /// <summary>
        /// Also keyed by ResponseType with machine id 0; because the key holds only numbers, a
        /// request and a response with equal type and transaction values share one entry.
        /// </summary>
        public bool CompletePacket(SignMonitorPacket<SignMonitorMessagePackets.CMClientLargeDataRequest> request)
        {
            if (request.SignMessage.TotalPackets == 1 ||
                 request.SignMessage.TotalPayloadSize == 0 ||
                 request.SignMessage.MaxPayloadFragmentSize <= 0)
                return true;  // no fragments

            SeqTransactionKey key = new SeqTransactionKey(request.SignMessage.ResponseType, 0, request.SignMessage.TransactionId);
            bool payloadComplete = false;
            lock (_CollectionLock)
            {
                payloadComplete = InternalCompletePacket(request, key);
            }
            return payloadComplete;
        }


        /// <summary>
        /// Same checks and assembly as the other overloads; caller holds _CollectionLock.
        /// </summary>
        private bool InternalCompletePacket(SignMonitorPacket<SignMonitorMessagePackets.CMClientLargeDataRequest> request, SeqTransactionKey key)
        {
            SeqTransactionValue transactionValue;
            if (!_TransactionCollection.TryGetValue(key, out transactionValue))
            {
                transactionValue = new SeqTransactionValue()
                {
                    TotalPayload = new byte[request.SignMessage.TotalPayloadSize],
                    FragmentFlags = new bool[request.SignMessage.TotalPackets]
                };
                _TransactionCollection.Add(key, transactionValue);
            }
            if (request.SignMessage.TotalPackets != transactionValue.FragmentFlags.Length || request.SignMessage.TotalPayloadSize != transactionValue.TotalPayload.Length)
                return false;
            if (request.SignMessage.PacketIndex >= transactionValue.FragmentFlags.Length ||
                (ulong)request.SignMessage.MaxPayloadFragmentSize * request.SignMessage.PacketIndex > (ulong)transactionValue.TotalPayload.Length)
                return false;
            uint toffset = request.SignMessage.MaxPayloadFragmentSize * request.SignMessage.PacketIndex;
            if (toffset + request.SignMessagePayload.Length > transactionValue.TotalPayload.Length)
            {
                var lastByteInBuffer = toffset + request.SignMessagePayload.Length;
                string logMessage = String.Format("Message fragment failed because the fragment will not fit in the buffer.\n" +
                                     "  Need buffer last index to be {0} but the buffer is only {1}.",
                                     lastByteInBuffer, transactionValue.TotalPayload.Length);
                if (Logger != null)
                    Logger.Debug(logMessage);
                return false;
            }

            // after all checks we will copy this fragment into the buff and mark it as colected

            Buffer.BlockCopy(request.SignMessagePayload, 0, transactionValue.TotalPayload, (int)toffset, request.SignMessagePayload.Length);
            transactionValue.FragmentFlags[request.SignMessage.PacketIndex] = true;
            transactionValue.LastFragementTime = DateTime.UtcNow;
            bool payloadComplete = transactionValue.IsCompletePayload();
            if (payloadComplete)
            {
                request.SignMessagePayload = transactionValue.TotalPayload;
                _TransactionCollection.Remove(key);
            }
            return payloadComplete;
        }

        /// <summary>
        /// Keyed by RequestType with machine id 0.
        /// </summary>
        public bool CompletePacket(SignMonitorPacket<SignMonitorMessagePackets.CMClientDataRequest> request)
        {
            if (request.SignMessage.TotalPackets == 1 ||
                 request.SignMessage.TotalPayloadSize == 0 ||
                 request.SignMessage.MaxPayloadFragmentSize <= 0)
                return true;  // no fragments

            SeqTransactionKey key = new SeqTransactionKey(request.SignMessage.RequestType, 0, request.SignMessage.TransactionId);
            bool payloadComplete = false;
            lock (_CollectionLock)
            {
                payloadComplete = InternalCompletePacket(request, key);
            }
            return payloadComplete;
        }


        /// <summary>
        /// Same checks and assembly as the other overloads; caller holds _CollectionLock.
        /// </summary>
        private bool InternalCompletePacket(SignMonitorPacket<SignMonitorMessagePackets.CMClientDataRequest> request, SeqTransactionKey key)
        {
            SeqTransactionValue transactionValue;
            if (!_TransactionCollection.TryGetValue(key, out transactionValue))
            {
                transactionValue = new SeqTransactionValue()
                {
                    TotalPayload = new byte[request.SignMessage.TotalPayloadSize],
                    FragmentFlags = new bool[request.SignMessage.TotalPackets]
                };
                _TransactionCollection.Add(key, transactionValue);
            }
            if (request.SignMessage.TotalPackets != transactionValue.FragmentFlags.Length || request.SignMessage.TotalPayloadSize != transactionValue.TotalPayload.Length)
                return false;
            if (request.SignMessage.PacketIndex >= transactionValue.FragmentFlags.Length ||
                (ulong)request.SignMessage.MaxPayloadFragmentSize * request.SignMessage.PacketIndex > (ulong)transactionValue.TotalPayload.Length)
                return false;
            uint toffset = request.SignMessage.MaxPayloadFragmentSize * request.SignMessage.PacketIndex;
            if (toffset + request.SignMessagePayload.Length > transactionValue.TotalPayload.Length)
            {
                var lastByteInBuffer = toffset + request.SignMessagePayload.Length;
                string logMessage = String.Format("Message fragment failed because the fragment will not fit in the buffer.\n" +
                                     "  Need buffer last index to be {0} but the buffer is only {1}.",
                                     lastByteInBuffer, transactionValue.TotalPayload.Length);
                if (Logger != null)
                    Logger.Debug(logMessage);
                return false;
            }

            // after all checks we will copy this fragment into the buff and mark it as colected

            Buffer.BlockCopy(request.SignMessagePayload, 0, transactionValue.TotalPayload, (int)toffset, request.SignMessagePayload.Length);
            transactionValue.FragmentFlags[request.SignMessage.PacketIndex] = true;
            transactionValue.LastFragementTime = DateTime.UtcNow;
            bool payloadComplete = transactionValue.IsCompletePayload();
            if (payloadComplete)
            {
                request.SignMessagePayload = transactionValue.TotalPayload;
                _TransactionCollection.Remove(key);
            }
            return payloadComplete;
        }
        #endregion responses

    }




}
