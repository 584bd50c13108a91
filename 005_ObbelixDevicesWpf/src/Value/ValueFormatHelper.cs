/*
 * An equality helper for optional ValueData. Two nulls are equal and a null never equals a value,
 * while two values defer to the format's Equals.
 */
namespace Obbelix.Devices.Wpf.Value
{
    public static class ValueFormatHelper
    {
        public static bool EqualsNullable(this ValueFormat format, ValueData? a, ValueData? b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }
            bool na = a == null;
            bool nb = b == null;
            if (na != nb)
            {
                return false;
            }
            if (na)
            {
                return true;
            }
            return format.Equals(a.Value, b.Value);
        }
    }
}
