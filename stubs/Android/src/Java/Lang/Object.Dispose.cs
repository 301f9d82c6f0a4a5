// Stand-in for Java.Lang.Object: the base of the Java-side classes; Dispose releases what the object holds.
using System;

namespace Java.Lang
{
    public partial class Object : IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
