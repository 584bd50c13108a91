namespace Obbelix.Helpers
{
    /// <summary>
    /// An enumeration value with its friendly name.
    /// </summary>
    public sealed class EnumPair
    {
        public EnumPair(object value, string name)
        {
            Value = value;
            Name = name;
        }

        public object Value { get; private set; }
        public string Name { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
