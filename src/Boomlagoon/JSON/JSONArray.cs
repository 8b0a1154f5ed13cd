/*
 * Keeps an ordered list of JSONValue items and turns it back into bracketed, comma-separated text.
 * Parsing goes through JSONObject.Parse after the text is wrapped in an object. The copy
 * constructor puts a new JSONValue, built from each original, into a fresh list. The + operator
 * copies lhs that way, then appends rhs's values as the same instances. Remove logs a bad index
 * through JSONLogger instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;

namespace Boomlagoon.JSON
{
    public class JSONArray : IEnumerable<JSONValue>
    {
        private readonly List<JSONValue> values = new List<JSONValue>();

        public JSONArray()
        {
        }
        
        /// <summary>
        /// The field initializer already made a list; this replaces it before filling it with
        /// copies, so the source array's list is never shared.
        /// </summary>
        public JSONArray(JSONArray array)
        {
            values = new List<JSONValue>();
            
            foreach (JSONValue v in array.values)
                values.Add(new JSONValue(v));
        }

        public void Add(JSONValue value)
        {
            values.Add(value);
        }
        
        public JSONValue this[int index]
        {
            get
            {
                return values[index];
            }

            set
            {
                values[index] = value;
            }
        }

        public int Length
        {
            get
            {
                return values.Count;
            }
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();

            builder.Append('[');
            foreach (JSONValue v in values)
            {
                builder.Append(v.ToString());
                builder.Append(',');
            }

            if (values.Count > 0)
            {
                // Drops the trailing comma; for values 1 and 2 the text "[1,2," becomes "[1,2]",
                // while an empty list stays "[]".
                builder.Remove(builder.Length - 1, 1);
            }

            builder.Append(']');

            return builder.ToString();
        }

        public IEnumerator<JSONValue> GetEnumerator()
        {
            return values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return values.GetEnumerator();
        }

        public static JSONArray Parse(string jsonString)
        {
            // Wrapping "[1,2]" gives {"array":[1,2]}, so the object parser handles the array; a
            // failed parse returns null.
            JSONObject result = JSONObject.Parse("{ \"array\" :" + jsonString + "}");
            return result == null ? null : result.GetValue("array").Array;
        }

        public void Clear()
        {
            values.Clear();
        }

        public void Remove(int index)
        {
            // An out-of-range index leaves the list unchanged and only logs an error.
            if (index >= 0 && index < values.Count)
            {
                values.RemoveAt(index);
            }
            else
            {
                JSONLogger.Error(string.Format("index out of range: {0} (Expected 0 <= index < {1})", index, values.Count));
            }
        }

        public static JSONArray operator+(JSONArray lhs, JSONArray rhs)
        {
            JSONArray result = new JSONArray(lhs);

            foreach (JSONValue value in rhs.values)
            {
                // Values from rhs are added as they are, without going through the JSONValue copy
                // constructor.
                result.Add(value);
            }

            return result;
        }
    }
}
