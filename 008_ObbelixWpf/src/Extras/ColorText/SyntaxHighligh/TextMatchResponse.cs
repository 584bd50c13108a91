namespace Obbelix.Wpf.Extras.ColorText.SyntaxHighligh
{
    /// <summary>
    /// Where a match of an <see cref="ITextSyntax"/> lies in a line.
    /// </summary>
    public class TextMatchResponse
    {
        public TextMatchResponse(int index, int length)
        {
            Index = index;
            Length = length;
        }

        public int Index { get; }

        public int Length { get; }
    }
}
