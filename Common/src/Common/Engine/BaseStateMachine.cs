using System.Threading;

namespace RENRORIX.Engine
{
    /// <summary>
    /// Runs a state machine's main loop on its own thread until an exit is requested.
    /// </summary>
    public abstract class BaseStateMachine
    {
        protected Thread _stateMachineThread;
        protected volatile bool _exitRequest;
        protected ManualResetEvent _exitRequestEvent = new ManualResetEvent(false);
        // The machine's current state id and the loop's wait between passes in milliseconds.
        protected int _currentState;
        protected int _threadSleepInterval;

        /// <summary>
        /// Starts the loop thread; false when it is already running.
        /// </summary>
        public virtual bool Start()
        {
            if (_stateMachineThread != null && _stateMachineThread.IsAlive)
                return false;

            _exitRequest = false;
            _exitRequestEvent.Reset();
            _stateMachineThread = new Thread(ThreadStart);
            SetThreadName(_stateMachineThread);
            _stateMachineThread.Start(this);
            return true;
        }

        /// <summary>
        /// Asks the loop to exit and waits a while for the thread to end.
        /// </summary>
        public virtual void Stop()
        {
            _exitRequest = true;
            _exitRequestEvent.Set();

            Thread thread = _stateMachineThread;
            if (thread != null && thread != Thread.CurrentThread)
                thread.Join(10000);
        }

        /// <summary>
        /// Asks the loop to exit without waiting for the thread.
        /// </summary>
        public void RequestExit()
        {
            _exitRequest = true;
            _exitRequestEvent.Set();
        }

        /// <summary>
        /// Stops the machine as its owner shuts down: the loop exits and its thread is waited for.
        /// </summary>
        public virtual void ShutDown()
        {
            Stop();
        }

        protected void ThreadStart(object stateMachine)
        {
            // An exception left on this thread would end the whole process; it ends only the loop.
            try
            {
                MainProcessLoop();
            }
            catch (System.Exception e)
            {
                Logging.Logger?.Error(GetType().Name + " loop ended by an exception", e);
            }
        }

        protected virtual void SetThreadName(Thread thread)
        {
            if (thread.Name == null)
                thread.Name = GetType().Name;
        }

        /// <summary>
        /// State ids of a machine that keeps no states of its own.
        /// </summary>
        protected enum ProcessStateIDs
        {
            Uninitialized = 0
        }

        protected abstract void MainProcessLoop();

        protected abstract void GetCurrentStateInner(out int stateId, out string stateDescription);
    }
}
