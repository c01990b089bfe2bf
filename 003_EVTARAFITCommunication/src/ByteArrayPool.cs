/*
 * Recycles byte arrays of 1024 bytes or more, with one queue per exact length. Next hands out a
 * queued array or a new one; Release zeroes an array and queues it again. A static lock serializes
 * pool access. Smaller sizes, or a disabled pool, always get new arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVTARA.FIT.Communication
{
	public class ByteArrayPool
	{
		static IDictionary<int, ByteArrayPool> _Pool = new System.Collections.Concurrent.ConcurrentDictionary<int, ByteArrayPool>();
		static bool _IsEnabled = true;
		static object _lock = new object();

		const int MaxQueueSize = 16;
		readonly int _arraySize;
		Queue<byte[]> _queue;
		int _index;

		private ByteArrayPool(int arraySize)
		{
			_arraySize = arraySize;
			_queue = new Queue<byte[]>();
		}

		private byte[] Next()
		{
			if (_queue.Count == 0)
				return new byte[_arraySize];
			return _queue.Dequeue();
		}

		void _Release(byte[] array)
		{
			Array.Clear(array, 0, array.Length);

			// Enqueues only while the queue holds 16 or fewer arrays; other released arrays are
			// left to the garbage collector.
			if (_queue.Count <= MaxQueueSize)
				_queue.Enqueue(array);
		}

		public static bool IsEnabled
		{
			get { return _IsEnabled; }
			set { _IsEnabled = value; }
		}

		public static byte[] Next(int arraySize)
		{
			byte[] buff = null;
			if (arraySize < 1024 || !_IsEnabled)
				return new byte[arraySize];

			lock (_lock)
			{
				ByteArrayPool pool = null;
				if (_Pool.ContainsKey(arraySize))
				{
					pool = _Pool[arraySize];
				}
				else
				{
					pool = new ByteArrayPool(arraySize);
					_Pool.Add(arraySize, pool);
				}

				buff = pool.Next();
			}
			return buff;
		}

		public static void Release(byte[] array)
		{
			if (!_IsEnabled)
				return;

			if (array.Length < 1024)
				return;

			lock (_lock)
			{
				// Only lengths that Next has already made a pool for are taken back. For example,
				// releasing a 2000-byte array before any Next(2000) is ignored.
				if(_Pool.ContainsKey(array.Length))
					_Pool[array.Length]._Release(array);
			}
		}
	}
}
