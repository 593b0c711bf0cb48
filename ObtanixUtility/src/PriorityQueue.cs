// Obtanix.Utility: queue ordered by priority number (lower first), first in first out within a priority.
using System.Collections.Generic;

namespace Obtanix.Utility
{
    public class PriorityQueue<T>
    {
        private readonly SortedDictionary<int, Queue<T>> _queues = new SortedDictionary<int, Queue<T>>();
        private int _count;

        public int Count { get { return _count; } }

        public void Enqueue(T item, int priority)
        {
            Queue<T> queue;
            if (!_queues.TryGetValue(priority, out queue))
            {
                queue = new Queue<T>();
                _queues.Add(priority, queue);
            }
            queue.Enqueue(item);
            _count++;
        }

        public T Dequeue()
        {
            if (_count == 0) throw new System.InvalidOperationException("The queue is empty.");
            foreach (KeyValuePair<int, Queue<T>> pair in _queues)
            {
                T item = pair.Value.Dequeue();
                if (pair.Value.Count == 0) _queues.Remove(pair.Key);
                _count--;
                return item;
            }
            throw new System.InvalidOperationException("The queue is empty.");
        }

        public bool Remove(T item)
        {
            var comparer = EqualityComparer<T>.Default;
            foreach (KeyValuePair<int, Queue<T>> pair in _queues)
            {
                bool found = false;
                var kept = new Queue<T>();
                foreach (T queued in pair.Value)
                {
                    if (!found && comparer.Equals(queued, item)) found = true;
                    else kept.Enqueue(queued);
                }
                if (!found) continue;
                if (kept.Count == 0) _queues.Remove(pair.Key);
                else _queues[pair.Key] = kept;
                _count--;
                return true;
            }
            return false;
        }
    }
}
