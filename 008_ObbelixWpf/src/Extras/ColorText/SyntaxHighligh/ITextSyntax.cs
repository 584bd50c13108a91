using System.Windows.Documents;

namespace Obbelix.Wpf.Extras.ColorText.SyntaxHighligh
{
    /// <summary>
    /// One kind of text that <see cref="TextSyntaxFormatter"/> finds in a line and styles.
    /// </summary>
    public interface ITextSyntax
    {
        /// <summary>
        /// Finds the first match in the line at or after start; null when there is none.
        /// </summary>
        TextMatchResponse Match(string line, int start);

        /// <summary>
        /// Styles the range of a match this syntax found.
        /// </summary>
        void Apply(TextMatchResponse response, TextRange range);
    }
}
