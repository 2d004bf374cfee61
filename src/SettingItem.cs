/*
 * Defines a key/value string pair that compares by value. == and Equals treat two items as equal
 * when both strings match, GetHashCode stays consistent with that, and ToString gives a readable
 * text form. SettingItemMarshaller writes and reads the pair field by field.
 */
namespace Ixvera.IFace.Telemetryalerteri
{
    using System;
    using System.Text;
    using Ixvera.Proglibs.Ipc2;

    public class SettingItem
    {
        /// <summary>
        /// Both strings start empty rather than null, but callers can still assign null, and the
        /// members below allow for that.
        /// </summary>
        public string Key { get; set; } = "";
        public string Value { get; set; } = "";

        public SettingItem() { }

        /// <summary>
        /// Copies both strings, which are immutable, so the copy shares no mutable state with orig;
        /// a null orig throws here.
        /// </summary>
        public SettingItem(SettingItem orig)
        {
            Key = orig.Key;
            Value = orig.Value;
        }

        /// <summary>
        /// Starts from 0 and XORs in the hashes of the non-null strings. Items that are equal under
        /// == have equal strings, and so equal hashes, which keeps dictionary and set lookups
        /// consistent.
        /// </summary>
        public override int GetHashCode()
        {
            int result = 0;
            if (Key != null)
            {
                result ^= Key.GetHashCode();
            }
            if (Value != null)
            {
                result ^= Value.GetHashCode();
            }
            return result;
        }

        public override bool Equals(object obj)
        {
            return (obj is SettingItem) && (this == (SettingItem)obj);
        }

        /// <summary>
        /// Two nulls, or one instance on both sides, are equal, and exactly one null is unequal.
        /// Otherwise both fields must match under ordinal string ==, where two null Keys also count
        /// as equal.
        /// </summary>
        public static bool operator ==(SettingItem lhs, SettingItem rhs)
        {
            bool result = true;

            // See if they are the same instance.
            if (Object.ReferenceEquals(lhs, rhs))
            {
                return true;
            }
            // Because lhs may be null, it's important that comparisons to null
            // use ReferenceEquals.  Use (obj == null) syntax here would result
            // in crashing due to recursively calling this equality operator.
            else if (Object.ReferenceEquals(lhs, null) || Object.ReferenceEquals(rhs, null))
            {
                return false;
            }
            result = result && (lhs.Key == rhs.Key)
                && (lhs.Value == rhs.Value);

            return result;
        }

        public static bool operator !=(SettingItem lhs, SettingItem rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>
        /// Null fields print as 'none'; for example, Key "a" with a null Value gives SettingItem;
        /// key=a; value='none'.
        /// </summary>
        public override string ToString()
        {
            StringBuilder _string_repr = new StringBuilder();
            _string_repr.Append("SettingItem");
            if (Key != null)
            {
                _string_repr.Append("; key=");
                _string_repr.Append(Key.ToString());
            }
            else
            {
                _string_repr.Append("; key='none'");
            }
            if (Value != null)
            {
                _string_repr.Append("; value=");
                _string_repr.Append(Value.ToString());
            }
            else
            {
                _string_repr.Append("; value='none'");
            }
            return _string_repr.ToString();
        }
    }
}
