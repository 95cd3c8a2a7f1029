// Stand-in for Visual Studio's editor text model (ITextBuffer, ITextSnapshot, ITrackingSpan,
// IContentType), which belongs to the host. It does the real work: an edit makes a new snapshot and
// raises Changed, and a tracking span follows the edits made since its snapshot. Members that
// nothing here calls throw NotSupportedException.
using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Utilities;

namespace VisualStudioHost
{
    public class ContentType : IContentType
    {
        public ContentType(string typeName)
        {
            TypeName = typeName;
        }

        public string TypeName { get; private set; }

        public string DisplayName { get { throw new NotSupportedException(); } }
        public IEnumerable<IContentType> BaseTypes { get { throw new NotSupportedException(); } }
        /// <summary>
        /// BaseTypes, DisplayName and IsOfType throw in this stub, whereas in Visual Studio
        /// IsOfType tells whether this type or one of its base types has the given name.
        /// </summary>
        public bool IsOfType(string type) { throw new NotSupportedException(); }
    }

    public class TextBuffer : ITextBuffer
    {
        /// <summary>
        /// The edit that turned version i into version i + 1: where it starts, how many chars it
        /// removed and how many it inserted.
        /// </summary>
        internal readonly List<Tuple<int, int, int>> Edits = new List<Tuple<int, int, int>>();

        public TextBuffer(IContentType contentType, string text)
        {
            ContentType = contentType;
            CurrentSnapshot = new TextSnapshot(this, 0, text);
            Properties = new PropertyCollection();
        }

        public IContentType ContentType { get; private set; }

        public ITextSnapshot CurrentSnapshot { get; private set; }

        public PropertyCollection Properties { get; private set; }

        public event EventHandler<TextContentChangedEventArgs> Changed;

        public event EventHandler<ContentTypeChangedEventArgs> ContentTypeChanged;

        /// <summary>
        /// Unlike Visual Studio's buffer, this raises only Changed, not Changing,
        /// ChangedHighPriority, ChangedLowPriority or PostChanged, and makes no read-only or
        /// edit-in-progress check.
        /// </summary>
        public ITextSnapshot Replace(Span replaceSpan, string replaceWith)
        {
            var before = (TextSnapshot)CurrentSnapshot;
            Edits.Add(Tuple.Create(replaceSpan.Start, replaceSpan.Length, replaceWith.Length));
            CurrentSnapshot = new TextSnapshot(this, before.VersionNumber + 1, before.Text.Remove(replaceSpan.Start, replaceSpan.Length).Insert(replaceSpan.Start, replaceWith));

            if (Changed != null)
            {
                Changed(this, new TextContentChangedEventArgs(before, CurrentSnapshot, EditOptions.None, null));
            }

            return CurrentSnapshot;
        }

        public ITextSnapshot Insert(int position, string text)
        {
            return Replace(new Span(position, 0), text);
        }

        public void ChangeContentType(IContentType newContentType, object editTag) { throw new NotSupportedException(); }
        /// <summary>
        /// Delete throws in this stub, whereas Visual Studio's removes the span; Replace with an
        /// empty string removes text here.
        /// </summary>
        public ITextSnapshot Delete(Span deleteSpan) { throw new NotSupportedException(); }
        public bool EditInProgress { get { throw new NotSupportedException(); } }
        /// <summary>
        /// Handlers of these events are accepted and never called, whereas Visual Studio raises
        /// them as text or read-only regions change.
        /// </summary>
        public event EventHandler<SnapshotSpanEventArgs> ReadOnlyRegionsChanged { add { } remove { } }
        public event EventHandler<TextContentChangedEventArgs> ChangedLowPriority { add { } remove { } }
        public event EventHandler<TextContentChangedEventArgs> ChangedHighPriority { add { } remove { } }
        public event EventHandler<TextContentChangingEventArgs> Changing { add { } remove { } }
        public event EventHandler PostChanged { add { } remove { } }
        public bool CheckEditAccess() { throw new NotSupportedException(); }
        public ITextEdit CreateEdit(EditOptions options, int? reiteratedVersionNumber, object editTag) { throw new NotSupportedException(); }
        public ITextEdit CreateEdit() { throw new NotSupportedException(); }
        public IReadOnlyRegionEdit CreateReadOnlyRegionEdit() { throw new NotSupportedException(); }
        public IReadOnlyRegionEdit CreateReadOnlyRegionEdit(EditOptions options) { throw new NotSupportedException(); }
        public NormalizedSpanCollection GetReadOnlyExtents(Span span) { throw new NotSupportedException(); }
        public bool IsReadOnly(int position) { throw new NotSupportedException(); }
        public bool IsReadOnly(int position, bool isEdit) { throw new NotSupportedException(); }
        public bool IsReadOnly(Span span) { throw new NotSupportedException(); }
        public bool IsReadOnly(Span span, bool isEdit) { throw new NotSupportedException(); }
        public void TakeThreadOwnership() { throw new NotSupportedException(); }
    }

    public class TextSnapshot : ITextSnapshot
    {
        internal TextSnapshot(TextBuffer buffer, int versionNumber, string text)
        {
            Buffer = buffer;
            VersionNumber = versionNumber;
            Text = text;
            ContentType = buffer.ContentType;
        }

        internal TextBuffer Buffer { get; private set; }

        internal int VersionNumber { get; private set; }

        internal string Text { get; private set; }

        public ITextBuffer TextBuffer { get { return Buffer; } }

        public IContentType ContentType { get; private set; }

        public int Length { get { return Text.Length; } }

        public string GetText() { return Text; }

        public string GetText(Span span) { return Text.Substring(span.Start, span.Length); }

        public ITrackingSpan CreateTrackingSpan(Span span, SpanTrackingMode trackingMode)
        {
            return new TrackingSpan(this, span, trackingMode);
        }

        public char this[int position] { get { throw new NotSupportedException(); } }
        public string GetText(int startIndex, int length) { throw new NotSupportedException(); }
        public ITrackingSpan CreateTrackingSpan(int start, int length, SpanTrackingMode trackingMode) { throw new NotSupportedException(); }
        /// <summary>
        /// Version throws in this stub, whereas every Visual Studio snapshot has one; code that
        /// reaches a snapshot's version through it fails here.
        /// </summary>
        public ITextVersion Version { get { throw new NotSupportedException(); } }
        public int LineCount { get { throw new NotSupportedException(); } }
        public IEnumerable<ITextSnapshotLine> Lines { get { throw new NotSupportedException(); } }
        public void CopyTo(int sourceIndex, char[] destination, int destinationIndex, int count) { throw new NotSupportedException(); }
        public char[] ToCharArray(int startIndex, int length) { throw new NotSupportedException(); }
        public ITrackingPoint CreateTrackingPoint(int position, PointTrackingMode trackingMode) { throw new NotSupportedException(); }
        public ITrackingPoint CreateTrackingPoint(int position, PointTrackingMode trackingMode, TrackingFidelityMode trackingFidelity) { throw new NotSupportedException(); }
        public ITrackingSpan CreateTrackingSpan(Span span, SpanTrackingMode trackingMode, TrackingFidelityMode trackingFidelity) { throw new NotSupportedException(); }
        public ITrackingSpan CreateTrackingSpan(int start, int length, SpanTrackingMode trackingMode, TrackingFidelityMode trackingFidelity) { throw new NotSupportedException(); }
        public ITextSnapshotLine GetLineFromLineNumber(int lineNumber) { throw new NotSupportedException(); }
        public ITextSnapshotLine GetLineFromPosition(int position) { throw new NotSupportedException(); }
        public int GetLineNumberFromPosition(int position) { throw new NotSupportedException(); }
        public void Write(System.IO.TextWriter writer, Span span) { throw new NotSupportedException(); }
        public void Write(System.IO.TextWriter writer) { throw new NotSupportedException(); }
    }

    /// <summary>
    /// Maps its span through every edit made since its snapshot. An edge that is tracked
    /// positively moves with text inserted at it, a negative one stays; EdgeExclusive keeps text
    /// typed at either edge out of the span.
    /// </summary>
    public class TrackingSpan : ITrackingSpan
    {
        private readonly TextSnapshot snapshot;
        private readonly Span span;

        internal TrackingSpan(TextSnapshot snapshot, Span span, SpanTrackingMode trackingMode)
        {
            this.snapshot = snapshot;
            this.span = span;
            TrackingMode = trackingMode;
        }

        public ITextBuffer TextBuffer { get { return snapshot.Buffer; } }

        public SpanTrackingMode TrackingMode { get; private set; }

        public SnapshotSpan GetSpan(ITextSnapshot targetSnapshot)
        {
            int start = span.Start;
            int end = span.End;
            bool startMovesWithInsertion = TrackingMode == SpanTrackingMode.EdgeExclusive || TrackingMode == SpanTrackingMode.EdgePositive;
            bool endMovesWithInsertion = TrackingMode == SpanTrackingMode.EdgeInclusive || TrackingMode == SpanTrackingMode.EdgePositive;

            for (int version = snapshot.VersionNumber; version < ((TextSnapshot)targetSnapshot).VersionNumber; version++)
            {
                var edit = snapshot.Buffer.Edits[version];
                start = MapPoint(start, edit, startMovesWithInsertion);
                end = Math.Max(start, MapPoint(end, edit, endMovesWithInsertion));
            }

            return new SnapshotSpan(targetSnapshot, start, end - start);
        }

        private static int MapPoint(int point, Tuple<int, int, int> edit, bool movesWithInsertion)
        {
            int editStart = edit.Item1, removed = edit.Item2, inserted = edit.Item3;

            if (point < editStart)
            {
                return point;
            }

            if (point > editStart + removed)
            {
                return point - removed + inserted;
            }

            return movesWithInsertion ? editStart + inserted : editStart;
        }

        public Span GetSpan(ITextVersion version) { throw new NotSupportedException(); }
        public string GetText(ITextSnapshot snapshot) { throw new NotSupportedException(); }
        public SnapshotPoint GetStartPoint(ITextSnapshot snapshot) { throw new NotSupportedException(); }
        public SnapshotPoint GetEndPoint(ITextSnapshot snapshot) { throw new NotSupportedException(); }
        public TrackingFidelityMode TrackingFidelity { get { throw new NotSupportedException(); } }
    }
}
