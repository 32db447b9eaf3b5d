// Plain stand-in for the AvalonEdit text editor (not served here): the document, read from and
// written to the editor's text.
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using ICSharpCode.AvalonEdit.Utils;

namespace ICSharpCode.AvalonEdit.Document
{
    public struct TextLocation
    {
        public TextLocation(int line, int column)
        {
            Line = line;
            Column = column;
        }

        public int Line { get; private set; }

        public int Column { get; private set; }
    }

    public interface ISegment
    {
        int Offset { get; }

        int Length { get; }

        int EndOffset { get; }
    }

    /// <summary>A line of the document, by number: its offsets follow the text as it changes.</summary>
    public class DocumentLine : ISegment
    {
        private readonly TextDocument document;

        internal DocumentLine(TextDocument document, int lineNumber)
        {
            this.document = document;
            LineNumber = lineNumber;
        }

        public int LineNumber { get; private set; }

        /// <summary>
        /// AvalonEdit keeps one object per line that stays with that line as text is edited; here
        /// each call makes a new object holding only a number, so after a line is inserted above,
        /// it names the next line down, and equality is by document and number.
        /// </summary>
        public int Offset => TextLines.Starts(document.Text)[LineNumber - 1];

        /// <summary>The line's length without its line break.</summary>
        public int Length => TextLines.Length(document.Text, LineNumber - 1);

        public int EndOffset => Offset + Length;

        public DocumentLine NextLine => LineNumber < document.LineCount ? new DocumentLine(document, LineNumber + 1) : null;

        public static bool operator ==(DocumentLine a, DocumentLine b)
        {
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
                return ReferenceEquals(a, b);
            return a.document == b.document && a.LineNumber == b.LineNumber;
        }

        public static bool operator !=(DocumentLine a, DocumentLine b) => !(a == b);

        public override bool Equals(object obj) => this == obj as DocumentLine;

        public override int GetHashCode() => LineNumber;
    }

    public class TextDocument
    {
        private readonly TextBox owner;

        internal TextDocument(TextBox owner)
        {
            this.owner = owner;
        }

        public string Text => owner.Text ?? string.Empty;

        public int LineCount => TextLines.Starts(Text).Count;

        public DocumentLine GetLineByNumber(int number)
        {
            if (number < 1 || number > LineCount)
                throw new ArgumentOutOfRangeException(nameof(number), number, "no such line");
            return new DocumentLine(this, number);
        }

        public DocumentLine GetLineByOffset(int offset)
        {
            return GetLineByNumber(GetLocation(offset).Line);
        }

        public TextLocation GetLocation(int offset)
        {
            if (offset < 0 || offset > Text.Length)
                throw new ArgumentOutOfRangeException(nameof(offset), offset, "outside the document");
            IList<int> starts = TextLines.Starts(Text);
            int line = 0;
            while (line + 1 < starts.Count && starts[line + 1] <= offset)
                line++;
            return new TextLocation(line + 1, offset - starts[line] + 1);
        }

        /// <summary>The offset of a line and column; a column before the first is the line start.</summary>
        public int GetOffset(TextLocation location)
        {
            DocumentLine line = GetLineByNumber(location.Line);
            return line.Offset + Math.Min(Math.Max(location.Column, 1) - 1, line.Length);
        }

        public int GetOffset(TextViewPosition position) => GetOffset(position.Location);

        public char GetCharAt(int offset) => Text[offset];

        public string GetText(int offset, int length) => Text.Substring(offset, length);

        public void Insert(int offset, string text) => Replace(offset, 0, text);

        public void Remove(int offset, int length) => Replace(offset, length, string.Empty);

        public void Replace(ISegment segment, string text) => Replace(segment.Offset, segment.Length, text);

        /// <summary>Edits in place, so the editor keeps the change in its undo history.</summary>
        public void Replace(int offset, int length, string text)
        {
            if (offset < 0 || length < 0 || offset + length > Text.Length)
                throw new ArgumentOutOfRangeException(nameof(offset), offset, "outside the document");
            // Unlike AvalonEdit, whose document edits keep the selection and leave the caret to
            // its anchor and which throws on null text, this stub edits through the TextBox
            // selection, treats null as empty and leaves the caret after the new text with nothing
            // selected.
            owner.Select(offset, length);
            owner.SelectedText = text ?? string.Empty;
            owner.Select(offset + (text ?? string.Empty).Length, 0);
        }

        /// <summary>Groups the edits up to Dispose into one undo step.</summary>
        public IDisposable RunUpdate()
        {
            owner.BeginChange();
            return new Update(owner);
        }

        private class Update : IDisposable
        {
            private TextBox owner;

            public Update(TextBox owner)
            {
                this.owner = owner;
            }

            public void Dispose()
            {
                owner?.EndChange();
                owner = null;
            }
        }
    }
}

namespace ICSharpCode.AvalonEdit.Utils
{
    public static class TextLines
    {
        /// <summary>The offset where each line starts; a line ends at \n, \r or \r\n.</summary>
        public static IList<int> Starts(string text)
        {
            var starts = new List<int> { 0 };
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                    i++;
                if (text[i] == '\n' || text[i] == '\r')
                    starts.Add(i + 1);
            }
            return starts;
        }

        /// <summary>The length of a line (counted from 0) without its line break.</summary>
        public static int Length(string text, int line)
        {
            IList<int> starts = Starts(text);
            int end = line + 1 < starts.Count ? starts[line + 1] : text.Length;
            while (end > starts[line] && (text[end - 1] == '\n' || text[end - 1] == '\r'))
                end--;
            return end - starts[line];
        }
    }
}
