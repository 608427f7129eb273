using System.Collections.Generic;

/// <summary>
/// A queue that keeps at most Limit items when filled through EnqueueLimit: the oldest items are
/// dropped first.
/// </summary>
public class FixedSizedQueue<T> : Queue<T>
{
	public int Limit { get; set; }

	public void EnqueueLimit(T item)
	{
		Enqueue(item);
		while (Count > Limit)
		{
			Dequeue();
		}
	}
}
