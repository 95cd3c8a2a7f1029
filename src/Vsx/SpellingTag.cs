/*
 * Error tag for one misspelled word, holding a tracking span over it and the word's text. The
 * tagger calls CreateMappedTagSpanWhenIntersects to map that span into the snapshot being drawn
 * and yield a tag span only where it overlaps the request. Suggestions come from the native spell
 * library on first read, gain a camel-cased form for multi-word entries, and are sorted and
 * cached. FormatDefinition, exported under the same name as ErrorType, gives the squiggle its
 * color.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using System.Windows.Media;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Adornments;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;

using MelnoTec.SpellSharp.Hunspell;


namespace MelnoTec.SpellSharp.Vsx
{
    public class SpellingTag : IErrorTag
    {
        public const String Identifier = "Spelling error";


        #region SpellingErrorTag Implementation


        #region IErrorTag Members

        /// <summary>
        /// The editor finds the squiggle's format by this name, so it must match the Name on
        /// FormatDefinition.
        /// </summary>
        public String       ErrorType { get { return Identifier; } }

        #endregion


        public IServiceProvider     ServiceProvider { get; private set; }

        public ITrackingSpan        TrackingSpan    { get; private set; }

        public String               MisspelledWord  { get; private set; }


        #region ToolTipContent Property

        public Object ToolTipContent
        {
            get
            {
                return String.Format("The spelling of the word '{0}' is not recognized.", MisspelledWord);
            }
        }

        #endregion ToolTipContent Property


        #region Suggestions Property

        /// <summary>
        /// Null until Suggestions is first read; an empty result is cached as an empty list and not
        /// recomputed.
        /// </summary>
        private IEnumerable<String> _Suggestions = null;


        public IEnumerable<String> Suggestions
        {
            get
            {
                if (_Suggestions == null)
                {
                    _Suggestions = CreateSuggestions();
                }


                return _Suggestions;
            }
        }


        private IEnumerable<String> CreateSuggestions()
        {
            List<String> suggestions = new List<String>();


            foreach (String suggestion in Library.DetermineSuggestions(MisspelledWord))
            {
                if (String.IsNullOrWhiteSpace(suggestion))
                {
                    continue;
                }


                String  autoCorrection;


                // For a multi-word suggestion the joined form is listed too, so "spell check"
                // yields both "spellCheck" and "spell check".
                if (CanConcatenateToDotNetIdentifier(suggestion, out autoCorrection))
                {
                    suggestions.Add(autoCorrection);
                }


                suggestions.Add(suggestion);
            }


            // The default string comparer sorts by current culture, so the order of adding above
            // does not show in the result.
            suggestions.Sort();
            return suggestions;
        }


        /// <summary>
        /// Splits on single spaces only; with no space it returns false and a null identifier. The
        /// first piece is kept as is and each later non-empty piece gets an invariant upper-case
        /// first letter, so "a  b" with two spaces becomes "aB".
        /// </summary>
        private Boolean CanConcatenateToDotNetIdentifier(String suggestion, out String identifier)
        {
            String[]    separatedWords  = suggestion.Split(new[] { ' ' });


            if (separatedWords.Length == 1)
            {
                identifier = null;
                return false;
            }


            StringBuilder identifierStringBuilder = new StringBuilder(separatedWords[0]);


            foreach (String separatedWord in separatedWords.Skip(1))
            {
                if (String.IsNullOrWhiteSpace(separatedWord))
                {
                    continue;
                }


                identifierStringBuilder.Append(Char.ToUpperInvariant(separatedWord[0]));

                if (separatedWord.Length > 1)
                {
                    identifierStringBuilder.Append(separatedWord.Substring(1));
                }
            }


            identifier = identifierStringBuilder.ToString();
            return true;
        }

        #endregion Suggestions Property


        #region FormatDefinition Class

        // This class defines the style (color) of the squiggle
        [Export(typeof(EditorFormatDefinition))]
        [UserVisible(true)]
        [Name(Identifier)]
        public class FormatDefinition : EditorFormatDefinition
        {
            public FormatDefinition()
            {
                // Purple foreground for the squiggle; the user cannot change a background for this
                // format.
                ForegroundColor         = Colors.Purple;
                BackgroundCustomizable  = false;

                DisplayName             = SpellingTag.Identifier;
            }
        }

        #endregion FormatDefinition Class


        #region CreateMappedTagSpanWhenIntersects Method

        public ITagSpan<SpellingTag> CreateMappedTagSpanWhenIntersects(NormalizedSnapshotSpanCollection spans)
        {
            if (spans == null)
            {
                throw new ArgumentNullException("spans");
            }

            if (spans.Count == 0)
            {
                return null;
            }


            // All spans in a normalized collection share one snapshot, so the first span's
            // snapshot is used to map the tracking span.
            SnapshotSpan tagSpan = TrackingSpan.GetSpan(spans[0].Snapshot);


            // A span shrunk to zero length, such as after its word was deleted, or one outside
            // every requested span yields no tag.
            if (tagSpan.Length == 0                         ||
                spans.IntersectsWith(new NormalizedSnapshotSpanCollection(tagSpan)) == false)
            {
                return null;
            }


            return new TagSpan<SpellingTag>(tagSpan, this);
        }

        #endregion CreateMappedTagSpanWhenIntersects Method

        #endregion SpellingErrorTag Implementation


        public SpellingTag(IServiceProvider serviceProvider, ITrackingSpan trackingSpan, String misspelledWord)
        {
            if (serviceProvider == null)
            {
                throw new ArgumentNullException("serviceProvider");
            }

            if (trackingSpan == null)
            {
                throw new ArgumentNullException("trackingSpan");
            }

            // An empty word is rejected with ArgumentNullException like a null one.
            if (String.IsNullOrEmpty(misspelledWord))
            {
                throw new ArgumentNullException("misspelledWord");
            }


            ServiceProvider = serviceProvider;
            TrackingSpan    = trackingSpan;
            MisspelledWord  = misspelledWord;
        }
    }
}
