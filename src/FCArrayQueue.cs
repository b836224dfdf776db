using System.Text;
using JsonFx.Json;

/// <summary>
/// A queue kept in a ring array (grown when full) that can also look at and remove the item
/// behind the head. Peek and PeekN give null past the end.
/// </summary>
public class FCArrayQueue<T> where T : class
{
    T[] _items;
    int _head;
    int _count;

    public FCArrayQueue(int capacity)
    {
        Reset(capacity);
    }

    public int Count
    {
        get { return _count; }
    }

    /// <summary>
    /// Empties the queue and starts again with the given capacity.
    /// </summary>
    public void Reset(int capacity)
    {
        _items = new T[capacity > 0 ? capacity : 1];
        _head = 0;
        _count = 0;
    }

    /// <summary>
    /// Adds the items (nulls skipped) behind what is queued, in their order.
    /// </summary>
    public void Restore(T[] items)
    {
        if (items == null)
        {
            return;
        }
        for (int i = 0; i < items.Length; i++)
        {
            if (items[i] != null)
            {
                Enqueue(items[i]);
            }
        }
    }

    public void Enqueue(T item)
    {
        if (_count == _items.Length)
        {
            T[] grown = new T[_items.Length * 2];
            for (int i = 0; i < _count; i++)
            {
                grown[i] = _items[(_head + i) % _items.Length];
            }
            _items = grown;
            _head = 0;
        }
        _items[(_head + _count) % _items.Length] = item;
        _count++;
    }

    public T Dequeue()
    {
        if (_count == 0)
        {
            return null;
        }
        T item = _items[_head];
        _items[_head] = null;
        _head = (_head + 1) % _items.Length;
        _count--;
        return item;
    }

    /// <summary>
    /// Removes and returns the second item, leaving the head in place.
    /// </summary>
    public T Dequeue2()
    {
        if (_count < 2)
        {
            return null;
        }
        int second = (_head + 1) % _items.Length;
        T item = _items[second];
        _items[second] = _items[_head];
        _items[_head] = null;
        _head = second;
        _count--;
        return item;
    }

    public T Peek()
    {
        return PeekN(0);
    }

    public T PeekN(int n)
    {
        if (n < 0 || n >= _count)
        {
            return null;
        }
        return _items[(_head + n) % _items.Length];
    }

    /// <summary>
    /// The queued items, head first, as a JSON array.
    /// </summary>
    public string Serialize()
    {
        return JsonWriter.Serialize(ToArray());
    }

    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();
        sb.Append("count=").Append(_count).Append(" [");
        for (int i = 0; i < _count; i++)
        {
            if (i > 0)
            {
                sb.Append(", ");
            }
            sb.Append(PeekN(i));
        }
        return sb.Append("]").ToString();
    }

    T[] ToArray()
    {
        T[] result = new T[_count];
        for (int i = 0; i < _count; i++)
        {
            result[i] = PeekN(i);
        }
        return result;
    }
}
