/*
 * Maps each element of a sequence through a same-type converter into a new list. Order is kept,
 * the input is enumerated once, and the input is left unchanged.
 */
using System;
using System.Collections.Generic;

namespace IXBERO.Core.Utilities {

	public static class DotNetWorkarounds {

		public static List<T> UtilConvertAll <T>( IEnumerable<T> input, Converter<T, T> converter) {
			List<T> newList = new List<T>();
			foreach (T instance in input) {
				newList.Add(converter.Invoke(instance));
			}
			return newList;
		}
	}
}
