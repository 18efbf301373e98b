/*
 * Read-only list backed by a private array, used for node children. Each constructor copies its
 * input, so later changes to the caller's array or list do not reach the node, and null input
 * yields an empty list.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace System.Expressions {
    public class StaticList<T> : IEnumerable<T> {
        T[] values;

        public StaticList(T[] values) {
            if (values != null) {
                this.values = new T[values.Length];
                Array.Copy(values, this.values, this.values.Length);
            } else {
                this.values = new T[0];
            }
        }

        /// <summary>
        /// A null single value gives an empty list; for value types the null check never succeeds,
        /// so the value is always stored.
        /// </summary>
        public StaticList(T value) {
            if (value != null) {
                this.values = new T[] { value };
            } else {
                this.values = new T[0];
            }
        }

        public StaticList(IEnumerable<T> values) {
            if (values != null) {
                // An existing List<T> is copied straight to an array; any other sequence is first
                // collected into a new list.
                List<T> list = values as List<T>;
                if (list == null) {
                    list = new List<T>(values);
                }
                this.values = list.ToArray();
            } else {
                this.values = new T[0];
            }
        }

        public int Count {
            get { return this.values.Length; }
        }

        /// <summary>
        /// Indexes the array directly, so an index outside 0 to Count-1 throws
        /// IndexOutOfRangeException.
        /// </summary>
        public T this[int index] {
            get { return this.values[index]; }
        }

        public IEnumerator<T> GetEnumerator() {
            return ((IEnumerable<T>)this.values).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return this.values.GetEnumerator();
        }
    }
}
