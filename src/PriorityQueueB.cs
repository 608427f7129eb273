using System.Collections.Generic;

/// <summary>
/// A binary min-heap ordered by the given comparer: the smallest item is at index 0. Push and the
/// indexer's set return or keep heap order; Update(i) moves item i up or down after its key
/// changed.
/// </summary>
public class PriorityQueueB<T> : IPriorityQueue<T>
{
	protected List<T> InnerList = new List<T>();
	protected IComparer<T> mComparer;

	public PriorityQueueB(IComparer<T> comparer)
	{
		mComparer = comparer;
	}

	protected void SwitchElements(int i, int j)
	{
		T h = InnerList[i];
		InnerList[i] = InnerList[j];
		InnerList[j] = h;
	}

	protected int OnCompare(int i, int j)
	{
		return mComparer.Compare(InnerList[i], InnerList[j]);
	}

	/// <summary>
	/// Adds the item and sifts it up. Returns the index where it came to rest.
	/// </summary>
	public int Push(T item)
	{
		int p = InnerList.Count;
		InnerList.Add(item);
		while (p > 0)
		{
			int parent = (p - 1) / 2;
			if (OnCompare(p, parent) < 0)
			{
				SwitchElements(p, parent);
				p = parent;
			}
			else
			{
				break;
			}
		}
		return p;
	}

	/// <summary>
	/// Removes and returns the smallest item. The last item takes its place and sifts down.
	/// </summary>
	public T Pop()
	{
		T result = InnerList[0];
		int last = InnerList.Count - 1;
		InnerList[0] = InnerList[last];
		InnerList.RemoveAt(last);
		SiftDown(0);
		return result;
	}

	/// <summary>
	/// Restores heap order after the item at index i changed: it moves up if it became smaller
	/// than its parent, otherwise down.
	/// </summary>
	public void Update(int i)
	{
		int p = i;
		while (p > 0)
		{
			int parent = (p - 1) / 2;
			if (OnCompare(p, parent) < 0)
			{
				SwitchElements(p, parent);
				p = parent;
			}
			else
			{
				break;
			}
		}
		if (p < i)
		{
			return;
		}
		SiftDown(p);
	}

	private void SiftDown(int p)
	{
		while (true)
		{
			int pn = p;
			int p1 = 2 * p + 1;
			int p2 = 2 * p + 2;
			if (InnerList.Count > p1 && OnCompare(p, p1) > 0)
			{
				p = p1;
			}
			if (InnerList.Count > p2 && OnCompare(p, p2) > 0)
			{
				p = p2;
			}
			if (p == pn)
			{
				break;
			}
			SwitchElements(p, pn);
		}
	}

	/// <summary>
	/// The smallest item without removing it, or default(T) when the queue is empty.
	/// </summary>
	public T Peek()
	{
		if (InnerList.Count > 0)
		{
			return InnerList[0];
		}
		return default(T);
	}

	public void Clear()
	{
		InnerList.Clear();
	}

	public int Count
	{
		get { return InnerList.Count; }
	}

	/// <summary>
	/// Items in heap order (not sorted). Setting an item re-places it in the heap.
	/// </summary>
	public T this[int index]
	{
		get { return InnerList[index]; }
		set
		{
			InnerList[index] = value;
			Update(index);
		}
	}
}
