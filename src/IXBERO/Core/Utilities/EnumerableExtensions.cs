/*
 * Provides sequence and list helpers that build new lists with plain loops, so each call
 * enumerates its input immediately. PickRandom and Clone go through the class's own ToList and
 * Select. Dictionary removal collects keys before deleting them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXBERO.Core.Utilities {

	internal static class EnumerableExtensions {
		/// <summary>
		/// An empty sequence gives default(T). UnityEngine.Random.Range with int arguments excludes
		/// its maximum, so the index always falls in 0..Count-1.
		/// </summary>
		public static T PickRandom<T>(this IEnumerable<T> e) {
			var listE = ToList(e);
			return listE.Count == 0 ? default(T) : listE[UnityEngine.Random.Range(0, listE.Count)];
		}

		/// <summary>
		/// Each element's own Clone decides how deep the copy goes.
		/// </summary>
		public static IList<T> Clone<T>(this IList<T> listToClone) where T : ICloneable {
			return Select(listToClone, item => (T)item.Clone()).ToList();
		}


		public static List<T> Where<T>(this IList<T> inputList, Func<T, bool> predicate) {

			List<T> outputList = new List<T>();
			foreach (var item in inputList) {
				if (predicate(item)) {
					outputList.Add(item);
				}
			}
			return outputList;
		}

		private static T CloneItem<T> ( T item ) where T : ICloneable {
			return (T)item.Clone();
		}

		/// <summary>
		/// Keeps duplicates and input order, and removes every element that appears in other.
		/// </summary>
		public static List<T> Except<T>(this IEnumerable<T> input, IEnumerable<T> other) {

			List<T> rest = new List<T>(input);
			rest.RemoveAll(x => other.Contains(x));
			return rest;
		}

		/// <summary>
		/// Keys are gathered in a first pass because removing from a Dictionary while enumerating
		/// it throws.
		/// </summary>
		public static void RemoveAll<Key, Value>(this Dictionary<Key, Value> dict, Func<KeyValuePair<Key, Value>, bool> predicate) {
			var keys = new List<Key>();
			foreach (var item in dict) {
				if (predicate(item)) {
					keys.Add(item.Key);
				}
			}

			foreach (var key in keys) {
				dict.Remove(key);
			}
		}

		public static T MinOrMaxObject<T, U>(this IEnumerable<T> source,
			Func<T, U> selector, bool findMin) where U : IComparable<U> {
			if (source == null) throw new ArgumentNullException("source");
			bool first = true;
			T minOrMaxObj = default(T);
			U currentMinOrMax = default(U);
			foreach (var item in source) {
				if (first) {
					minOrMaxObj = item;
					currentMinOrMax = selector(minOrMaxObj);
					first = false;
				}
				else {
					U value = selector(item);
					// Strict comparison means ties keep the earliest item. For example, with
					// values 3, 1, 1 and findMin set, the first 1 is returned.
					var qualifies = findMin ?  value.CompareTo(currentMinOrMax) < 0 : value.CompareTo(currentMinOrMax) > 0;
					if (qualifies)
					{
						currentMinOrMax = value;
						minOrMaxObj = item;
					}
				}
			}
			// No items were seen, so the sequence was empty.
			if (first) throw new InvalidOperationException("Sequence is empty.");
			return minOrMaxObj;
		}

		public static List<T> ToList<T>(this IEnumerable<T> enumerable) {
			var outputList = new List<T>();
			foreach (var item in enumerable) {
				outputList.Add(item);
			}
			return outputList;
		}

		public static IList<TResult> Select<TSource, TResult>
			(this IList<TSource> source, Func<TSource, TResult> selector) {
			var outList = new List<TResult>();
			foreach (var item in source) {
				outList.Add(selector(item));
			}
			return outList;
		}


		/// <summary>
		/// Returns null when nothing matches instead of throwing, which is why T is restricted to
		/// classes.
		/// </summary>
		public static T First<T>(this IEnumerable<T> source, Predicate<T> predicate) where T : class {
			foreach (var item in source) {
				if (predicate(item)) {
					return item;
				}
			}
			return null;
		}
	}
}
