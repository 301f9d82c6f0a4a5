/*
 * Holds one content object behind a lock, raising a version count each time it is replaced and
 * passing the replaced object to an overridable disposal hook. Subclasses override the loaders and
 * tri-state flags, which default to null. Explicit disposal and the finalizer both clear the
 * content.
 */
using System;
using System.Data;
using System.IO;

namespace ZalvaTro.Download.Cache
{
    public abstract class BaseStrategy : IDisposable
    {
        protected readonly object _lock = new object();
        private object _content;
        private int _version;

        public virtual bool? WantStoreOnDisk
        {
            get { return null; }
        }

        public virtual bool? NewVersionDetected
        {
            get { return null; }
        }

        public int Version
        {
            get
            {
                lock (_lock)
                {
                    return _version;
                }
            }
        }

        public virtual object Content
        {
            get
            {
                lock (_lock)
                {
                    return _content;
                }
            }
            set
            {
                object old;
                lock (_lock)
                {
                    // Reference comparison, so assigning the same object neither bumps Version nor
                    // disposes it.
                    if (_content == value) { return; }

                    old = _content;
                    _content = value;
                    
                    _version++;
                }

                // Runs after the lock is released, so a DisposeContent override never executes
                // while holding _lock.
                if (old != null) { DisposeContent(old); }
            }
        }

        public virtual bool HasContent(CachedDocument doc)
        {
            return (Content != null);
        }

        public virtual object LoadFromStream(Stream stream)
        {
            return null;
        }

        public virtual object LoadFromReader(IDataReader reader)
        {
            return null;
        }


        protected virtual void DisposeContent(object content)
        {
        }


        ~BaseStrategy()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Goes through the Content setter, which disposes the current object and increments
            // Version; the finalizer path does this too, since disposing is ignored.
            Content = null;
        }
    }
}
