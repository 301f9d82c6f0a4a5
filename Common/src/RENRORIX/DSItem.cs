/*
 * Wraps one object of any type as a data store item, set at construction or later.
 */
using RENRORIX.Contracts;

namespace RENRORIX
{
    public class DSItem : IDSItem
    {
        private volatile object _Payload;

        public object Payload
        {
            get { return _Payload; }
            set { _Payload = value; }
        }

        public DSItem()
        {
        }

        public DSItem(object o)
        {
            Payload = o;
        }
    }
}
