/*
 * Highlights the line a running script is executing by painting a translucent band behind it in
 * the editor. The constructor listens to ScriptsModel.Inst and, when ExecutionLine changes,
 * invalidates the background layer so the text view calls Draw again. Draw reads the line and
 * state afresh each time and keeps none of its own.
 */
using System.Windows;
using System.Windows.Media;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Rendering;
using Treadmill.Models;

namespace Treadmill.Views
{
    /// <summary>
    /// Paints the line the running script is executing.
    /// </summary>
    class XBackgroundRenderer : IBackgroundRenderer
    {
        private static readonly Brush LineBrush = new SolidColorBrush(Color.FromArgb(80, 255, 200, 0));
        private readonly TextEditor editor;

        public XBackgroundRenderer(TextEditor editor)
        {
            this.editor = editor;
            ScriptsModel.Inst.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(ScriptsModel.ExecutionLine))
                    editor.Dispatcher.BeginInvoke(new System.Action(() => editor.TextArea.TextView.InvalidateLayer(Layer)));
            };
        }

        public KnownLayer Layer => KnownLayer.Background;

        public void Draw(TextView textView, DrawingContext drawingContext)
        {
            int line = ScriptsModel.Inst.ExecutionLine;
            // Lines count from 1; zero, a negative line, or one past the end after an edit paints
            // nothing, as does any state but Running.
            if (ScriptsModel.Inst.State != ScriptsModel.States.Running || line <= 0 || line > editor.Document.LineCount)
                return;
            // The top is measured from the start of the document, so the scroll offset is taken
            // off to place the band in the visible view.
            double top = textView.GetVisualTopByDocumentLine(line) - textView.VerticalOffset;
            drawingContext.DrawRectangle(LineBrush, null, new Rect(0, top, textView.ActualWidth, textView.DefaultLineHeight));
        }
    }
}
