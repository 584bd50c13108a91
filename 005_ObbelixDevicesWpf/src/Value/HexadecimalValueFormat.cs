namespace Obbelix.Devices.Wpf.Value
{
    /// <summary>
    /// Unsigned format that writes the value with the "X" specifier in uppercase hex and reads it
    /// back as hex.
    /// </summary>
    public class HexadecimalValueFormat : UnsignedValueFormat
    {
        public static readonly ValueFormat Default = new HexadecimalValueFormat();
        public static readonly ValueFormat Rank8 = new HexadecimalValueFormat(8);
        public HexadecimalValueFormat(int? integerRank = default(int?), ValueRange range = null) : base(integerRank, range, "X") { }
    }
}
