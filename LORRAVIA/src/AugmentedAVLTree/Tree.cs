using System;
using System.Collections;
using System.Collections.Generic;

namespace AugmentedAVLTree
{
    /// <summary>
    /// A list kept as an AVL tree whose nodes also count their subtree, so reading, inserting
    /// and removing at a position take O(log n). Position order is the only order: items are not
    /// compared with each other. IndexOf, Contains and Remove(item) search the list in order.
    /// </summary>
    public class Tree<T> : IList<T>
    {
        /// <summary>
        /// Height counts levels, so a leaf has 1 and an empty subtree 0. Size counts the node and
        /// all its descendants. Update must refresh both from the children whenever a child link
        /// changes.
        /// </summary>
        private sealed class Node
        {
            public T Value;
            public Node Left;
            public Node Right;
            public int Height = 1;
            public int Size = 1;
            public Node(T value) { Value = value; }
        }

        private Node _root;

        public int Count => Size(_root);

        public bool IsReadOnly => false;

        public T this[int index]
        {
            get => NodeAt(index).Value;
            set => NodeAt(index).Value = value;
        }

        public void Add(T item) => Insert(Count, item);

        public void Insert(int index, T item)
        {
            // Index == Count is allowed and appends, which is how Add works.
            if (index < 0 || index > Count) throw new ArgumentOutOfRangeException(nameof(index));
            _root = Insert(_root, index, item);
        }

        public void RemoveAt(int index)
        {
            if (index < 0 || index >= Count) throw new ArgumentOutOfRangeException(nameof(index));
            _root = RemoveAt(_root, index);
        }

        public bool Remove(T item)
        {
            int index = IndexOf(item);
            if (index < 0) return false;
            RemoveAt(index);
            return true;
        }

        public int IndexOf(T item)
        {
            var comparer = EqualityComparer<T>.Default;
            int i = 0;
            foreach (var value in this)
            {
                if (comparer.Equals(value, item)) return i;
                i++;
            }
            return -1;
        }

        public bool Contains(T item) => IndexOf(item) >= 0;

        public void Clear() => _root = null;

        public void CopyTo(T[] array, int arrayIndex)
        {
            foreach (var value in this)
            {
                // The array must have room for Count items from arrayIndex; a shorter one throws
                // from the array write after the earlier items are already copied.
                array[arrayIndex++] = value;
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            // In-order walk with an explicit stack, so items come out in position order and the
            // stack never holds more than the tree's height.
            var stack = new Stack<Node>();
            var node = _root;
            while (stack.Count > 0 || node != null)
            {
                while (node != null)
                {
                    stack.Push(node);
                    node = node.Left;
                }
                node = stack.Pop();
                yield return node.Value;
                node = node.Right;
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private Node NodeAt(int index)
        {
            // Because of this check the descent below always finds the node before it reaches a
            // null child.
            if (index < 0 || index >= Count) throw new ArgumentOutOfRangeException(nameof(index));
            var node = _root;
            while (true)
            {
                int leftSize = Size(node.Left);
                if (index < leftSize)
                {
                    node = node.Left;
                }
                else if (index > leftSize)
                {
                    // Skips the left subtree and this node. Example: leftSize 3 and index 5 give
                    // index 1 in the right subtree.
                    index -= leftSize + 1;
                    node = node.Right;
                }
                else
                {
                    return node;
                }
            }
        }

        private static int Size(Node n) => n?.Size ?? 0;
        private static int Height(Node n) => n?.Height ?? 0;

        private static void Update(Node n)
        {
            n.Height = 1 + Math.Max(Height(n.Left), Height(n.Right));
            n.Size = 1 + Size(n.Left) + Size(n.Right);
        }

        private static Node RotateRight(Node n)
        {
            var l = n.Left;
            n.Left = l.Right;
            l.Right = n;
            Update(n);
            Update(l);
            return l;
        }

        private static Node RotateLeft(Node n)
        {
            var r = n.Right;
            n.Right = r.Left;
            r.Left = n;
            Update(n);
            Update(r);
            return r;
        }

        private static Node Balance(Node n)
        {
            Update(n);
            // Positive means the left side is taller. AVL keeps the difference at -1, 0 or 1 at
            // every node.
            int balance = Height(n.Left) - Height(n.Right);
            if (balance > 1)
            {
                // When the left child leans right, a single right rotation would leave the tree
                // unbalanced, so the child is first rotated left.
                if (Height(n.Left.Left) < Height(n.Left.Right)) n.Left = RotateLeft(n.Left);
                return RotateRight(n);
            }
            if (balance < -1)
            {
                if (Height(n.Right.Right) < Height(n.Right.Left)) n.Right = RotateRight(n.Right);
                return RotateLeft(n);
            }
            return n;
        }

        private static Node Insert(Node n, int index, T item)
        {
            if (n == null) return new Node(item);
            int leftSize = Size(n.Left);
            // Index == leftSize goes left, which places the new item just before this node.
            if (index <= leftSize)
                n.Left = Insert(n.Left, index, item);
            else
                n.Right = Insert(n.Right, index - leftSize - 1, item);
            return Balance(n);
        }

        private static Node RemoveAt(Node n, int index)
        {
            int leftSize = Size(n.Left);
            if (index < leftSize)
            {
                n.Left = RemoveAt(n.Left, index);
            }
            else if (index > leftSize)
            {
                n.Right = RemoveAt(n.Right, index - leftSize - 1);
            }
            else
            {
                // A node with one child is replaced by that child, which is already balanced.
                if (n.Left == null) return n.Right;
                if (n.Right == null) return n.Left;
                // With two children the next item in order takes this node's place. Its value is
                // moved here and its node is removed as position 0 of the right subtree, so a node
                // does not stay with its value.
                var min = n.Right;
                while (min.Left != null) min = min.Left;
                n.Value = min.Value;
                n.Right = RemoveAt(n.Right, 0);
            }
            return Balance(n);
        }
    }
}
