/*
 * Holds amounts of several named currencies as one value: CurrencyValue pairs a name with a
 * decimal, and Currencies keeps a list of those pairs sorted by name, with one entry per name.
 * Arithmetic operators, Round and MissingCurrencies leave their inputs as they are; they build a
 * new list and wrap it in a new Currencies. Equality and hashing skip zero amounts, and == and !=
 * treat null like an empty bundle, so null, new Currencies() and a bundle of only zeros all
 * compare equal. Amounts persist two ways: Unity serializes the name and a culture-invariant
 * string, and IStorable maps names to boxed decimals.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

using IXBERO.Storage;

namespace LanvoRix
{
    [Serializable]
    public class CurrencyValue
    {
        /// <summary>
        /// Parameterless construction leaves value at -1, so Value parses stringValue on first read
        /// instead of using the decimal field, which Unity does not serialize.
        /// </summary>
        public CurrencyValue()
        {
            value = -1;
        }

        public CurrencyValue(string currency, decimal value)
        {
            this.currency = currency;
            this.value = value;
            // The invariant culture keeps the stored text parseable on any machine; for example,
            // 1.5 stays "1.5" rather than becoming "1,5".
            stringValue = value.ToString(CultureInfo.InvariantCulture);
        }

        public string Currency
        {
            get { return currency; }
        }

        public decimal Value
        {
            get
            {
                // -1 marks a value not yet loaded; a real amount of -1 also enters here but
                // re-parses its own stringValue to the same number.
                if (value == -1)
                {
                    // An entry with no stored text reads as 0, and "0" is written back so later
                    // reads agree.
                    if (string.IsNullOrEmpty(stringValue))
                    {
                        value = 0.0m;
                        stringValue = value.ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        value = decimal.Parse(stringValue, CultureInfo.InvariantCulture);
                    }
                }

                return value;
            }
        }

        /// <summary>
        /// Scales by 10^precision, rounds to a whole number, then scales back; for example, 2.345
        /// with Floor and precision 2 becomes 234.5, then 234, then 2.34. Precision 0 or below
        /// rounds to whole units. Math.Round on decimal rounds halves to even, so Nearest turns 2.5
        /// into 2 and 3.5 into 4.
        /// </summary>
        public CurrencyValue Round(Currencies.RoundingMethod method, int precision)
        {
            decimal toRound = Value;
            decimal divideBy = 1.0m;
            if (precision > 0)
            {
                for (int i = 0; i < precision; ++i)
                {
                    divideBy *= 10.0m;
                }

                toRound *= divideBy;
            }

            switch (method)
            {
                case Currencies.RoundingMethod.Nearest: toRound = Math.Round(toRound); break;
                case Currencies.RoundingMethod.Floor: toRound = Math.Floor(toRound); break;
                case Currencies.RoundingMethod.Ceiling: toRound = Math.Ceiling(toRound); break;
            }

            if (precision > 0)
            {
                toRound /= divideBy;
            }

            // A new value is returned and this one is left as it is.
            return new CurrencyValue(currency, toRound);
        }

        [UnityEngine.SerializeField] private string currency;
        [UnityEngine.SerializeField] private string stringValue;
        private decimal value;
        private int hash;

        public override int GetHashCode()
        {
            // Caches the hash of the name and amount, so 1.0 and 1 hash alike as Equals has them;
            // zero means not yet computed.
            if (hash == 0)
            {
                hash = (Currency == null ? 0 : Currency.GetHashCode()) ^ Value.GetHashCode();
            }

            return hash;
        }

        public override string ToString()
        {
            return string.Format("{0}:{1}", Currency, Value);
        }

        public override bool Equals(object obj)
        {
            return obj is CurrencyValue && object.Equals(((CurrencyValue)obj).Currency, Currency) && ((CurrencyValue)obj).Value == Value;
        }
    }


    [Serializable]
    public class Currencies : IStorable
    {
        public enum RoundingMethod
        {
            Nearest,
            Floor,
            Ceiling,
        }

        /// <summary>
        /// Shared instance with no entries, returned by Zero and NonNull.
        /// </summary>
        private static Currencies zero = new Currencies();
        /// <summary>
        /// Kept sorted by currency name, with one entry per name; Equals compares entries position
        /// by position and depends on this order.
        /// </summary>
        [UnityEngine.SerializeField] private List<CurrencyValue> values = new List<CurrencyValue>();
        /// <summary>
        /// Cached hash, where zero means not computed; SetValue and FromStorage reset it.
        /// </summary>
        private int hash;

        public Currencies()
        {
        }

        /// <summary>
        /// Goes through SetValue, so the copy gets its own list and its own entries.
        /// </summary>
        public Currencies(Currencies copyFrom)
        {
            foreach (CurrencyValue cv in copyFrom.values)
            {
                SetValue(cv.Currency, cv.Value);
            }
        }

        public Currencies(string currency, decimal value)
        {
            if (currency == null) throw new ArgumentException("Currency can't be null.", "currency");
            SetValue(currency, value);
        }

        /// <summary>
        /// Takes name and amount pairs in turn, as in ("gold", 5m, "gems", 2m); a null array gives
        /// an empty bundle. Amounts must be boxed decimals, so an int or double literal fails the
        /// type check and throws. A repeated name keeps its last amount.
        /// </summary>
        public Currencies(params object[] currencyValues)
        {
            if (currencyValues != null)
            {
                if (currencyValues.Length % 2 != 0) throw new ArgumentException("Expected an even number of arguments.", "currencyValues");

                for (int i = 0; i < currencyValues.Length / 2; ++i)
                {
                    if (!(currencyValues[i * 2] is string)) throw new ArgumentException("Expected argument " + (i * 2 + 1) + " to be a string.", "currencyValues");
                    if (!(currencyValues[i * 2 + 1] is decimal)) throw new ArgumentException("Expected argument " + (i * 2 + 2) + " to be a decimal.", "currencyValues");
                    SetValue((string)currencyValues[i * 2], (decimal)currencyValues[i * 2 + 1]);
                }
            }
        }

        /// <summary>
        /// Adopts the given list without copying or sorting it, so callers pass a fresh list that
        /// is already in name order.
        /// </summary>
        private Currencies(List<CurrencyValue> values)
        {
            if (values != null)
            {
                this.values = values;
            }
        }

        public static Currencies Zero { get { return zero; } }

        /// <summary>
        /// Maps null to the shared empty Zero so callers can use the result without null checks.
        /// </summary>
        public static Currencies NonNull(Currencies c)
        {
            return ReferenceEquals(c, null) ? zero : c;
        }

        /// <summary>
        /// A currency that is absent, or a null name, reads as 0.
        /// </summary>
        public decimal GetValue(string currency)
        {
            int index = IndexOfCurrency(currency);
            if (index < 0) return 0.0m;
            return values[index].Value;
        }

        /// <summary>
        /// Also true when entries exist but every amount is zero, not only when the list has no
        /// entries.
        /// </summary>
        public bool IsEmpty()
        {
            foreach (CurrencyValue cv in values)
            {
                if (cv.Value != 0.0m) return false;
            }

            return true;
        }

        public bool Contains(string currency)
        {
            return IndexOfCurrency(currency) >= 0;
        }

        public bool ContainsPositive(string currency)
        {
            int index = IndexOfCurrency(currency);
            if (index < 0) return false;
            return values[index].Value > 0.0m;
        }

        /// <summary>
        /// Requires the currency to be present with an amount that, once cast to float, is not
        /// approximately zero, so very small amounts count as absent.
        /// </summary>
        public bool ContainsApproximate(string currency)
        {
            int index = IndexOfCurrency(currency);
            if (index < 0) return false;
            return !UnityEngine.Mathf.Approximately((float)GetValue(currency), 0.0f);
        }

        /// <summary>
        /// Gives how much of each currency in c this bundle lacks; with gold 5 here and gold 8,
        /// gems 1 in c, the result is gold 3, gems 1. Currencies where this bundle has enough are
        /// left out, and entries come in c's order, which is already sorted.
        /// </summary>
        public Currencies MissingCurrencies(Currencies c)
        {
            List<CurrencyValue> values = new List<CurrencyValue>();
            foreach (CurrencyValue cv in c.values)
            {
                decimal diff = GetValue(cv.Currency) - cv.Value;
                if (diff < 0.0m)
                {
                    CurrencyValue v = new CurrencyValue(cv.Currency, -diff);
                    values.Add(v);
                }
            }

            return new Currencies(values);
        }

        public Currencies Round()
        {
            return Round(RoundingMethod.Nearest, 0);
        }

        public Currencies Round(RoundingMethod method)
        {
            return Round(method, 0);
        }

        public Currencies Round(int precision)
        {
            return Round(RoundingMethod.Nearest, precision);
        }

        /// <summary>
        /// Rounds each entry separately; entries keep their order, so the result stays sorted.
        /// </summary>
        public Currencies Round(RoundingMethod method, int precision)
        {
            List<CurrencyValue> rounded = new List<CurrencyValue>();
            foreach (CurrencyValue cv in values)
            {
                rounded.Add(cv.Round(method, precision));
            }

            return new Currencies(rounded);
        }

        /// <summary>
        /// Names match exactly and case-sensitively through a linear scan of the list.
        /// </summary>
        private int IndexOfCurrency(string currency)
        {
            if (currency == null) return -1;

            for (int i = 0; i < values.Count; ++i)
            {
                if (currency.Equals(values[i].Currency))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Inserts new currencies in sorted position (string.Compare, culture-sensitive)
        /// and replaces existing ones; a null name is ignored. The cached hash is reset because the
        /// contents changed.
        /// </summary>
        private void SetValue(string currency, decimal value)
        {
            int index = IndexOfCurrency(currency);
            if (index < 0)
            {
                if (currency != null)
                {
                    index = 0;
                    // Walks past every name that sorts at or before the new one; adding "b" to
                    // ["a", "c"] stops at index 1. An equal name can't reach here because
                    // IndexOfCurrency found none.
                    while (index < values.Count && string.Compare(currency, values[index].Currency) >= 0)
                    {
                        index++;
                    }

                    values.Insert(index, new CurrencyValue(currency, value));
                }
            }
            else
            {
                values[index] = new CurrencyValue(currency, value);
            }
            hash = 0;
        }

        void IStorable.FromStorage(IDictionary<string, object> dict)
        {
            // Loaded entries go in sorted like any other, and each value must box a decimal or the
            // cast throws.
            values.Clear();
            hash = 0;
            foreach (var entry in dict)
            {
                SetValue(entry.Key, (decimal)entry.Value);
            }
        }

        /// <summary>
        /// Entries with zero amounts are stored too; the dictionary's order doesn't matter because
        /// FromStorage sorts again.
        /// </summary>
        IDictionary<string, object> IStorable.ToStorage()
        {
            var dict = new Dictionary<string, object>(values.Count);
            foreach (var pair in values)
            {
                dict[pair.Currency] = pair.Value;
            }

            return dict;
        }

        /// <summary>
        /// Combines entries in list order; because lists are sorted, equal bundles combine the same
        /// entries in the same order.
        /// </summary>
        public override int GetHashCode()
        {
            if (hash == 0)
            {
                // Built from the amounts as Equals sees them: zero amounts left out, and 1.0 and 1
                // alike.
                foreach (CurrencyValue val in values)
                {
                    if (val.Value != 0.0m) hash = hash * 31 + val.GetHashCode();
                }
            }

            return hash;
        }

        /// <summary>
        /// Prints entries in sorted order, such as {gems:2,gold:5}, zero amounts included.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("{");
            int i = 0;
            foreach (CurrencyValue val in values)
            {
                if (i > 0) builder.Append(",");
                builder.Append(val.ToString());
                i++;
            }
            builder.Append("}");
            return builder.ToString();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Currencies)) return false;

            // Copies, so that leaving out the zero amounts below changes neither bundle.
            List<CurrencyValue> l1 = values == null ? new List<CurrencyValue>() : new List<CurrencyValue>(values);
            List<CurrencyValue> l2 = ((Currencies)obj).values == null ? new List<CurrencyValue>() : new List<CurrencyValue>(((Currencies)obj).values);

            // The index advances only when nothing is removed, so runs of consecutive zeros are
            // all caught.
            for (int i = 0; i < l1.Count;)
            {
                if (l1[i].Value == 0.0m)
                {
                    l1.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }

            for (int i = 0; i < l2.Count;)
            {
                if (l2[i].Value == 0.0m)
                {
                    l2.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }

            // With zeros dropped, the sorted order lets the two lists be compared by position.
            if (l1.Count != l2.Count) return false;
            for (int i = 0; i < l1.Count; ++i)
            {
                if (!object.Equals(l1[i].Currency, l2[i].Currency) || l1[i].Value != l2[i].Value) return false;
            }

            return true;
        }

        /// <summary>
        /// A null side equals any bundle whose amounts are all zero, matching Equals, which ignores
        /// zeros.
        /// </summary>
        public static bool operator ==(Currencies c1, Currencies c2)
        {
            if (ReferenceEquals(c1, c2)) return true;
            if (ReferenceEquals(c1, null)) return c2.IsEmpty();
            if (ReferenceEquals(c2, null)) return c1.IsEmpty();
            return object.Equals(c1, c2);
        }

        public static bool operator !=(Currencies c1, Currencies c2)
        {
            if (ReferenceEquals(c1, c2)) return false;
            if (ReferenceEquals(c1, null)) return !c2.IsEmpty();
            if (ReferenceEquals(c2, null)) return !c1.IsEmpty();
            return !object.Equals(c1, c2);
        }

        /// <summary>
        /// Null stays null; otherwise every amount is negated into a new bundle.
        /// </summary>
        public static Currencies operator -(Currencies c)
        {
            if (ReferenceEquals(c, null)) return null;

            List<CurrencyValue> values = new List<CurrencyValue>();
            foreach (CurrencyValue cv in c.values)
            {
                CurrencyValue v = new CurrencyValue(cv.Currency, -cv.Value);
                values.Add(v);
            }

            return new Currencies(values);
        }

        /// <summary>
        /// A null side returns the other operand itself rather than a copy, and null plus null is
        /// null.
        /// </summary>
        public static Currencies operator +(Currencies c1, Currencies c2)
        {
            if (ReferenceEquals(c1, null))
            {
                if (ReferenceEquals(c2, null)) return null;
                return c2;
            }
            else if (ReferenceEquals(c2, null))
            {
                return c1;
            }

            // The copy holds the same entry objects as c1, but SetValue replaces entries rather
            // than changing them, so c1 is unchanged; c only lends SetValue and GetValue to this
            // list. {gold:5} + {gems:2, gold:1} gives {gems:2, gold:6}, with gems inserted in
            // order.
            List<CurrencyValue> values = new List<CurrencyValue>(c1.values);
            Currencies c = new Currencies(values);
            foreach (CurrencyValue cv in c2.values)
            {
                c.SetValue(cv.Currency, c.GetValue(cv.Currency) + cv.Value);
            }

            // Wraps the same list again, so the returned bundle's hash cache starts empty.
            return new Currencies(values);
        }

        /// <summary>
        /// Null minus c2 yields -c2, and c1 minus null returns c1 itself.
        /// </summary>
        public static Currencies operator -(Currencies c1, Currencies c2)
        {
            if (ReferenceEquals(c1, null))
            {
                if (ReferenceEquals(c2, null)) return null;
                return -c2;
            }
            else if (ReferenceEquals(c2, null))
            {
                return c1;
            }

            // Uses the same copy-then-SetValue scheme as +; a currency only in c2 comes out
            // negative, so {gold:5} - {gems:2} gives {gems:-2, gold:5}.
            List<CurrencyValue> values = new List<CurrencyValue>(c1.values);
            Currencies c = new Currencies(values);
            foreach (CurrencyValue cv in c2.values)
            {
                c.SetValue(cv.Currency, c.GetValue(cv.Currency) - cv.Value);
            }

            return new Currencies(values);
        }

        /// <summary>
        /// Scales every amount; multiplying by zero keeps the names with zero amounts, which Equals
        /// and IsEmpty treat as empty.
        /// </summary>
        public static Currencies operator *(Currencies c, decimal m)
        {
            if (ReferenceEquals(c, null)) return null;

            List<CurrencyValue> values = new List<CurrencyValue>();
            foreach (CurrencyValue cv in c.values)
            {
                CurrencyValue v = new CurrencyValue(cv.Currency, cv.Value * m);
                values.Add(v);
            }

            return new Currencies(values);
        }

        public static Currencies operator *(decimal m, Currencies c)
        {
            return c * m;
        }

        /// <summary>
        /// A divisor of zero throws DivideByZeroException as soon as any entry exists; with no
        /// entries, nothing is divided.
        /// </summary>
        public static Currencies operator /(Currencies c, decimal d)
        {
            if (ReferenceEquals(c, null)) return null;

            List<CurrencyValue> values = new List<CurrencyValue>();
            foreach (CurrencyValue cv in c.values)
            {
                CurrencyValue v = new CurrencyValue(cv.Currency, cv.Value / d);
                values.Add(v);
            }

            return new Currencies(values);
        }
    }
}
