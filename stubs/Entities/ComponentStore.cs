// Stand-in storage of Unity.Entities: one array per component type, indexed by entity index, with enabled bits.
// Arrays (not chunks) so that ref access writes straight through.
using System;
using System.Collections.Generic;

namespace Unity.Entities
{
    internal abstract class ComponentStore
    {
        internal readonly Type Type;
        internal readonly bool Enableable;
        internal bool[] Has;
        internal bool[] Enabled;

        protected ComponentStore(Type type, int capacity)
        {
            Type = type;
            Enableable = typeof(IEnableableComponent).IsAssignableFrom(type);
            Has = new bool[capacity];
            Enabled = new bool[capacity];
        }

        internal static ComponentStore Create(Type type, int capacity)
        {
            Type storeType = typeof(IBufferElementData).IsAssignableFrom(type)
                ? typeof(BufferStore<>).MakeGenericType(type)
                : typeof(ComponentStore<>).MakeGenericType(type);
            return (ComponentStore)Activator.CreateInstance(storeType, capacity);
        }

        internal virtual void Resize(int capacity)
        {
            Array.Resize(ref Has, capacity);
            Array.Resize(ref Enabled, capacity);
        }

        internal void Add(int index)
        {
            Has[index] = true;
            Enabled[index] = true;
            Reset(index);
        }

        internal void Remove(int index)
        {
            Has[index] = false;
            Enabled[index] = false;
            Reset(index);
        }

        internal void CopyTo(int from, int to)
        {
            Has[to] = true;
            Enabled[to] = Enabled[from];
            CopyValue(from, to);
        }

        protected abstract void Reset(int index);

        protected abstract void CopyValue(int from, int to);

        internal abstract void SetBoxed(int index, object value);
    }

    internal class ComponentStore<T> : ComponentStore
    {
        internal T[] Data;

        public ComponentStore(int capacity) : this(typeof(T), capacity)
        {
        }

        protected ComponentStore(Type type, int capacity) : base(type, capacity)
        {
            Data = new T[capacity];
        }

        internal override void Resize(int capacity)
        {
            base.Resize(capacity);
            Array.Resize(ref Data, capacity);
        }

        protected override void Reset(int index) => Data[index] = default;

        protected override void CopyValue(int from, int to) => Data[to] = Data[from];

        internal override void SetBoxed(int index, object value) => Data[index] = (T)value;
    }

    // A dynamic buffer per entity; instantiating copies the elements.
    internal sealed class BufferStore<TElement> : ComponentStore<List<TElement>>
    {
        public BufferStore(int capacity) : base(typeof(TElement), capacity)
        {
        }

        protected override void Reset(int index) => Data[index] = Has[index] ? new List<TElement>() : null;

        protected override void CopyValue(int from, int to) => Data[to] = new List<TElement>(Data[from]);
    }
}
