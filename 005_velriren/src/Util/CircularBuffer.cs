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
            // Capacity must be positive. With zero, PushBack throws DivideByZeroException on the
            // modulo.
            items = new T[capacity];
        }

        public void PushBack(T item)
        {
            // The slot after the newest item is the oldest slot once the buffer is full. Example:
            // capacity 3, pushing 1..4 leaves [4,2,3] with start 1, so enumeration gives 2,3,4.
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
}
