// Stand-in for Java.Nio.ByteBuffer, IntBuffer and ByteOrder: a direct (unmanaged) byte buffer with position and
// limit, readable as bytes or as ints.
using System;
using System.Runtime.InteropServices;

namespace Java.Nio
{
    public partial class ByteOrder : Java.Lang.Object
    {
        private static readonly ByteOrder Native = new ByteOrder();

        public static ByteOrder NativeOrder()
        {
            return Native;
        }
    }

    public abstract partial class Buffer : Java.Lang.Object
    {
        public int Position { get; protected set; }
        public int Limit { get; protected set; }
        public int Capacity { get; protected set; }

        public int Remaining()
        {
            return Limit - Position;
        }
    }

    public partial class ByteBuffer : Buffer
    {
        private IntPtr _Address;

        private ByteBuffer(int capacity)
        {
            // AllocHGlobal does not clear the memory; Java's allocateDirect gives zeroed bytes.
            _Address = Marshal.AllocHGlobal(capacity);
            Capacity = capacity;
            Limit = capacity;
        }

        ~ByteBuffer()
        {
            Dispose(false);
        }

        public static ByteBuffer AllocateDirect(int capacity)
        {
            return new ByteBuffer(capacity);
        }

        /// <summary>Only the machine's own order is used, so the order is kept as it is.</summary>
        public ByteBuffer Order(ByteOrder order)
        {
            return this;
        }

        public IntPtr GetDirectBufferAddress()
        {
            return _Address;
        }

        public ByteBuffer Get(byte[] dst, int offset, int length)
        {
            // Underflow throws InvalidOperationException here, and in IntBuffer.Get too; Java
            // throws BufferUnderflowException.
            if (length > Remaining())
                throw new InvalidOperationException("Buffer underflow");
            Marshal.Copy(_Address + Position, dst, offset, length);
            Position += length;
            return this;
        }

        public ByteBuffer Flip()
        {
            Limit = Position;
            Position = 0;
            return this;
        }

        /// <summary>An int view of the bytes between position and limit.</summary>
        public IntBuffer AsIntBuffer()
        {
            return new IntBuffer(this, _Address + Position, Remaining() / 4);
        }

        protected override void Dispose(bool disposing)
        {
            if (_Address != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_Address);
                _Address = IntPtr.Zero;
            }
            base.Dispose(disposing);
        }
    }

    public partial class IntBuffer : Buffer
    {
        private readonly ByteBuffer _Owner;
        private readonly IntPtr _Address;

        internal IntBuffer(ByteBuffer owner, IntPtr address, int capacity)
        {
            _Owner = owner;
            _Address = address;
            Capacity = capacity;
            Limit = capacity;
        }

        public IntBuffer Get(int[] dst)
        {
            if (dst.Length > Remaining())
                throw new InvalidOperationException("Buffer underflow");
            Marshal.Copy(_Address + Position * 4, dst, 0, dst.Length);
            Position += dst.Length;
            GC.KeepAlive(_Owner);
            return this;
        }
    }
}
