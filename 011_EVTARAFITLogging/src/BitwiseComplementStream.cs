using System;
using System.IO;

namespace EVTARA.FIT.Logging
{
    /// <summary>
    /// A stream that complements all the bytes as they are read or written, which has the
    /// net effect of obscuring (not encrypting) the actual underlying bits of the data.
    /// </summary>
    public class BitwiseComplementStream : Stream
    {
        private Stream _stream;

        /// <summary>
        /// Stream to which we delegate all our work.
        /// </summary>
        /// <param name="sourceStream">The source stream.</param>
        public BitwiseComplementStream(Stream sourceStream)
        {
            if (sourceStream == null)
            { throw new ArgumentNullException("sourceStream"); }

            _stream = sourceStream;
        }

        /// <summary>
        /// Gets or sets the underlying source stream.
        /// </summary>
        /// <value>
        /// The source stream.
        /// </value>
        public Stream SourceStream
        {
            get
            {
                return _stream;
            }
            set
            {
                if (_stream != value)
                {
                    if (value == null)
                    { throw new ArgumentNullException("value"); }

                    _stream = value;
                }
            }
        }

        /// <inheritdoc />
        public override bool CanRead
        {
            get { return _stream.CanRead; }
        }

        /// <inheritdoc />
        public override bool CanSeek
        {
            get { return _stream.CanSeek; }
        }

        /// <inheritdoc />
        public override bool CanWrite
        {
            get { return _stream.CanWrite; }
        }

        /// <inheritdoc />
        public override void Flush()
        {
            _stream.Flush();
        }

        /// <inheritdoc />
        public override long Length
        {
            get { return _stream.Length; }
        }

        /// <inheritdoc />
        public override long Position
        {
            get { return _stream.Position; }
            set { _stream.Position = value; }
        }

        /// <inheritdoc />
        public override int Read(byte[] buffer, int offset, int count)
        {
            var bufferClone = new byte[buffer.Length];

            var result = _stream.Read(bufferClone, offset, count);

            for (int i = 0; i < count; i++)
            {
                buffer[i + offset] = unchecked((byte)~bufferClone[i + offset]);
            }

            return result;
        }

        /// <inheritdoc />
        public override long Seek(long offset, SeekOrigin origin)
        {
            return _stream.Seek(offset, origin);
        }

        /// <inheritdoc />
        public override void SetLength(long value)
        {
            _stream.SetLength(value);
        }

        /// <inheritdoc />
        public override void Write(byte[] buffer, int offset, int count)
        {
            var bufferClone = new byte[buffer.Length];

            for (int i = 0; i < count; i++)
            {
                bufferClone[i + offset] = unchecked((byte)~buffer[i + offset]);
            }

            _stream.Write(bufferClone, offset, count);
        }

        /// <inheritdoc />
        public override void Close()
        {
            _stream.Close();
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            _stream.Dispose();
        }
    }
}
