namespace Obbelix.Helpers
{
    /// <summary>
    /// Index range [Left, Right): Right is not included.
    /// </summary>
    public sealed class IntRange
    {
        public IntRange(int left, int right)
        {
            Left = left;
            Right = right;
        }

        public int Left { get; private set; }
        public int Right { get; private set; }
        public int Size => Right - Left;
    }
}
