using System.Collections.Generic;

namespace IXBERO.Storage {
    /// <summary>
    /// An object that Storage keeps as a dictionary of plain values and restores with its type.
    /// </summary>
    public interface IStorable {
        void FromStorage(IDictionary<string, object> dict);
        IDictionary<string, object> ToStorage();
    }

    /// <summary>
    /// A dictionary of IStorable values that is itself storable.
    /// </summary>
    public class StorableDictionary<T> : Dictionary<string, T>, IStorable where T : IStorable {
        public void FromStorage(IDictionary<string, object> dict) {
            Clear();
            foreach (KeyValuePair<string, object> entry in dict) {
                this[entry.Key] = (T)entry.Value;
            }
        }

        public IDictionary<string, object> ToStorage() {
            var dict = new Dictionary<string, object>(Count);
            foreach (KeyValuePair<string, T> entry in this) {
                dict[entry.Key] = entry.Value;
            }
            return dict;
        }
    }
}
