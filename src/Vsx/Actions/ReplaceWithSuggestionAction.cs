using System.Collections.ObjectModel;
using System.Windows.Media;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;

namespace MelnoTec.SpellSharp.Vsx.Actions
{
    /// <summary>
    /// Smart-tag action that replaces the text under a spelling tag with one suggestion; the
    /// suggestion doubles as the menu text.
    /// </summary>
    public class ReplaceWithSuggestionAction : ISmartTagAction
    {
        /// <summary> 
        /// Gets the spelling tag associated with this action.
        /// </summary>
        public SpellingTag SpellingTag { get; private set; }

        /// <summary>
        /// Gets the spell checking result suggestion used by this action to invoke itself.
        /// </summary>
        public string Suggestion { get; private set; }

        #region ISmartTagAction Members

        /// <inheritdoc/>
        public string DisplayText
        {
            get { return Suggestion; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReplaceWithSuggestionAction"/> class using the supplied <see cref="SpellingTag"/> and suggestion.
        /// </summary>
        /// <param name="spellingTag">The <see cref="SpellingTag"/> to associate with this action.</param>
        /// <param name="suggestion">The spell checking result suggestion to invoke.</param>
        public ReplaceWithSuggestionAction(SpellingTag spellingTag, string suggestion)
        {
            // Only the tag is checked; a null suggestion is stored as given.
            if (spellingTag == null)
            {
                throw new System.ArgumentNullException("spellingTag");
            }

            this.SpellingTag = spellingTag;
            this.Suggestion = suggestion;
        }

        /// <inheritdoc/>
        public void Invoke()
        {
            ITrackingSpan trackingSpan = this.SpellingTag.TrackingSpan;
            ITextBuffer buffer = trackingSpan.TextBuffer;

            // The tracking span is mapped onto the current snapshot so the replace hits the word
            // where it now sits, even if the buffer was edited after the tag was made.
            buffer.Replace(trackingSpan.GetSpan(buffer.CurrentSnapshot), this.Suggestion);
        }

        /// <inheritdoc/>
        public System.Collections.ObjectModel.ReadOnlyCollection<SmartTagActionSet> ActionSets
        {
            // Null means this action opens no nested submenu of further actions.
            get { return null; }
        }

        /// <inheritdoc/>
        public ImageSource Icon
        {
            get { return null; }
        }

        /// <inheritdoc/>
        public bool IsEnabled
        {
            get { return true; }
        }

        #endregion
    }
}
