// Stand-in for Unity.Collections: native containers backed by managed arrays and lists (jobs run at once,
// so "dispose after the job" disposes at once).
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Jobs;

namespace Unity.Collections
{
    public enum Allocator
    {
        Invalid,
        None,
        Temp,
        TempJob,
        Persistent,
    }

    /// <summary>
    /// These are markers only. Nothing here checks writes to a ReadOnly field, whereas Unity's job
    /// safety checks report such writes in the editor.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class ReadOnlyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class WriteOnlyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class NativeDisableParallelForRestrictionAttribute : Attribute
    {
    }

    public struct NativeArray<T> : IDisposable, IEnumerable<T> where T : struct
    {
        internal T[] Items;

        /// <summary>
        /// The allocator is ignored, and the items live in a managed array that the garbage
        /// collector reclaims. Unity allocates native memory with the given allocator.
        /// </summary>
        public NativeArray(int length, Allocator allocator)
        {
            Items = new T[length];
        }

        internal NativeArray(T[] items)
        {
            Items = items;
        }

        public int Length => Items?.Length ?? 0;

        public bool IsCreated => Items != null;

        public T this[int index]
        {
            get => Items[index];
            set => Items[index] = value;
        }

        public T[] ToArray() => (T[])Items.Clone();

        public void Dispose()
        {
            Items = null;
        }

        public JobHandle Dispose(JobHandle dependency)
        {
            Items = null;
            return dependency;
        }

        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)Items).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public struct NativeList<T> : IDisposable where T : struct
    {
        private List<T> _items;

        public NativeList(int initialCapacity, Allocator allocator)
        {
            _items = new List<T>(initialCapacity);
        }

        public int Length => _items.Count;

        public T this[int index]
        {
            get => _items[index];
            set => _items[index] = value;
        }

        public void Add(in T value) => _items.Add(value);

        public void Clear() => _items.Clear();

        public void Dispose()
        {
            _items = null;
        }
    }

    // A single value shared by every copy (jobs hold it by value).
    public struct NativeReference<T> : IDisposable where T : struct
    {
        private sealed class Box
        {
            internal T Value;
        }

        private Box _box;

        public NativeReference(T value, Allocator allocator)
        {
            _box = new Box { Value = value };
        }

        public T Value
        {
            get => _box.Value;
            set => _box.Value = value;
        }

        public bool IsCreated => _box != null;

        public void Dispose()
        {
            _box = null;
        }

        public JobHandle Dispose(JobHandle dependency)
        {
            _box = null;
            return dependency;
        }
    }

    public struct NativeParallelMultiHashMapIterator<TKey> where TKey : struct
    {
        internal object Values;
        internal int Index;
    }

    public struct NativeParallelMultiHashMap<TKey, TValue> : IDisposable where TKey : struct, IEquatable<TKey> where TValue : struct
    {
        private Dictionary<TKey, List<TValue>> _buckets;

        public NativeParallelMultiHashMap(int capacity, Allocator allocator)
        {
            _buckets = new Dictionary<TKey, List<TValue>>(capacity);
        }

        public bool IsCreated => _buckets != null;

        public void Add(TKey key, TValue value)
        {
            if (!_buckets.TryGetValue(key, out List<TValue> values))
            {
                values = new List<TValue>();
                _buckets.Add(key, values);
            }

            values.Add(value);
        }

        public bool TryGetFirstValue(TKey key, out TValue item, out NativeParallelMultiHashMapIterator<TKey> it)
        {
            _buckets.TryGetValue(key, out List<TValue> values);
            it = new NativeParallelMultiHashMapIterator<TKey> { Values = values, Index = 0 };
            return TryGetNextValue(out item, ref it);
        }

        public bool TryGetNextValue(out TValue item, ref NativeParallelMultiHashMapIterator<TKey> it)
        {
            if (it.Values is List<TValue> values && it.Index < values.Count)
            {
                item = values[it.Index++];
                return true;
            }

            item = default;
            return false;
        }

        public void Dispose()
        {
            _buckets = null;
        }

        public JobHandle Dispose(JobHandle dependency)
        {
            _buckets = null;
            return dependency;
        }
    }

    // A small list of at most 128 bytes of items, kept by value.
    public struct FixedList128Bytes<T> : IEnumerable<T> where T : unmanaged
    {
        private T[] _items;
        private int _length;

        public int Length => _length;

        public int Capacity => 126 / System.Runtime.CompilerServices.Unsafe.SizeOf<T>();

        public T this[int index] => _items[index];

        public void Add(in T item)
        {
            if (_length >= Capacity)
            {
                throw new IndexOutOfRangeException($"FixedList128Bytes is full ({Capacity} items).");
            }

            var grown = new T[_length + 1];
            if (_items != null)
            {
                Array.Copy(_items, grown, _length);
            }

            grown[_length++] = item;
            _items = grown;
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < _length; i++)
            {
                yield return _items[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public struct SortJob<T, U> where T : struct where U : IComparer<T>
    {
        internal NativeArray<T> Array;
        internal U Comparer;

        public JobHandle Schedule(JobHandle inputDeps = default)
        {
            System.Array.Sort(Array.Items, Comparer);
            return inputDeps;
        }
    }

    public static class NativeSortExtension
    {
        public static SortJob<T, U> SortJob<T, U>(this NativeArray<T> array, U comparer) where T : struct where U : IComparer<T>
        {
            return new SortJob<T, U> { Array = array, Comparer = comparer };
        }
    }
}
