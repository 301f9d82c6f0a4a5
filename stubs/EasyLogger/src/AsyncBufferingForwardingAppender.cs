// Stand-in for Easy.Logger's AsyncBufferingForwardingAppender: events are queued and a background
// thread forwards them, in batches of up to BufferSize, to the attached appenders.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using log4net.Appender;
using log4net.Core;

namespace Easy.Logger
{
    public class AsyncBufferingForwardingAppender : BufferingForwardingAppender
    {
        private readonly BlockingCollection<LoggingEvent> _queue = new BlockingCollection<LoggingEvent>();
        private Thread _worker;

        public override void ActivateOptions()
        {
            base.ActivateOptions();
            _worker = new Thread(Forward) { IsBackground = true, Name = "AsyncBufferingForwarder" };
            _worker.Start();
        }

        protected override void Append(LoggingEvent loggingEvent)
        {
            // The event's volatile data is fixed now, since it is written later on another thread.
            loggingEvent.Fix = Fix;
            if (Lossy && BufferSize > 0 && _queue.Count >= BufferSize)
            {
                return;
            }
            _queue.Add(loggingEvent);
        }

        private void Forward()
        {
            List<LoggingEvent> batch = new List<LoggingEvent>();
            foreach (LoggingEvent loggingEvent in _queue.GetConsumingEnumerable())
            {
                batch.Add(loggingEvent);
                while (batch.Count < System.Math.Max(1, BufferSize) && _queue.TryTake(out LoggingEvent next))
                {
                    batch.Add(next);
                }
                SendBuffer(batch.ToArray());
                batch.Clear();
            }
        }

        protected override void OnClose()
        {
            _queue.CompleteAdding();
            // Close holds the appender's lock, which the worker needs to forward a batch, so the
            // wait gives the lock up while the worker drains the queue.
            System.DateTime giveUp = System.DateTime.UtcNow.AddSeconds(5);
            while (_worker != null && _worker.IsAlive && System.DateTime.UtcNow < giveUp)
            {
                Monitor.Wait(LockObj, 50);
            }
            base.OnClose();
        }
    }
}
