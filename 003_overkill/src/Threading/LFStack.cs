/*
 * Lock-free stack: Push and Pop swap the head reference with Interlocked.CompareExchange and retry
 * when another thread changed it in between, so no lock is taken.
 */
using System.Threading;

namespace Ixrero.Threading
{
    public class LFStack<T>
    {
        private class Node
        {
            public readonly T value;
            public Node next;

            public Node(ref T toSet)
            {
                value = toSet;
            }
        }

        /// <summary>
        /// Top of the singly linked list; null when empty.
        /// </summary>
        private Node head;
        
        public void Push(T item)
        {
            Node newNode = new Node(ref item);
            do
            {
                // Links to the head as seen now. The exchange succeeds only if head still equals
                // that snapshot; otherwise the loop relinks and retries.
                newNode.next = head;
            }
            while (Interlocked.CompareExchange(ref head, newNode, newNode.next) != newNode.next);
        }

        public bool Pop(out T item)
        {
            Node currentHead;
            do
            {
                currentHead = head;
                // On an empty stack, returns false with item set to default(T).
                if (currentHead == null)
                {
                    item = default(T);
                    return false;
                }
            }
            while (Interlocked.CompareExchange(ref head, currentHead.next, currentHead) != currentHead);

            // The value is read after this thread has unlinked the node.
            item = currentHead.value;
            return true;
        }

        public bool Peek(out T item)
        {
            // A single read of head; the result may already be stale if other threads push or pop.
            Node currentHead = head;

            if (currentHead == null)
            {
                item = default(T);
                return false;
            }
            item = currentHead.value;
            return true;
        }

        public void Clear()
        {
            // Pops until empty. Items pushed concurrently may also be removed or may survive,
            // depending on timing.
            T temp;
            while (this.Pop(out temp)) ;
        }
    }
}
