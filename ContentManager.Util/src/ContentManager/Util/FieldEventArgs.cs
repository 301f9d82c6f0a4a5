using System;

namespace ContentManager.Util
{
    /// <summary>
    /// Event data carrying the one value the event is about, such as the name of a changed variable.
    /// </summary>
    public class FieldEventArgs<T> : EventArgs
    {
        public FieldEventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; private set; }
    }
}
