/*
 * Runs a credentials test against a file transfer web service on a background thread and reports
 * text results through a callback. StartTestConnection acts as a toggle: with no thread or a
 * stopped one it starts a worker, otherwise it tears the running test down. The worker creates a
 * service client from Url, calls TestAuthenticateUsername with Company, UserName and Password, and
 * passes the returned string or the exception message to OnTestConnectionResponse.
 * DisposeTestConnectionThread aborts the client and the thread and clears both fields, and the
 * worker calls it itself when done.
 */
using System;
using System.Threading;
using CommonShared;
using ZalvaTro.WebServicesClient;

namespace SignMonitor.Menus
{
    class TestZalvaTroServicesConnection
    {
        public delegate void TestConnectionResponseDelegate(string response);

        /// <summary>
        /// Must be assigned before StartTestConnection, which invokes it without a null check;
        /// calls made from TestConnection run on the worker thread, not the caller's.
        /// </summary>
        public TestConnectionResponseDelegate OnTestConnectionResponse;

        #region Private members

        /// <summary>
        /// The file transfer service.
        /// </summary>
        private ZalvaTro.WebServicesClient.filetransfer.FileTransferService _FileTransferService;

        /// <summary>
        /// Null when no test is running; StartTestConnection checks for null or Stopped to decide
        /// whether to start a test or cancel one.
        /// </summary>
        private Thread _TestConnectionThread;

        #endregion

        #region Public methods

        /// <summary>
        /// Starts the test ZalvaTro services connection.
        /// </summary>
        public void StartTestConnection()
        {
            // A second call while the worker is still alive cancels the test instead of starting
            // another.
            if (_TestConnectionThread == null || _TestConnectionThread.ThreadState == System.Threading.ThreadState.Stopped)
            {
                OnTestConnectionResponse("Testing Connection...");
                StartTestConnectionThread();
            }
            else
            {
                DisposeTestConnectionThread();
                OnTestConnectionResponse("Test Connection Canceled");
            }
        }

        /// <summary>
        /// Stops the test ZalvaTro services connection.
        /// </summary>
        public void StopTestConnection()
        {
            DisposeTestConnectionThread();
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Starts the test connection thread.
        /// </summary>
        private void StartTestConnectionThread()
        {
            // Clears any leftover client or thread before a new one is created.
            DisposeTestConnectionThread();

            try
            {
                // Marked as a background thread, so a pending test does not keep the process alive
                // on exit.
                _TestConnectionThread = new Thread(TestConnectionThreadFunc)
                {
                    Name = "Test ZalvaTro Services Connection Thread",
                    IsBackground = true,
                    Priority = ThreadPriority.Normal
                };
                // The instance is passed as the thread argument because the thread function is
                // static.
                _TestConnectionThread.Start(this);
            }
            catch (Exception exception)
            {
                Logging.Logger?.Error(exception);
            }
        }

        /// <summary>
        /// The thread function to authenticate a username password with the service.
        /// </summary>
        /// <param name="instance"></param>
        private static void TestConnectionThreadFunc(object instance)
        {
            var thisInstance = instance as TestZalvaTroServicesConnection;
            if (thisInstance != null)
            {
                thisInstance.RunTestConnection();
            }
        }
        
        /// <summary>
        /// Clears the fields after the test, so the next StartTestConnection sees no thread and
        /// starts fresh.
        /// </summary>
        private void RunTestConnection()
        {
            TestConnection();
            DisposeTestConnectionThread();
        }

        /// <summary>
        /// Tests the connection.
        /// </summary>
        private void TestConnection()
        {
            try
            {
                // make sure there are no other connections running
                var response = "Failed - check SignMonitor plugin status";

                // A client left from an earlier test is aborted and dropped before a new one is
                // made, after a message is sent.
                if (_FileTransferService != null)
                {
                    response = "Test Connection already in progress, canceling and trying again";
                    OnTestConnectionResponse?.Invoke(response);

                    _FileTransferService.Abort();
                    _FileTransferService = null;
                }

                // Url, Company, UserName and Password are read here on the worker thread, so they
                // must be set before the test starts.
                _FileTransferService = ClientUtils.CreateFileTransferService(Url);

                // The 5000 timeout bounds how long the test call may wait.
                _FileTransferService.Timeout = 5000;
                response = _FileTransferService.TestAuthenticateUsername(
                    Company,
                    UserName,
                    Password);

                OnTestConnectionResponse?.Invoke(response);
            }
            catch (Exception exception)
            {
                // Any failure reports the exception message through the callback and is also
                // logged.
                OnTestConnectionResponse?.Invoke(exception.Message);

                Logging.Logger?.Error(exception);
            }
        }

        /// <summary>
        /// Disposes the test connection thread.
        /// </summary>
        private void DisposeTestConnectionThread()
        {
            // The client is aborted first, so a call blocked in TestAuthenticateUsername can
            // return before the thread is joined.
            if (_FileTransferService != null)
            {
                _FileTransferService.Abort();
                _FileTransferService = null;
            }

            // Unstarted threads are skipped because Join throws on a thread that was never
            // started.
            if (_TestConnectionThread != null && _TestConnectionThread.ThreadState != System.Threading.ThreadState.Unstarted)
            {
                try
                {
                    // Waits up to 100 ms for the worker to finish, and aborts it only if it is
                    // still running and its state permits an abort.
                    if (!_TestConnectionThread.Join(100) && MiscUtilityFunctions.CanThreadStateBeAborted(_TestConnectionThread.ThreadState))
                    {
                        _TestConnectionThread.Abort();
                    }
                }
                catch (Exception exception)
                {
                    Logging.Logger?.ErrorFormat("Could not dispose test connection thread of ZalvatroServicesConnectionMenu class. {0}", exception.Message);
                }
            }

            // Cleared in every case, even if the join or abort failed.
            _TestConnectionThread = null;
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets or sets the company.
        /// </summary>
        public string Company { get; set; }

        /// <summary>
        /// Gets or sets the username.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the url.
        /// </summary>
        public string Url { get; set; }

        #endregion
    }
}
