using System.Collections.Concurrent;
using System.Threading;
using CommonAndroid.Component;
using RENRORIX.Engine;

namespace CommonAndroid.Android
{
	/// <summary>
	/// A single shared background thread that runs queued text scalers one at a time, in order.
	/// </summary>
	public class AndroidTextThread : BaseStateMachine
	{
		protected static AndroidTextThread _MainThread;
		protected static bool _ApplicationExiting;
		public static WaitHandle AppExitEvent;

		protected ManualResetEvent _CalculateRequestEvent = new ManualResetEvent(false);
		protected ConcurrentQueue<AndroidTextScaler> _WorkCollection = new ConcurrentQueue<AndroidTextScaler>();

		protected AndroidTextThread()
		{
		}

		static AndroidTextThread()
		{
			// The worker ends when the application announces that it is exiting.
			RENRORIX.Contracts.IMCPSystemEvent exiting;
			RENRORIX.GlobalServicesHelper.GlobalEventSystem.Subscribe("ApplicationExitingEvent", out exiting);
			AppExitEvent = exiting.Event;
		}

		protected static AndroidTextThread GetInstance()
		{
			// No new worker is created once exit has begun, so Add then does nothing.
			if (_MainThread == null && !_ApplicationExiting)
			{
				_MainThread = new AndroidTextThread();

				_MainThread.Start();
			}

			return _MainThread;
		}

		protected override void SetThreadName(Thread thread)
		{
			thread.Priority = ThreadPriority.Highest;
			if (thread.Name == null)
			{
				thread.Name = "TextComponent DrawOffscreen Thread";
				thread.IsBackground = true;
			}
		}

		protected override void GetCurrentStateInner(out int stateId, out string stateDescription)
		{
			stateId = 0;
			stateDescription = "Not implemented";
		}

		protected override void MainProcessLoop()
		{
			// WaitAny returns the lowest signalled index, so an exit signal wins over queued work.
			WaitHandle[] waitHandles = { AppExitEvent, _exitRequestEvent, _CalculateRequestEvent };

			while (!_exitRequest)
			{
				int index = WaitHandle.WaitAny(waitHandles);

				switch (index)
				{
					case 0:
					case 1:
						_ApplicationExiting = true;
						_exitRequest = true;
						break;

					case 2:
						// The event is reset before draining the queue, so an item added while
						// draining sets it again and is not missed.
						_CalculateRequestEvent.Reset();
						ProcessCalculations();
						break;
				}
			}
		}

		private void ProcessCalculations()
		{
			AndroidTextScaler workItem;
			while (_WorkCollection.TryDequeue(out workItem))
			{
				if (workItem != null)
				{
					CalculateText(workItem);
				}
			}
		}

		protected void CalculateText(AndroidTextScaler scaler)
		{
			// Start runs synchronously on this thread, so one slow layout delays all later ones.
			scaler.Start();
		}

		/// <summary>
		/// Add a new item to the static thread.
		/// </summary>
		/// <param name="scaler"></param>
		public static void Add(AndroidTextScaler scaler)
		{
			AndroidTextThread thread = GetInstance();

			if (thread != null)
			{
				thread.AddItem(scaler);
			}
		}

		/// <summary>
		/// Remove an item from the static thread.
		/// </summary>
		/// <param name="scaler"></param>
		public static void Remove(AndroidTextScaler scaler)
		{
			AndroidTextThread thread = GetInstance();
			if (thread != null)
			{
				thread.RemoveItem(scaler);
			}
		}

		/// <summary>
		/// Add a new item to the instance thread.
		/// </summary>
		/// <param name="scaler"></param>
		protected void AddItem(AndroidTextScaler scaler)
		{
			// ReSharper disable once InconsistentlySynchronizedField
			_WorkCollection.Enqueue(scaler);
			
			_CalculateRequestEvent.Set();
		}

		/// <summary>
		/// Remove an item from the Instance thread.
		/// </summary>
		/// <param name="scaler"></param>
		protected void RemoveItem(AndroidTextScaler scaler)
		{
		}
	}
}
