using System.Collections;
using System.Collections.Generic;

namespace VelriRen.Util
{
    /// <summary>
    /// Fixed size ring buffer: when full, a new item overwrites the oldest.
    /// Enumerates from the oldest to the newest item.
    /// </summary>
    public class CircularBuffer<T> : IEnumerable<T>
    {
        private readonly T[] items;
        private int start;
        private int count;

        public int Count => count;

        public CircularBuffer(int capacity)
        {
            items = new T[capacity];
        }

        public void PushBack(T item)
        {
            items[(start + count) % items.Length] = item;
            if (count < items.Length)
                count++;
            else
                start = (start + 1) % items.Length;
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < count; i++)
                yield return items[(start + i) % items.Length];
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Maps service status flags (1 on, 2 ok, 4 error, 8 needs user, 16 working)
    /// to a category: 0 off, 1 error (red), 2 pending (yellow), 3 ok (green).
    /// </summary>
    public static class ServiceStatus
    {
        public static int StatusCatFromFlags(byte flags)
        {
            if ((flags & 1) == 0)
                return 0;
            if ((flags & 4) != 0)
                return 1;
            if ((flags & 2) != 0)
                return 3;
            return 2;
        }
    }
}
