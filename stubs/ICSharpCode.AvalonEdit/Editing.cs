// Plain stand-in for the AvalonEdit text editor (not served here): the text area with its caret,
// text view, typing events and completion window.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Rendering;

namespace ICSharpCode.AvalonEdit.Editing
{
    public class TextArea
    {
        internal TextArea(TextBox owner, TextDocument document)
        {
            Owner = owner;
            Document = document;
            Caret = new Caret(owner, document);
            TextView = new TextView(owner, document);
            owner.PreviewTextInput += (s, e) => TextEntering?.Invoke(this, e);
            owner.AddHandler(UIElement.TextInputEvent, new TextCompositionEventHandler((s, e) => TextEntered?.Invoke(this, e)), true);
        }

        internal TextBox Owner { get; private set; }

        public TextDocument Document { get; private set; }

        public Caret Caret { get; private set; }

        public TextView TextView { get; private set; }

        public event TextCompositionEventHandler TextEntering;

        public event TextCompositionEventHandler TextEntered;
    }

    public class Caret
    {
        private readonly TextBox owner;
        private readonly TextDocument document;

        internal Caret(TextBox owner, TextDocument document)
        {
            this.owner = owner;
            this.document = document;
        }

        public int Offset => owner.CaretIndex;

        public TextLocation Location => document.GetLocation(owner.CaretIndex);

        public TextViewPosition Position => new TextViewPosition(Location);
    }
}

namespace ICSharpCode.AvalonEdit.Rendering
{
    public enum KnownLayer
    {
        Background,
        Selection,
        Text,
        Caret,
    }

    public interface IBackgroundRenderer
    {
        KnownLayer Layer { get; }

        void Draw(TextView textView, DrawingContext drawingContext);
    }

    /// <summary>Draws the background renderers over the editor.</summary>
    public class TextView : Adorner
    {
        private readonly TextBox owner;
        private readonly TextDocument document;

        internal TextView(TextBox owner, TextDocument document) : base(owner)
        {
            this.owner = owner;
            this.document = document;
            IsHitTestVisible = false;
            owner.AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler((s, e) => InvalidateVisual()));
            owner.TextChanged += (s, e) => InvalidateVisual();
        }

        public IList<IBackgroundRenderer> BackgroundRenderers { get; } = new List<IBackgroundRenderer>();

        public double VerticalOffset => owner.VerticalOffset;

        public double DefaultLineHeight => owner.FontSize * owner.FontFamily.LineSpacing;

        /// <summary>The top of a line (counted from 1) from the start of the document.</summary>
        public double GetVisualTopByDocumentLine(int line)
        {
            Rect rect = owner.GetRectFromCharacterIndex(document.GetLineByNumber(line).Offset);
            return rect.IsEmpty ? 0 : rect.Top + owner.VerticalOffset;
        }

        public void InvalidateLayer(KnownLayer layer)
        {
            // The layer is ignored and the whole adorner is redrawn; AvalonEdit invalidates only
            // the layer named.
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Every renderer draws on this adorner above the text, whatever its Layer; AvalonEdit
            // draws background-layer renderers beneath the text.
            foreach (IBackgroundRenderer renderer in BackgroundRenderers.ToList())
                renderer.Draw(this, drawingContext);
        }
    }
}

namespace ICSharpCode.AvalonEdit.CodeCompletion
{
    public interface ICompletionData
    {
        ImageSource Image { get; }

        string Text { get; }

        object Content { get; }

        object Description { get; }

        double Priority { get; }

        void Complete(TextArea textArea, ISegment completionSegment, EventArgs insertionRequestEventArgs);
    }

    public class CompletionList
    {
        public IList<ICompletionData> CompletionData { get; } = new List<ICompletionData>();
    }

    /// <summary>A list under the caret; Enter or a double click writes the chosen entry there.</summary>
    public class CompletionWindow : Window
    {
        private readonly TextArea textArea;
        private readonly ListBox list = new ListBox { DisplayMemberPath = "Content" };

        public CompletionWindow(TextArea textArea)
        {
            this.textArea = textArea;
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            ShowInTaskbar = false;
            MaxHeight = 300;
            Content = list;
            list.MouseDoubleClick += (s, e) => Choose();
            list.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Enter) Choose();
                if (e.Key == Key.Escape) Close();
            };
            Deactivated += (s, e) => { if (IsVisible) Close(); };
        }

        public CompletionList CompletionList { get; } = new CompletionList();

        public new void Show()
        {
            list.ItemsSource = CompletionList.CompletionData.OrderByDescending(x => x.Priority).ToList();
            list.SelectedIndex = 0;
            TextBox owner = textArea.Owner;
            Owner = Window.GetWindow(owner);
            Rect caret = owner.GetRectFromCharacterIndex(owner.CaretIndex);
            Point screen = owner.PointToScreen(caret.IsEmpty ? new Point() : caret.BottomLeft);
            WindowStartupLocation = WindowStartupLocation.Manual;
            Left = screen.X;
            Top = screen.Y;
            base.Show();
            list.Focus();
        }

        private void Choose()
        {
            var item = list.SelectedItem as ICompletionData;
            Close();
            if (item == null)
                return;
            int caret = textArea.Caret.Offset;
            // The entry is inserted at the caret through an empty segment, so typed text stays;
            // AvalonEdit's completion window filters as the user types and passes the span from
            // its start offset to the caret, which the entry replaces.
            item.Complete(textArea, new Segment(caret), EventArgs.Empty);
            textArea.Owner.Focus();
        }

        private class Segment : ISegment
        {
            public Segment(int offset)
            {
                Offset = offset;
            }

            public int Offset { get; private set; }

            public int Length => 0;

            public int EndOffset => Offset;
        }
    }
}
