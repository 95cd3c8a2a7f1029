using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;
using System.Windows.Threading;
using System.IO;

using MelnoTec.SpellSharp.Hunspell;

using ProcessorType = MelnoTec.SpellSharp.InputProcessing.ProcessorType;
using ProcessorFactory = MelnoTec.SpellSharp.InputProcessing.ProcessorFactory;
using DocumentToken = MelnoTec.SpellSharp.InputProcessing.DocumentToken;
using DocumentReader = MelnoTec.SpellSharp.InputProcessing.DocumentReader;


namespace MelnoTec.SpellSharp.Vsx
{
    /// <summary>
    /// Tags one buffer's misspellings. A check runs on a thread-pool thread once edits pause for
    /// 500 ms, and the finished list is swapped in on the UI dispatcher.
    /// </summary>
    public class SpellingTagger : ITagger<SpellingTag>
        , IDisposable
    {
        /// <summary>
        /// Replaced as a whole and never modified after publication, so GetTags can enumerate it
        /// without locking.
        /// </summary>
        private volatile List<SpellingTag>  volatileSpellingTags;
        private Dispatcher                  dispatcher;
        private DispatcherTimer             timer;
        /// <summary>
        /// 1 while a check is queued or running, 0 otherwise; keeps checks from overlapping.
        /// </summary>
        private Int32                       isExecutingSpellingChecker;
        /// <summary>
        /// How many views the provider has handed this tagger to. Each view disposes it once, and
        /// only the last Dispose tears it down.
        /// </summary>
        private Int32                       referenceCount;


        public ITextBuffer Buffer { get; private set; }

        public IServiceProvider ServiceProvider { get; private set; }


        #region TagsChanged Event

        private EventHandler<SnapshotSpanEventArgs> tagsChanged = null;


        /// <summary>
        /// Lock-free add: retries the combine until no other thread replaced the delegate in
        /// between.
        /// </summary>
        public event EventHandler<SnapshotSpanEventArgs> TagsChanged
        {
            add
            {
                EventHandler<SnapshotSpanEventArgs> current = tagsChanged;
                EventHandler<SnapshotSpanEventArgs> original;


                do
                {
                    original = current;
                    EventHandler<SnapshotSpanEventArgs> desired = (EventHandler<SnapshotSpanEventArgs>)Delegate.Combine(original, value);
                    current = Interlocked.CompareExchange(ref tagsChanged, desired, original);
                }
                while (!Object.ReferenceEquals(current, original));
            }


            remove
            {
                EventHandler<SnapshotSpanEventArgs> current = tagsChanged;
                EventHandler<SnapshotSpanEventArgs> original;


                do
                {
                    original = current;
                    EventHandler<SnapshotSpanEventArgs> desired = (EventHandler<SnapshotSpanEventArgs>)Delegate.Remove(original, value);
                    current = Interlocked.CompareExchange(ref tagsChanged, desired, original);
                }
                while (!Object.ReferenceEquals(current, original));
            }
        }


        protected void RaiseTagsChangedEvent(SnapshotSpan snapshotSpan)
        {
            // Local copy, so a concurrent removal cannot null the field between the check and the
            // call.
            EventHandler<SnapshotSpanEventArgs> handler = tagsChanged;

            if (handler != null)
            {
                handler(this, new SnapshotSpanEventArgs(snapshotSpan));
            }
        }

        #endregion TagsChanged Event


        public SpellingTagger(ITextBuffer buffer, IServiceProvider serviceProvider)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            if (serviceProvider == null)
            {
                throw new ArgumentNullException("serviceProvider");
            }


            Buffer = buffer;
            ServiceProvider = serviceProvider;

            volatileSpellingTags = new List<SpellingTag>();

            // Captured on the constructing thread; the timer ticks and tag publication both run on
            // it.
            dispatcher = Dispatcher.CurrentDispatcher;


            Buffer.Changed += Delayed_QueueExecutionOfSpellingChecker;
            Buffer.ContentTypeChanged += Delayed_QueueExecutionOfSpellingChecker;
            CustomWordsDictionary.Changed += Delayed_QueueExecutionOfSpellingChecker;


            // Subscribed before Initialize, so a change raised while the list loads still restarts
            // the delay.
            CustomWordsDictionary.Initialize(ServiceProvider);

            // Schedules the first check for the text already in the buffer.
            Delayed_QueueExecutionOfSpellingChecker();
        }


        public void Dispose()
        {
            // Buffer is null only after the last Dispose, so later calls do nothing.
            if (Buffer != null && Interlocked.Decrement(ref referenceCount) <= 0)
            {
                timer.Tick -= QueueExecutionOfSpellingChecker;
                timer.Stop();


                Buffer.Changed                  -= Delayed_QueueExecutionOfSpellingChecker;
                Buffer.ContentTypeChanged       -= Delayed_QueueExecutionOfSpellingChecker;
                CustomWordsDictionary.Changed   -= Delayed_QueueExecutionOfSpellingChecker;
                // A view opened later over the buffer gets a new tagger from the provider.
                Buffer.Properties.RemoveProperty(typeof(SpellingTagger));


                // Clean up the references and mark the tagger as disposed.
                Buffer = null;
                ServiceProvider = null;
            }
        }


        public IEnumerable<ITagSpan<SpellingTag>> GetTags(NormalizedSnapshotSpanCollection spans)
        {
            if (spans == null)
            {
                throw new ArgumentNullException("spans");
            }


            if (spans.Count == 0)
            {
                yield break;
            }


            // Read once so the whole enumeration sees one list even if a new check publishes
            // meanwhile.
            List<SpellingTag> tags = volatileSpellingTags;

            if (tags.Count == 0)
            {
                yield break;
            }


            foreach (SpellingTag tag in tags)
            {
                // Tags hold tracking spans, so a tag found in an older snapshot is mapped onto the
                // requested one.
                ITagSpan<SpellingTag> result = tag.CreateMappedTagSpanWhenIntersects(spans);

                // Filter out the tags outside the current text snapshot
                if (result != null)
                {
                    yield return result;
                }
            }
        }


        private void Delayed_QueueExecutionOfSpellingChecker(Object sender, EventArgs args)
        {
            Delayed_QueueExecutionOfSpellingChecker();
        }


        /// <summary>
        /// Debounce: each call restarts the timer, so a burst of edits gives one check 500 ms after
        /// the last; ApplicationIdle priority delays the tick further while the UI is busy.
        /// </summary>
        private void Delayed_QueueExecutionOfSpellingChecker()
        {
            if (timer == null)
            {
                timer = new DispatcherTimer(DispatcherPriority.ApplicationIdle, dispatcher);
                timer.Interval = TimeSpan.FromMilliseconds(500);

                timer.Tick += QueueExecutionOfSpellingChecker;
            }

            timer.Stop();
            timer.Start();
        }


        private void QueueExecutionOfSpellingChecker(Object sender, EventArgs e)
        {
            // Stopped so the tick fires once per restart instead of every 500 ms.
            timer.Stop();


            // Only the caller that moves the counter from 0 to 1 queues a check; any other undoes
            // its increment and restarts the delay, so the request runs after the current check.
            if (Interlocked.Increment(ref isExecutingSpellingChecker) == 1)
            {
                // Schedule the immediate execution of the spell checker in a ThreadPool thread
                // so that the main thread will not hang while performing the spell check.
                ThreadPool.QueueUserWorkItem(ExecuteSpellingChecker);
            }
            else
            {
                Interlocked.Decrement(ref isExecutingSpellingChecker);
                Delayed_QueueExecutionOfSpellingChecker();
            }
        }


        private void ExecuteSpellingChecker(Object state)
        {
            List<SpellingTag> newTags = new List<SpellingTag>();


            // The whole snapshot text is read on every check; token offsets count from its start,
            // so the spans are made in that snapshot even if the buffer has changed since. The
            // service provider is read once too, as Dispose clears it while a check may still run.
            ITextSnapshot snapshot = Buffer.CurrentSnapshot;
            IServiceProvider serviceProvider = ServiceProvider;
            IEnumerable<DocumentToken> wordTokens = ProcessorFactory.Create(DetermineProcessorType())
                                                                    .EnumerateWordTokensToSpellCheck(new DocumentReader(new StringReader(snapshot.GetText())));


            foreach (DocumentToken wordToken in EnumerateMisspelledWordTokens(wordTokens))
            {
                SnapshotSpan span = new SnapshotSpan(snapshot, wordToken.Start, wordToken.Length);

                // EdgeExclusive keeps text typed at either edge of the word out of the tag.
                newTags.Add(new SpellingTag(serviceProvider
                                           ,span.Snapshot.CreateTrackingSpan(span, SpanTrackingMode.EdgeExclusive)
                                           ,wordToken.Text));
            }

            // Invoke blocks this worker until the UI thread has published the tags, and the
            // counter drops to 0 only then, so no new check starts before publication. A tagger
            // disposed in the meantime publishes nothing.
            dispatcher.Invoke(new Action(() =>
                {
                    if (Buffer != null)
                    {
                        volatileSpellingTags = newTags;
                        // Whole-buffer span, since any earlier tag may have disappeared.
                        RaiseTagsChangedEvent(new SnapshotSpan(Buffer.CurrentSnapshot, 0, Buffer.CurrentSnapshot.Length));
                    }


                    Interlocked.Decrement(ref isExecutingSpellingChecker);
                }));
        }


        /// <summary>
        /// Lazy: the custom list is consulted first and the native engine only for words not on it.
        /// </summary>
        private IEnumerable<DocumentToken> EnumerateMisspelledWordTokens(IEnumerable<DocumentToken> wordTokens)
        {
            foreach (DocumentToken wordToken in wordTokens)
            {
                String word = wordToken.Text;

                if (CustomWordsDictionary.IsCustomWord(word) || Library.IsSpelledCorrect(word))
                {
                    continue;
                }


                yield return wordToken;
            }
        }


        /// <summary>
        /// Exact, case-sensitive match on the content type name; any other name gives Unknown.
        /// </summary>
        public ProcessorType DetermineProcessorType()
        {
            String contentTypeName = Buffer.ContentType.TypeName;

            if (contentTypeName == "plaintext")
            {
                return ProcessorType.Text;
            }
            else if (contentTypeName == "SQL")
            {
                return ProcessorType.TSql;
            }
            else if (contentTypeName == "CSharp")
            {
                return ProcessorType.CSharp;
            }
            else
            {
                return ProcessorType.Unknown;
            }
        }


        /// <summary>
        /// Applies to the text content type and every type derived from it.
        /// </summary>
        [Export(typeof(ITaggerProvider))]
        [ContentType("text")]
        [TagType(typeof(SpellingTag))]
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

                if (this.ServiceProvider == null)
                {
                    throw new InvalidOperationException("ServiceProvider has not been set.");
                }


                // One tagger per buffer, shared by every view over it, so each buffer is checked
                // once. Each view holds one reference, which its Dispose releases.
                SpellingTagger tagger = buffer.Properties.GetOrCreateSingletonProperty<SpellingTagger>(()=>
                    {
                        return new SpellingTagger(buffer, ServiceProvider);
                    });
                Interlocked.Increment(ref tagger.referenceCount);

                return (ITagger<T>)(Object)tagger;
            }
        }
    }
}
