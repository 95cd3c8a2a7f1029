/*
 * Tests that compose the spelling extension's tagger providers through MEF and drive its taggers,
 * tags, smart-tag actions and custom-words dictionary against the host's text buffers. They use a
 * Dte rooted at a fresh temporary solution folder and a ServiceProvider wrapping it. xUnit builds
 * one instance per test, so each test gets its own folder, created in the constructor and deleted
 * recursively in Dispose, and CustomWords.txt files never carry over. Tags are made on the current
 * snapshot and the buffer is then edited, checking that their tracking spans follow the word.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Threading;
using MelnoTec.SpellSharp.InputProcessing;
using MelnoTec.SpellSharp.Vsx;
using MelnoTec.SpellSharp.Vsx.Actions;
using Microsoft.VisualStudio.Language.Intellisense;
using SVsServiceProvider = Microsoft.VisualStudio.Shell.SVsServiceProvider;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Tagging;
using VisualStudioHost;
using Xunit;

namespace MelnoTec.SpellSharp.Tests
{
    /// <summary>
    /// The extension's editor parts, joined as Visual Studio joins them, on the host's stand-ins.
    /// No test pumps the WPF dispatcher, so no spelling check runs in the background here.
    /// </summary>
    public class VsxTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, a folder name unique to this test
        /// instance.
        /// </summary>
        private readonly string solutionFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly Dte dte;
        private readonly ServiceProvider serviceProvider;

        public VsxTests()
        {
            Directory.CreateDirectory(solutionFolder);
            dte = new Dte(solutionFolder);
            serviceProvider = new ServiceProvider(dte);
        }

        public void Dispose()
        {
            Directory.Delete(solutionFolder, true);
        }

        /// <summary>
        /// IndexOf finds the first ordinal occurrence, so only that one is tagged, and the word
        /// must occur in the text or the Span gets a start of -1. EdgeExclusive keeps text inserted
        /// at the word's edges out of the span.
        /// </summary>
        private SpellingTag Tag(TextBuffer buffer, string word)
        {
            var snapshot = buffer.CurrentSnapshot;
            var span = new Span(snapshot.GetText().IndexOf(word, StringComparison.Ordinal), word.Length);
            return new SpellingTag(serviceProvider, snapshot.CreateTrackingSpan(span, SpanTrackingMode.EdgeExclusive), word);
        }

        /// <summary>
        /// Wraps one span in the collection type that GetTags and CreateMappedTagSpanWhenIntersects
        /// take.
        /// </summary>
        private static NormalizedSnapshotSpanCollection Spans(ITextSnapshot snapshot, int start, int length)
        {
            return new NormalizedSnapshotSpanCollection(new SnapshotSpan(snapshot, start, length));
        }

        [Fact]
        public void HostComposesBothTaggerProvidersForTextBuffers()
        {
            // The catalog holds only the two providers, and the service provider is added under
            // the SVsServiceProvider contract so their imports are filled from it.
            var container = new CompositionContainer(new TypeCatalog(typeof(SpellingTagger.Provider), typeof(SpellingSmartTagger.Provider)));
            container.ComposeExportedValue<SVsServiceProvider>(serviceProvider);

            var exports = container.GetExports<ITaggerProvider, IDictionary<string, object>>().ToList();

            // Exports come back in catalog order, so exports[0] is the SpellingTagger provider and
            // exports[1] the smart one, as the casts below rely on.
            Assert.Equal(new[] { typeof(SpellingTag), typeof(SmartTag) }, exports.SelectMany(export => (Type[])export.Metadata["TagTypes"]));
            Assert.All(exports, export => Assert.Equal(new[] { "text" }, export.Metadata["ContentTypes"]));
            Assert.Same(serviceProvider, ((SpellingTagger.Provider)exports[0].Value).ServiceProvider);
            Assert.Same(serviceProvider, ((SpellingSmartTagger.Provider)exports[1].Value).ServiceProvider);
        }

        [Fact]
        public void ProviderKeepsOneSpellingTaggerPerBufferAndNeedsAServiceProvider()
        {
            var provider = new SpellingTagger.Provider { ServiceProvider = serviceProvider };
            var buffer = new TextBuffer(new ContentType("plaintext"), "Helo wrld");
            var otherBuffer = new TextBuffer(new ContentType("plaintext"), "");

            var tagger = provider.CreateTagger<SpellingTag>(buffer);
            var otherTagger = provider.CreateTagger<SpellingTag>(otherBuffer);

            Assert.Same(tagger, provider.CreateTagger<SpellingTag>(buffer));
            Assert.NotSame(tagger, otherTagger);
            // A provider whose ServiceProvider was never set throws when asked for a tagger.
            Assert.Throws<InvalidOperationException>(() => new SpellingTagger.Provider().CreateTagger<SpellingTag>(buffer));
            // Each of the two views over the buffer disposes the tagger it was handed; the other
            // view's tagger keeps working, and a view opened after both gets a new one.
            ((IDisposable)tagger).Dispose();
            Assert.Same(buffer, ((SpellingTagger)tagger).Buffer);
            ((IDisposable)tagger).Dispose();
            // Only the second Dispose clears Buffer, so disposal counts both CreateTagger calls
            // made for this buffer.
            Assert.Null(((SpellingTagger)tagger).Buffer);
            var laterTagger = provider.CreateTagger<SpellingTag>(buffer);
            Assert.NotSame(tagger, laterTagger);
            ((IDisposable)laterTagger).Dispose();
            ((IDisposable)otherTagger).Dispose();
        }

        [Theory]
        [InlineData("plaintext", ProcessorType.Text)]
        [InlineData("SQL", ProcessorType.TSql)]
        [InlineData("CSharp", ProcessorType.CSharp)]
        [InlineData("XML", ProcessorType.Unknown)]
        public void PicksTheProcessorFromTheContentType(string contentType, ProcessorType processorType)
        {
            // The tagger is built directly, skipping the provider, and disposed by the using
            // block; an XML buffer maps to Unknown.
            using (var tagger = new SpellingTagger(new TextBuffer(new ContentType(contentType), ""), serviceProvider))
            {
                Assert.Equal(processorType, tagger.DetermineProcessorType());
            }
        }

        [Fact]
        public void TagDescribesTheWordAndSortsItsSuggestionsWithJoinedDotNetNames()
        {
            // In a C# buffer the flagged "getvalue" gets both a spaced split and a camel-case join
            // among its suggestions.
            var tag = Tag(new TextBuffer(new ContentType("CSharp"), "int getvalue;"), "getvalue");

            var suggestions = tag.Suggestions.ToList();

            Assert.Equal("The spelling of the word 'getvalue' is not recognized.", tag.ToolTipContent);
            Assert.Contains("get value", suggestions);
            Assert.Contains("getValue", suggestions);
            // The list must already be in current-culture order, not just contain the right words.
            Assert.Equal(suggestions.OrderBy(suggestion => suggestion, StringComparer.CurrentCulture), suggestions);
        }

        [Fact]
        public void TagIsMappedOntoTheRequestedSpansThatItIntersects()
        {
            // "wrld" starts at 5; inserting "Oh " moves it to 8..12 in "Oh Helo wrld agin".
            var buffer = new TextBuffer(new ContentType("plaintext"), "Helo wrld agin");
            var tag = Tag(buffer, "wrld");
            buffer.Insert(0, "Oh ");

            // The requested span 0..10 overlaps 8..12, and the whole word comes back, not a
            // clipped part.
            var mapped = tag.CreateMappedTagSpanWhenIntersects(Spans(buffer.CurrentSnapshot, 0, 10));

            Assert.Equal("wrld", mapped.Span.GetText());
            Assert.Same(tag, mapped.Tag);
            // 13..17 covers "agin" only, so the tag does not intersect and null is returned.
            Assert.Null(tag.CreateMappedTagSpanWhenIntersects(Spans(buffer.CurrentSnapshot, 13, 4)));

            // Removing "wrld " at 8 collapses the tracking span to empty, so even a whole-buffer
            // request yields null.
            buffer.Replace(new Span(8, 5), "");

            Assert.Null(tag.CreateMappedTagSpanWhenIntersects(Spans(buffer.CurrentSnapshot, 0, buffer.CurrentSnapshot.Length)));
        }

        [Fact]
        public void ReplaceActionReplacesTheWordWhereItStandsNow()
        {
            var buffer = new TextBuffer(new ContentType("plaintext"), "Helo wrld");
            // The action is made before the insert, so Invoke must use the tracked span, now at 8,
            // not the original 5.
            var action = new ReplaceWithSuggestionAction(Tag(buffer, "wrld"), "world");
            buffer.Insert(0, "Oh ");

            action.Invoke();

            Assert.Equal("Oh Helo world", buffer.CurrentSnapshot.GetText());
        }

        [Fact]
        public void AddActionKeepsASortedCustomWordsFileInTheSolutionItemsAndTheWatcherReloadsIt()
        {
            var buffer = new TextBuffer(new ContentType("plaintext"), "wrld abcx WRLD");
            var file = Path.Combine(solutionFolder, "CustomWords.txt");
            var changes = 0;
            // The count goes through Interlocked and is read with Volatile.Read, keeping it right
            // if the handler runs on another thread.
            EventHandler onChanged = (sender, args) => Interlocked.Increment(ref changes);
            CustomWordsDictionary.Changed += onChanged;
            try
            {
                new AddToCustomWordsDictionaryAction(Tag(buffer, "wrld")).Invoke();
                // The first add creates the file in the solution folder with one line.
                Assert.Equal(new[] { "wrld" }, File.ReadAllLines(file));

                new AddToCustomWordsDictionaryAction(Tag(buffer, "abcx")).Invoke();
                new AddToCustomWordsDictionaryAction(Tag(buffer, "WRLD")).Invoke();
                // Adding "WRLD" after "wrld" leaves one line, so duplicates match without regard
                // to case, and the words are kept sorted.
                Assert.Equal(new[] { "abcx", "wrld" }, File.ReadAllLines(file));

                // The host's Dte is reached through dynamic to read the solution the action
                // changed.
                dynamic solution = ((dynamic)dte).Solution;
                var folderNames = new List<string>();
                foreach (dynamic folder in solution.Projects)
                {
                    folderNames.Add(folder.Name);
                }
                // The file went into a solution folder named "Solution items", the only project in
                // the solution.
                Assert.Equal(new[] { "Solution items" }, folderNames);
                // Index (short)1 of the found item gives the full path of the file that was
                // written.
                Assert.Equal(file, solution.FindProjectItem("CustomWords.txt")[(short)1]);

                // Waits up to ten seconds for the file watcher to reload; "ABCX" matching shows
                // lookups ignore case.
                Assert.True(SpinWait.SpinUntil(() => CustomWordsDictionary.IsCustomWord("ABCX"), TimeSpan.FromSeconds(10)));
                Assert.True(CustomWordsDictionary.IsCustomWord("Wrld"));
                Assert.True(Volatile.Read(ref changes) > 0);
            }
            finally
            {
                CustomWordsDictionary.Changed -= onChanged;
            }
        }

        [Fact]
        public void AddWordRewritesAFileThatHeldAWordTwiceWithNothingLeftOver()
        {
            var file = Path.Combine(solutionFolder, "CustomWords.txt");
            // One word in three casings, as the file might hold after hand edits.
            File.WriteAllLines(file, new[] { "Zyxw", "zyxw", "ZYXW" });

            CustomWordsDictionary.AddWord(serviceProvider, "abcx");

            // The casings collapse to the first, "Zyxw", and "abcx" comes before it, so the sort
            // is not by ordinal char codes, where 'Z' (90) precedes 'a' (97).
            Assert.Equal(new[] { "abcx", "Zyxw" }, File.ReadAllLines(file));
        }

        [Fact]
        public void InitializeLoadsTheWordsOfTheSolutionsCustomWordsFile()
        {
            var file = Path.Combine(solutionFolder, "CustomWords.txt");
            File.WriteAllLines(file, new[] { "Frobnicatr", "quxly" });

            // Initialize gets a fresh Dte made with the file as well as the folder, and loads the
            // words at once with no wait.
            CustomWordsDictionary.Initialize(new ServiceProvider(new Dte(solutionFolder, file)));

            Assert.True(CustomWordsDictionary.IsCustomWord("frobnicatr"));
            Assert.True(CustomWordsDictionary.IsCustomWord("QUXLY"));
        }

        /// <summary>
        /// Hands the smart tagger real spelling tags, as SpellingTagger would once its check has
        /// run on the dispatcher.
        /// </summary>
        private class PublishedSpellingTags : ITagger<SpellingTag>
        {
            private readonly SpellingTag[] tags;

            public PublishedSpellingTags(params SpellingTag[] tags)
            {
                this.tags = tags;
            }

            public event EventHandler<SnapshotSpanEventArgs> TagsChanged;

            public IEnumerable<ITagSpan<SpellingTag>> GetTags(NormalizedSnapshotSpanCollection spans)
            {
                // Mirrors a real tagger: each tag is mapped onto the request and the ones that do
                // not intersect are dropped.
                return tags.Select(tag => tag.CreateMappedTagSpanWhenIntersects(spans)).Where(tagSpan => tagSpan != null);
            }

            public void Publish(SnapshotSpan span)
            {
                // Raises TagsChanged so the test sees the smart tagger forward it; a handler must
                // be attached before this is called.
                TagsChanged(this, new SnapshotSpanEventArgs(span));
            }
        }

        [Fact]
        public void SmartTaggerOffersEachSuggestionAndTheDictionaryForAFlaggedWord()
        {
            var buffer = new TextBuffer(new ContentType("plaintext"), "Helo wrld");
            var tag = Tag(buffer, "wrld");
            var spellingTags = new PublishedSpellingTags(Tag(buffer, "Helo"), tag);
            // The smart tagger reads flagged words only through the ITagger<SpellingTag> it is
            // given.
            var smartTagger = new SpellingSmartTagger(spellingTags);
            var changedSpans = new List<SnapshotSpan>();
            smartTagger.TagsChanged += (sender, args) => changedSpans.Add(args.Span);

            // 6..9 lies inside "wrld" (5..9) and misses "Helo" (0..4), so exactly one smart tag
            // comes back.
            var smartTag = smartTagger.GetTags(Spans(buffer.CurrentSnapshot, 6, 3)).Single();
            var actions = smartTag.Tag.ActionSets.SelectMany(actionSet => actionSet.Actions).ToList();

            Assert.Equal("wrld", smartTag.Span.GetText());
            // One action per suggestion in the tag's own order, then the dictionary action last.
            Assert.Equal(tag.Suggestions.Concat(new[] { "Add 'wrld' to custom words dictionary." }), actions.Select(action => action.DisplayText));
            Assert.All(actions.Take(actions.Count - 1), action => Assert.IsType<ReplaceWithSuggestionAction>(action));
            Assert.IsType<AddToCustomWordsDictionaryAction>(actions.Last());

            var published = new SnapshotSpan(buffer.CurrentSnapshot, 0, 9);
            spellingTags.Publish(published);
            // The span from the spelling tags is forwarded unchanged and only once.
            Assert.Equal(new[] { published }, changedSpans);
        }

        [Fact]
        public void SmartTaggersOfTheViewsOverABufferShareItsSpellingTaggerUntilTheLastIsDisposed()
        {
            var provider = new SpellingSmartTagger.Provider { ServiceProvider = serviceProvider };
            var buffer = new TextBuffer(new ContentType("CSharp"), "class Helo { }");

            var smartTagger = provider.CreateTagger<SmartTag>(buffer);
            var otherViewsSmartTagger = provider.CreateTagger<SmartTag>(buffer);
            // The smart tagger provider keeps the SpellingTagger in the buffer's properties under
            // its type, where both smart taggers find the same one.
            var spellingTagger = buffer.Properties.GetProperty<SpellingTagger>(typeof(SpellingTagger));

            ((IDisposable)smartTagger).Dispose();
            Assert.Same(buffer, spellingTagger.Buffer);
            ((IDisposable)otherViewsSmartTagger).Dispose();
            // The shared spelling tagger lets go of the buffer only after the second smart tagger
            // is disposed.
            Assert.Null(spellingTagger.Buffer);
        }
    }
}
