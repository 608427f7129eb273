/*
 * Priority queue contract whose Push returns an int that Update accepts.
 */
using UnityEngine;

public interface IPriorityQueue<T>
{
    int Push(T item);
    T Pop();
    T Peek();
    void Update(int i);
}
