// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using System;

namespace Java.Nio
{
    public class ByteBuffer : Java.Lang.Object
    {
        private readonly byte[] _buffer;
        private int _position;

        private ByteBuffer(int capacity)
        {
            _buffer = new byte[capacity];
        }

        public static ByteBuffer Allocate(int capacity)
        {
            return new ByteBuffer(capacity);
        }

        /// <summary>
        /// Too little room throws ArgumentException from Array.Copy in this stub, where Java's
        /// ByteBuffer throws BufferOverflowException.
        /// </summary>
        public ByteBuffer Put(byte[] src)
        {
            Array.Copy(src, 0, _buffer, _position, src.Length);
            _position += src.Length;
            return this;
        }

        public ByteBuffer Rewind()
        {
            _position = 0;
            return this;
        }

        public int Remaining()
        {
            return _buffer.Length - _position;
        }

        public ByteBuffer Get(byte[] dst, int offset, int length)
        {
            if (length > Remaining())
            {
                throw new BufferUnderflowException();
            }
            Array.Copy(_buffer, _position, dst, offset, length);
            _position += length;
            return this;
        }
    }
}
