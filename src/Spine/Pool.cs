/*
 * Reuses objects of T. Obtain pops a freed object or makes a new one. Free stores up to max
 * objects and resets any that implement IPoolable, and Peak records the largest free count seen.
 */
using System;
using System.Collections.Generic;

namespace Spine {
	public class Pool<T> where T : class, new() {
		public readonly int max;
		private readonly Stack<T> freeObjects;

		public Pool (int initialCapacity = 16, int max = int.MaxValue) {
			freeObjects = new Stack<T>(initialCapacity);
			this.max = max;
		}

		public int Count {
			get { return freeObjects.Count; }
		}

		public int Peak { get; private set; }

		public T Obtain () {
			return freeObjects.Count == 0 ? new T() : freeObjects.Pop();
		}

		public void Free (T obj) {
			if (obj == null) throw new ArgumentNullException("obj", "obj cannot be null");
			// Once max objects are stored, further freed objects are dropped but still reset.
			if (freeObjects.Count < max) {
				freeObjects.Push(obj);
				Peak = Math.Max(Peak, freeObjects.Count);
			}
			Reset(obj);
		}

		public void Clear () {
			freeObjects.Clear();
		}

		protected void Reset (T obj) {
			var poolable = obj as IPoolable;
			if (poolable != null) poolable.Reset();
		}

		public interface IPoolable {
			void Reset ();
		}
	}
}
