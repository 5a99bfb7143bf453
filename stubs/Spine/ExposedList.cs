// Stand-in for the Spine runtime's ExposedList: a growable list whose backing array (Items) callers
// index directly, as src/Spine/PathConstraintSpacingTimeline.cs does.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Spine {
	public class ExposedList<T> : IEnumerable<T> {
		public T[] Items;
		public int Count;

		public ExposedList (int capacity = 4) {
			Items = new T[capacity];
		}

		public void Add (T item) {
			if (Count == Items.Length) Array.Resize(ref Items, Math.Max(4, Items.Length * 2));
			Items[Count++] = item;
		}

		public void Clear () {
			Array.Clear(Items, 0, Count);
			Count = 0;
		}

		public IEnumerator<T> GetEnumerator () {
			for (int i = 0; i < Count; i++)
				yield return Items[i];
		}

		IEnumerator IEnumerable.GetEnumerator () {
			return GetEnumerator();
		}
	}
}
