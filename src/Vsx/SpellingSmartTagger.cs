using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;

using MelnoTec.SpellSharp.Vsx.Actions;


namespace MelnoTec.SpellSharp.Vsx
{
    /// <summary>
    /// Offers a smart tag over each misspelled word that the buffer's spelling tagger reports:
    /// one action per suggestion, and one that adds the word to the custom words dictionary.
    /// </summary>
    public class SpellingSmartTagger : ITagger<SmartTag>
        , IDisposable
    {
        private ITagger<SpellingTag> spellingTagger;


        public event EventHandler<SnapshotSpanEventArgs> TagsChanged;


        public SpellingSmartTagger(ITagger<SpellingTag> spellingTagger)
        {
            if (spellingTagger == null)
            {
                throw new ArgumentNullException("spellingTagger");
            }


            this.spellingTagger = spellingTagger;

            // The smart tags change wherever the spelling tags do.
            this.spellingTagger.TagsChanged += SpellingTagsChanged;
        }


        /// <summary>
        /// Releases the view's reference to the buffer's spelling tagger.
        /// </summary>
        public void Dispose()
        {
            this.spellingTagger.TagsChanged -= SpellingTagsChanged;
            ((IDisposable)this.spellingTagger).Dispose();
        }


        private void SpellingTagsChanged(Object sender, SnapshotSpanEventArgs args)
        {
            EventHandler<SnapshotSpanEventArgs> handler = TagsChanged;

            if (handler != null)
            {
                handler(this, args);
            }
        }


        public IEnumerable<ITagSpan<SmartTag>> GetTags(NormalizedSnapshotSpanCollection spans)
        {
            foreach (ITagSpan<SpellingTag> spellingTagSpan in spellingTagger.GetTags(spans))
            {
                SpellingTag spellingTag = spellingTagSpan.Tag;

                List<ISmartTagAction> actions = spellingTag.Suggestions
                                                           .Select(suggestion => (ISmartTagAction)new ReplaceWithSuggestionAction(spellingTag, suggestion))
                                                           .ToList();
                actions.Add(new AddToCustomWordsDictionaryAction(spellingTag));


                SmartTagActionSet[] actionSets = { new SmartTagActionSet(actions.AsReadOnly()) };

                yield return new TagSpan<SmartTag>(spellingTagSpan.Span, new SmartTag(SmartTagType.Factoid, Array.AsReadOnly(actionSets)));
            }
        }


        /// <summary>
        /// Applies to the text content type and every type derived from it.
        /// </summary>
        [Export(typeof(ITaggerProvider))]
        [ContentType("text")]
        [TagType(typeof(SmartTag))]
        public class Provider : ITaggerProvider
        {
            [Import]
            public SVsServiceProvider ServiceProvider { get; set; }


            public ITagger<T> CreateTagger<T>(ITextBuffer buffer)
                where T : ITag
            {
                if (buffer == null)
                {
                    throw new ArgumentNullException("buffer");
                }


                // One smart tagger per view, each over a reference to the one spelling tagger that
                // SpellingTagger.Provider keeps for the buffer.
                return (ITagger<T>)(Object)new SpellingSmartTagger(new SpellingTagger.Provider { ServiceProvider = ServiceProvider }.CreateTagger<SpellingTag>(buffer));
            }
        }
    }
}
