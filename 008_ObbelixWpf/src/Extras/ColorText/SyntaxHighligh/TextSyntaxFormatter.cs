/*
 * Finds the spans of text that registered syntaxes recognise and applies their formatting to a WPF
 * FlowDocument. GetMathchesByLine asks each syntax for its next match from a position and
 * repeatedly takes the earliest one. It then advances past that match and re-queries syntaxes that
 * have no pending candidate, which yields ordered, non-overlapping matches for one line. Split
 * returns those matches as text pieces per line, while Format maps them onto document ranges,
 * resets every block to the default format and then lets each syntax style its ranges. Changes to
 * the syntax list or the default formatter raise Changed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Documents;

using Obbelix.Helpers;
using Obbelix.Wpf.Helpers;

namespace Obbelix.Wpf.Extras.ColorText.SyntaxHighligh
{
    public delegate void ApplyFormatDelegate(System.Windows.Documents.TextRange range);
    
    public sealed class TextSyntaxFormatter
    {
        #region Constructor

        public TextSyntaxFormatter()
        {
            Syntaxes = new ObservableCollection<ITextSyntax>();
            Syntaxes.CollectionChanged += (s, e) => DoChanged();
            
            // By default, every property is cleared from a block before the syntaxes apply their
            // own formatting.
            this.applyDefaultFormat = (range) => range.ClearAllProperties();
        }

        #endregion

        #region Public Event

        public event Action Changed;

        #endregion

        #region Public Properties

        public ObservableCollection<ITextSyntax> Syntaxes { get; }

        private ApplyFormatDelegate applyDefaultFormat;

        public ApplyFormatDelegate ApplyDefaultFormat
        {
            get { return applyDefaultFormat; }
            set
            {
                if (value == null) throw new ArgumentNullException(nameof(value));
                // Assigning the delegate that is already set does not raise Changed.
                if (applyDefaultFormat == value) return;
                applyDefaultFormat = value;
                
                DoChanged();
            }
        }

        #endregion

        #region Private Methods

        private void DoChanged()
        {
            Changed?.Invoke();
        }

        private List<MatchInfo> GetMathchesByLine(string line)
        {
            var i = 0;
            // Every syntax is first queried from position 0, and a null response, meaning no
            // match, is dropped.
            var responses = Syntaxes.Select(syntax =>
                {
                    var response = syntax.Match(line, i);
                    if (response == null) return null;
                    return new MatchInfo(syntax, response);
                })
                .Where(r => r != null)
                .ToList();
            var result = new List<MatchInfo>();
            while (responses.Count > 0)
            {
                var first = responses.MinBy(p => p.Response.Index);
                result.Add(first);
                var fr = first.Response;
                // Max keeps the scan moving when a match is empty: a match at index 3 with length
                // 0 moves i to 4, and one with length 5 moves it to 8.
                i = fr.Index + Math.Max(fr.Length, 1);
                // Once i passes the end of the line, no syntax can match any further.
                if (i > line.Length) break;

                //remove old
                for (var ir = responses.Count - 1; ir >= 0; ir--)
                {
                    // This also removes the chosen match, because its index is always below i,
                    // along with every candidate that started inside or before the consumed text.
                    if (responses[ir].Response.Index < i)
                    {
                        responses.RemoveAt(ir);
                    }
                }

                // Only syntaxes without a surviving candidate are queried again from i, while
                // surviving candidates are kept because they still start at or after i.
                var newResponses = Syntaxes
                    .Where(ss => responses.Select(r => r.Syntax).All(s => s != ss))
                    .Select(syntax =>
                    {
                        var response = syntax.Match(line, i);
                        if (response == null) return null;
                        return new MatchInfo(syntax, response);
                    })
                    .Where(r => r != null);

                //add new found
                responses.AddRange(newResponses);
            }

            return result;
        }

        #endregion

        #region Public Methods

        public List<SplitInfo> Split(string text)
        {
            var result = new List<SplitInfo>();
            // Match indices are relative to each line, so no match spans a line break.
            var lines = text.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            foreach (var line in lines)
            {
                var infos = GetMathchesByLine(line);
                foreach (var mi in infos)
                {
                    var response = mi.Response;
                    result.Add(new SplitInfo(mi.Syntax, response, line.Substring(response.Index, response.Length)));
                }
            }
            return result;
        }
        
        public void Format(FlowDocument document)
        {
            var matchInfos = new List<MatchInfo>();
            var ranges = new List<TextRange>();
            foreach (var block in document.Blocks)
            {
                // Each block is treated as one line, and its plain text is what gets matched.
                var range = new TextRange(block.ContentStart, block.ContentEnd);
                ranges.Add(range);

                var infos = GetMathchesByLine(range.Text)
                    .Select(m =>
                    {
                        var response = m.Response;
                        // Match offsets are turned into document positions relative to the start
                        // of the block.
                        var textPointer = range.Start.GetTextPositionAtOffset(response.Index);
                        var tpl = textPointer.GetTextPositionAtOffset(response.Length);
                        m.Range = new TextRange(textPointer, tpl);
                        return m;
                    });
                // AddRange enumerates the lazy Select at once, so the ranges are built while this
                // block is current.
                matchInfos.AddRange(infos);
            }


            // Every match range is computed before any formatting is changed, and the default
            // format goes on first so it does not overwrite the syntax styles.
            foreach (var range in ranges)
            {
                ApplyDefaultFormat(range);
            }


            foreach(var mi in matchInfos)
            {
                mi.Syntax.Apply(mi.Response, mi.Range);
            }
        }
        

        #endregion

        /// <summary>
        /// Pairs a syntax with its match response, and both are required to be non-null.
        /// </summary>
        public abstract class Info
        {
            internal protected Info(ITextSyntax syntax, TextMatchResponse response)
            {
                if (syntax == null) throw new ArgumentNullException(nameof(syntax));
                if (response == null) throw new ArgumentNullException(nameof(response));
                Response = response;
                Syntax = syntax;
            }
            
            public ITextSyntax Syntax { get; }
            public TextMatchResponse Response { get; }
        }
        
        public sealed class SplitInfo : Info
        {
            internal SplitInfo(ITextSyntax syntax, TextMatchResponse response, string text) : base(syntax, response)
            {
                if (text == null) throw new ArgumentNullException(nameof(text));
                Text = text;
            }
            
            /// <summary>
            /// The constructor rejects null, but the setter does not check it.
            /// </summary>
            public string Text { get; set; }
        }

        private sealed class MatchInfo : Info
        {
            public MatchInfo(ITextSyntax syntax, TextMatchResponse response) : base(syntax, response)
            {
            }

            /// <summary>
            /// Only Format assigns this, with the span of document text that the match covers.
            /// </summary>
            public TextRange Range { get; set; }
        }
    }
}
