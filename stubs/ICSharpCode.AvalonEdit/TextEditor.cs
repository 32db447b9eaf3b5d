// Plain stand-in for the AvalonEdit text editor (not served here): a TextBox with AvalonEdit's
// document, caret, text view and completion window, only the members Treadmill uses.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

[assembly: XmlnsDefinition("http://icsharpcode.net/sharpdevelop/avalonedit", "ICSharpCode.AvalonEdit")]

namespace ICSharpCode.AvalonEdit
{
    public class TextEditor : TextBox
    {
        public TextEditor()
        {
            AcceptsReturn = true;
            AcceptsTab = true;
            TextWrapping = TextWrapping.NoWrap;
            FontFamily = new FontFamily("Consolas, Courier New");
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            Document = new TextDocument(this);
            TextArea = new TextArea(this, Document);
            Loaded += (s, e) =>
            {
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
                if (layer != null && TextArea.TextView.Parent == null)
                    layer.Add(TextArea.TextView);
            };
        }

        /// <summary>Kept for the markup; this editor shows no line numbers.</summary>
        public bool ShowLineNumbers { get; set; }

        public TextDocument Document { get; private set; }

        public TextArea TextArea { get; private set; }

        /// <summary>The text position under a point of the editor, if there is text there.</summary>
        public TextViewPosition? GetPositionFromPoint(Point point)
        {
            int offset = GetCharacterIndexFromPoint(point, true);
            if (offset < 0)
                return null;
            return new TextViewPosition(Document.GetLocation(offset));
        }
    }

    /// <summary>A position in the text: line and column, both counted from 1.</summary>
    public struct TextViewPosition
    {
        public TextViewPosition(TextLocation location) : this(location.Line, location.Column) { }

        public TextViewPosition(int line, int column)
        {
            Line = line;
            Column = column;
        }

        public int Line { get; set; }

        public int Column { get; set; }

        public TextLocation Location => new TextLocation(Line, Column);
    }
}
