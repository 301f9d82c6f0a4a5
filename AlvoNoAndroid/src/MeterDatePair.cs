using ContentManager.DataModel.Progressive;
using RENRORIX;
using RENRORIX.Contracts;
using System;
using System.Linq;

namespace AlvoNo
{
    public class MeterDatePair : IDisposable
    {
        private bool disposed;
        private IMCPGameEngine _Engine;
        private bool _JackpotHitPending;
        public MeterUpdate Meter { get; set; }  ///for integration of meter updates

        public DateTime FreshenessDate { get; set; }  ///for time-inspired meter pair removal

        /// <summary>
        /// When true, it indicates that we have received a jackpot hit message from the GCC so we can release to accounting
        /// Otherwise, we should still keep this progressive in the list, but not release to accounting yet until 
        /// the hit is received on the GCC.
        /// </summary>
        public bool JackpotHitPending { get { return _JackpotHitPending; } set { _JackpotHitPending = value; } }

        public MeterDatePair(IMCPGameEngine engine, MeterUpdate meter, DateTime freshnessDate)
        {
            _Engine = engine;
            Meter = meter;
            FreshenessDate = freshnessDate;
            // Meter must be assigned first, because registration reads its Level and Amount.
            AddMeterToDatastore();
        }

        private void AddMeterToDatastore()
        {
            IDataStore dataStore = _Engine.RENRORIXLocalServiceProvider.GetService(typeof(IDataStore)) as IDataStore;
            IDSItem item;
            // An existing entry for this level keeps its old value; only a missing level gets a
            // new item.
            if (!dataStore.GetItem(this.Meter.Level, out item, false))
            {
                // Convert.ToUInt32 throws OverflowException if Amount is negative or above
                // uint.MaxValue.
                item = new DSItem(Convert.ToUInt32(this.Meter.Amount));
                dataStore.AddItem(this.Meter.Level, ref item);
            }
        }



        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                // The finalizer path leaves the data store alone.
                if (disposing)
                {
                    IDataStore dataStore = _Engine.RENRORIXLocalServiceProvider.GetService(typeof(IDataStore)) as IDataStore;
                    IDSItem item;
                    // Removal is keyed by level only, so disposing any pair drops the entry, even
                    // one another pair created.
                    if (dataStore.GetItem(this.Meter.Level, out item, false))
                    {
                        dataStore.RemoveItem(this.Meter.Level);
                    }
                } 
            }

            disposed = true;
        }

        ~MeterDatePair()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
