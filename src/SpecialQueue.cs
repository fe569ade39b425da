/*
 * A first-in, first-out queue on a linked list that can also remove any item, not only the head.
 */
using System.Collections.Generic;

public class SpecialQueue<T>  {
    private LinkedList<T> list = new LinkedList<T>();

    public void Enqueue(T t) {
        list.AddLast(t);
    }

    public T Dequeue () {
        // On an empty queue First is null, so Dequeue and Peek throw.
        T value = list.First.Value;
        list.RemoveFirst();
        return value;

    }

    public T Peek() {
        return list.First.Value;
    }

    public bool Remove(T t) {
        return list.Remove(t);
    }



    public int Count {
        get {
            return list.Count;
        }
    }
}
