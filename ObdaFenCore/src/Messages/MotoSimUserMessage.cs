/*
 * Keeps a named, growable list of T together with an optional keyboard key marker. Every list
 * operation forwards to an inner List<T>, and the marker is stored apart from the data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace ObdaFen.Core.Messages
{
	public class MotoSimUserMessage<T> : IList<T>
	{
		private const int MINIMUM_INITIAL_CAPACITY = 1;

		private String mName;
		private List<T> mData;
		private Key? mKeyMarker;

		public string Name
		{
			get { return mName; }
		}

		public bool HasMarker
		{
			// Reports no marker both after construction, which stores Key.None, and after
			// ClearMarker, which stores null.
			get { return mKeyMarker != null && mKeyMarker != Key.None; }
		}

		public Key Marker
		{
			// After ClearMarker this returns Key.Return even though HasMarker is false; right
			// after construction it returns Key.None.
			get { return (Key)(mKeyMarker ?? Key.Return); }
		}

		public MotoSimUserMessage(String name, int initialCapacity = 100)
		{
			mName = name;
			// A zero or negative capacity is raised to 1, so List<T> is never given a negative
			// capacity.
			mData = new List<T>(Math.Max(MINIMUM_INITIAL_CAPACITY,initialCapacity));
			mKeyMarker = Key.None;
		}

		public void SetMarker(Key key)
		{
			mKeyMarker = key;
		}

		public void ClearMarker()
		{
			mKeyMarker = null;
		}

		public int IndexOf(T item)
		{
			return mData.IndexOf(item);
		}

		public void Insert(int index, T item)
		{
			mData.Insert(index, item);
		}

		public void RemoveAt(int index)
		{
			mData.RemoveAt(index);
		}

		public T this[int index]
		{
			get
			{
				return mData[index];
			}
			set
			{
				mData[index] = value;
			}
		}

		public void Add(T item)
		{
			mData.Add(item);
		}

		public void Clear()
		{
			mData.Clear();
		}

		public bool Contains(T item)
		{
			return mData.Contains(item);
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			mData.CopyTo(array, arrayIndex);
		}

		public int Count
		{
			get { return mData.Count; }
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		public bool Remove(T item)
		{
			return mData.Remove(item);
		}

		public IEnumerator<T> GetEnumerator()
		{
			return mData.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return mData.GetEnumerator();
		}
	}
}
