/*
 * Helpers for non-generic collections: they pair key and value lists into a dictionary, compare
 * lists as sets, and copy enumerables into List<object>, optionally dropping nulls or filtering by
 * type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.modules.utils
{
	public class CollectionUtils
	{
		public CollectionUtils()
		{
		}

		/// <summary>
		/// Pairs items up to the shorter list's count. A pair whose key is null or already present
		/// makes Add throw, which is logged and the pair skipped; for example, keys [a, b, a] with
		/// values [1, 2, 3, 4] give {a: 1, b: 2}.
		/// </summary>
		public static Dictionary<System.Object,System.Object> CreateMap(IList keyList, IList valueList)
		{
			Dictionary<System.Object,System.Object> map = new Dictionary<System.Object,System.Object>();

			for (int i = 0; i < Math.Min(keyList.Count,(valueList.Count)); i++)
			{
				try
				{
					map.Add(keyList[i], valueList[i]);
				}
				catch(Exception ex)
				{
					Debug.LogException(ex);
				}
			}
			return map;
		}

		/// <summary>
		/// Only distinct elements are compared, so order and duplicates are ignored: [1, 1, 2]
		/// equals [2, 1].
		/// </summary>
		public static bool IsEquals(IList first, IList second)
		{
			HashSet<System.Object> set1 = new HashSet<System.Object>();
				
			for (int i = 0; i < first.Count; i++ )
			{
				set1.Add(first[i]);
			}
			
			HashSet<System.Object> set2 = new HashSet<System.Object>();
			
			for (int i = 0; i < second.Count; i++ )
			{
				set2.Add(second[i]);
			}

			return set1.SetEquals(set2);
		}

		//It returns copy otf original list!
		public static List<System.Object> ToList(IEnumerable sourceDataEnumerable)
		{
			// Null elements are skipped, so the copy can be shorter than the source.
			List<System.Object> copy = new List<System.Object>();
			foreach(System.Object element in sourceDataEnumerable)
			{
				if (element != null)
				{
					copy.Add(element);
				}
			}
			return copy;
		}

		public static List<System.Object> ToList(IEnumerable sourceDataEnumerable, Type objectType)
		{
			List<System.Object> copy = new List<System.Object>();
			foreach(System.Object element in sourceDataEnumerable)
			{
				if (element != null)
				{
					// Keeps elements whose runtime type is objectType or derives from or
					// implements it.
					if(objectType.IsAssignableFrom(element.GetType()))
					copy.Add(element);
				}
			}
			return copy;
		}
		
		/// <summary>
		/// The first element is inspected; if it is a value type the sequence is copied with
		/// ToListValues, otherwise null is returned.
		/// </summary>
		public static List<System.Object> ToList(System.Object sourceDataEnumerable)
		{
			
			IEnumerable sorce = sourceDataEnumerable as IEnumerable;
			if(sorce == null)
			{
			   return null;
			}
			
			IEnumerator enumerator = sorce.GetEnumerator();
			// Only the first element is peeked. An empty sequence or a null first element returns
			// null, and ToListValues enumerates the source again with a new enumerator.
			var element = enumerator.MoveNext() ? enumerator.Current : null;
			if(element != null)
			{
				if(element.GetType().IsValueType)
				{
					//enumursble with Values
					return ToListValues(sorce);
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// Unlike ToList, nulls are kept; a null source returns null.
		/// </summary>
		public static List<System.Object> ToListValues(IEnumerable sourceDataEnumerable)
		{
			if(sourceDataEnumerable != null)
			{
				List<System.Object> copy = new List<System.Object>();
				foreach (System.Object element in sourceDataEnumerable)
				{
					copy.Add(element);
				}
				return copy;
			}
			return null;
		}
			
	}
}
