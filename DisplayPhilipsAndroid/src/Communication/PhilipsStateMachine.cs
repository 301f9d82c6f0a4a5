/*
 * Keeps the Philips display's LED in step with the latest requested color from a background loop.
 * SetColor and TurnOff, called from other threads, store the wanted state and signal
 * _ColorChangeEvent. MainProcessLoop wakes on that signal, on the application-exit or stop events,
 * or on a timeout, and then calls SendLedPacket. Each send opens a fresh TCP connection, writes
 * one packet, reads one reply and checks its code; success makes the loop wait without timeout,
 * while failure shortens the wait so the packet is resent. Init must run before the loop starts,
 * because it creates handles the loop waits on.
 */
using System;
using System.Net.Sockets;

using Microsoft.Xna.Framework;
using CommonShared;
using RENRORIX.Contracts;
using RENRORIX.Engine;

using log4net;

namespace DisplayPhilips.Communication
{
    public class PhilipsStateMachine : BaseStateMachine
    {
        #region Private Data
        
        ILog _Log = null;
        
        IMCPSystemEvent _GlobalExitEvent;
        /// <summary>
        /// Manual-reset, so it stays signaled until MainProcessLoop resets it.
        /// </summary>
        System.Threading.ManualResetEvent _ColorChangeEvent;

        /// <summary>
        /// Written by SetColor and TurnOff on the caller's thread and read by SendLedPacket on the
        /// loop thread; the display starts black with the LED on.
        /// </summary>
        private Color _NextColor = Color.Black;
        private bool _LedOn = true;
        private int _ErrorCount = 0;
        /// <summary>
        /// The first five consecutive failures retry after one second and are logged; later ones
        /// retry after ten minutes.
        /// </summary>
        private const int ErrorsWithShortRetry = 5;

        #endregion

        #region State Machine Processing
        
        protected override void GetCurrentStateInner(out int stateId, out string stateDescription)
        {
            stateId = _currentState;
            stateDescription = GetStateDescription(_currentState);
        }

        /// <summary>
        /// Enum.GetName returns null, not "Unknown", for an id with no named member; "Unknown"
        /// remains only when the lookup throws.
        /// </summary>
        protected string GetStateDescription(int stateId)
        {
            string stateName = "Unknown";

            try
            {
                stateName = Enum.GetName(typeof(ProcessStateIDs), stateId);
            }
            catch (Exception e)
            {
                _Log?.Error(String.Format("Philips State machine exception in determining state {0}. ", stateId), e);
            }

            return stateName;
        }

        protected override void MainProcessLoop()
        {
            bool processing = true;

            // The index order must match the cases in the switch: 0 is exit, 1 is color change,
            // 2 is Stop.
            System.Threading.WaitHandle[] waitHandles = 
            {
                _GlobalExitEvent.Event,
                _ColorChangeEvent,
                _exitRequestEvent
            };

            // Sends once before waiting, so the display receives the initial state and
            // _threadSleepInterval gets its first value.
            SendLedPacket();
            
            while (processing)
            {   
                // Returns the index of the signaled handle or WaitTimeout. The timeout is Infinite
                // after a successful send, so the WaitTimeout case only occurs after a failure.
                switch (CommonShared.MiscUtilityFunctions.WaitHandle_WaitAny(waitHandles, _threadSleepInterval))
                {
                    case 0: // Global Exit Event
                    case 2: // Stop requested
                        processing = false;
                        break;
                    
                    case 1: // Color Change Event
                        // Reset comes before the send, so a SetColor arriving during the send
                        // signals again and triggers another send with the newer color.
                        _ColorChangeEvent.Reset();
                        SendLedPacket();
                        break;

                    case  System.Threading.WaitHandle.WaitTimeout: // Timeout (resend message)
                        SendLedPacket();
                        break;
                }
            }
        }

        #endregion

        /// <summary>
        /// Subscribes to the application-exit event, fetches the log and creates the color-change
        /// event; any exception is swallowed, leaving the unset fields null.
        /// </summary>
        public void Init(IMCPServiceContainer globalService)
        {
            try
            {
                if (globalService != null)
                {
                    IMCPSystemEventNotify systemNotify = globalService.GetService<IMCPSystemEventNotify>();
                    
                    if(systemNotify != null)
                    {
                        systemNotify.Subscribe("ApplicationExitingEvent", out _GlobalExitEvent);
                    }

                    _Log = (ILog)globalService.GetService(typeof(ILog), "DebugLog"); 
                }
                
                _ColorChangeEvent = new System.Threading.ManualResetEvent(false);
            }
            catch (Exception)
            {
            }
        }

        #region Actions
        
        /// <summary>
        /// Only records the request; several calls before the loop wakes result in one send
        /// carrying the last color.
        /// </summary>
        public void SetColor(Color cr)
        {
            _LedOn = true;
            _NextColor = cr;

            _ColorChangeEvent.Set();
        }

        public void TurnOff()
        {
            _LedOn = false;
            _ColorChangeEvent.Set();
        }

        /// <summary>
        /// Picks the on or off packet, then sets the next wait. Tracing failures: while _ErrorCount
        /// is 0 to 4, each failure gives a 1000 ms wait and a log entry; from count 5 on, the wait
        /// is 600000 ms with no log. Any success sets Infinite and clears the count.
        /// </summary>
        private void SendLedPacket()
        {
            bool ledSent;

            if (_LedOn)
            {
                ledSent = 
                    SendLedPacket(PhilipsMessageCreation.CreateSetLedPkt(_NextColor.R, _NextColor.G, _NextColor.B));
            }
            else
            {
                ledSent = 
                    SendLedPacket(PhilipsMessageCreation.CreateLedOffPkt());
            }
            
            if (ledSent)
            {   
                _threadSleepInterval = System.Threading.Timeout.Infinite;
                _ErrorCount = 0;
            }
            else
            {
                if (_ErrorCount < ErrorsWithShortRetry)
                {
                    _threadSleepInterval = 1000;
                    _ErrorCount++;
                    _Log?.Error("Failed to send LED message to Philips Display!");
                }
                else
                {
                    _threadSleepInterval = (int) TimeSpan.FromMinutes(10).TotalMilliseconds;
                    _ErrorCount++;
                }
            }
        }

        private bool SendLedPacket(byte[] data)
        {
            bool result = false;
            // The settings PHILIPS_DISPLAY_HOST and PHILIPS_DISPLAY_PORT point the sender at
            // another control service.
            string ipAddress = Environment.GetEnvironmentVariable("PHILIPS_DISPLAY_HOST") ?? "127.0.0.1";
            TcpClient client = null;
            NetworkStream networkStream = null;

            try
            {
                Int32 port;

                // A missing or unparsable port falls back to 5000, just as a missing host falls
                // back to 127.0.0.1.
                if (!Int32.TryParse(Environment.GetEnvironmentVariable("PHILIPS_DISPLAY_PORT"), out port))
                {
                    port = 5000;
                }

                client = new TcpClient(ipAddress, port);
                // A display that never answers fails the send, which is then retried.
                client.ReceiveTimeout = 5000;
                networkStream = client.GetStream();

                networkStream.Write(data, 0, data.Length);

                byte[] responseBuffer = new byte[256];
                // Only one Read is made. The reply counts as an acknowledgement when more than
                // four bytes arrived and byte 0 equals that count. A 6-byte reply starting with
                // 0x06 succeeds if index 4 holds 0x06 and fails if it holds 0x15.
                int bytes = networkStream.Read(responseBuffer, 0, responseBuffer.Length);

                if (bytes > PhilipsPacket.ResponseCodeIndex)
                {
                    if (responseBuffer[0] == bytes)
                    {
                        result = (responseBuffer[PhilipsPacket.ResponseCodeIndex] == (byte)PhilipsPacket.ResponseCode.Ack)
                          || (responseBuffer[PhilipsPacket.ResponseCodeIndex] == (byte)PhilipsPacket.ResponseCode.Nav);
                    }
                }
            }
            catch (Exception e)
            {
                // Connect failures and read timeouts land here and leave result false, which
                // triggers a retry.
                _Log?.Error("Philips State Machine sending packet had a problem", e);
            }
            finally
            {
                // Runs on every path, so no send leaves a connection open.
                networkStream?.Close();
                networkStream?.Dispose();
                client?.Close();
                client?.Dispose();
            }

            return result;
        }

        #endregion
    }
}
