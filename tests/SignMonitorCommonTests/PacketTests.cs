using System;
using System.Linq;
using SignMonitorCommon;
using Xunit;
using static SignMonitorCommon.SignMonitorMessagePackets;

namespace RENRORIX.Tests.SignMonitorCommonTests
{
    public class PacketTests
    {
        [Fact]
        public void SetIdRequestPackedByTheServerAssignsTheClientId()
        {
            var request = new SignRequest { RequestType = (int)ServerMessageType.SetIdRequest, AssignedMachineId = 42, SequenceNumber = 7, TransactionId = 9 };
            byte[] data = SerializeMsgHdr(request);

            // 16 packed little-endian bytes, the type first.
            Assert.Equal(16, data.Length);
            // Bytes 4 to 7 carry the assigned id 42, so the id follows the four-byte type
            // directly.
            Assert.Equal(new byte[] { 0xF8, 0x01, 0, 0, 42, 0, 0, 0 }, data.Take(8).ToArray());

            var client = new ClientMessageHandler();
            // Handling the server's SetIdRequest makes the client adopt the id the request
            // carries.
            Assert.True(client.HandleIncomingMessage(data, data.Length, null));
            Assert.Equal(42, client.AssignedMachineId);
        }

        [Fact]
        public void ShortDatagramIsNotDispatched()
        {
            var response = new HeartbeatResponse { ResponseType = (int)ServerMessageType.HeartbeatResponse, ResponseCode = SUCCESS };
            byte[] data = SerializeMsgHdr(response);
            bool called = false;
            var client = new ClientMessageHandler();
            client.HeartbeatResponseDelegate += info => called = true;

            // One byte short of the full message is rejected before any delegate runs. The same
            // bytes at full length are then dispatched.
            Assert.False(client.HandleIncomingMessage(data, data.Length - 1, null));
            Assert.False(called);
            Assert.True(client.HandleIncomingMessage(data, data.Length, null));
            Assert.True(called);
        }

        [Fact]
        public void LargePayloadIsSentInThousandByteFragmentsAndReassembled()
        {
            byte[] payload = Enumerable.Range(0, 2500).Select(i => (byte)(i * 7)).ToArray();
            var fragments = FragmentSequencer.CreateFragments(payload.Length, out uint maxFragment);
            // 2500 bytes at a 1000-byte limit give two full fragments and a 500-byte remainder, in
            // payload order.
            Assert.Equal(new uint[] { 1000, 1000, 500 }, fragments.Select(f => f.FragmentLength).ToArray());

            var sequencer = new FragmentSequencer();
            byte[] received = null;
            var server = new ServerMessageHandler();
            server.StatusResponseDelegate += info =>
            {
                // CompletePacket returns true only once every fragment of the transaction is held,
                // so the payload is read only then.
                if (sequencer.CompletePacket(info))
                    received = info.SignMessagePayload;
                return true;
            };

            // Fragments arrive out of order; the payload is whole only after the last one.
            foreach (var fragment in fragments.Reverse())
            {
                Assert.Null(received);
                var header = new SignPayloadResponse
                {
                    ResponseType = (int)ClientMessageType.StatusResponse, AssignedMachineId = 3, TransactionId = 11,
                    ResponseCode = SUCCESS, MaxPayloadFragmentSize = maxFragment, TotalPayloadSize = (uint)payload.Length,
                    PacketIndex = fragment.PacketIndex, TotalPackets = (uint)fragments.Length
                };
                byte[] data = SerializeMsgPartPayload(header, payload, (int)fragment.StartIndex, (int)fragment.FragmentLength);
                // Each datagram is a 40-byte header followed by its slice, e.g. 1040 bytes for a
                // full fragment and 540 for the last.
                Assert.Equal(40 + fragment.FragmentLength, (uint)data.Length);
                server.HandleIncomingMessage(data, data.Length, null);
            }
            Assert.Equal(payload, received);
        }

        [Fact]
        public void PayloadWithALostFragmentIsNotReported()
        {
            byte[] payload = Enumerable.Range(0, 2100).Select(i => (byte)i).ToArray();
            var fragments = FragmentSequencer.CreateFragments(payload.Length, out uint maxFragment);
            var sequencer = new FragmentSequencer();
            int completed = 0;
            var server = new ServerMessageHandler();
            server.ConfigResponseDelegate += info => { if (sequencer.CompletePacket(info)) completed++; return true; };
            var header = new SignPayloadResponse
            {
                ResponseType = (int)ClientMessageType.ConfigResponse, AssignedMachineId = 3, TransactionId = 12, ResponseCode = SUCCESS,
                MaxPayloadFragmentSize = maxFragment, TotalPayloadSize = (uint)payload.Length, TotalPackets = (uint)fragments.Length
            };

            // The middle fragment never arrives: the payload stays incomplete, even when a fragment is repeated.
            foreach (var fragment in new[] { fragments[0], fragments[2], fragments[2] })
            {
                // The same header is reused, so only the fragment index differs between datagrams.
                header.PacketIndex = fragment.PacketIndex;
                byte[] data = SerializeMsgPartPayload(header, payload, (int)fragment.StartIndex, (int)fragment.FragmentLength);
                server.HandleIncomingMessage(data, data.Length, null);
            }
            // 2100 bytes give three fragments. Without fragments[1] nothing completes, and the
            // repeated last fragment does not make up the missing one.
            Assert.Equal(0, completed);
        }
    }
}
