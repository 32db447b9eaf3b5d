/*
 * Supplies one completion entry that shows and describes itself by its own text and, when chosen,
 * writes that text over the segment the completion window hands to Complete.
 */
using System;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace Treadmill.Views
{
    /// <summary>
    /// One entry of the editor's completion list: choosing it writes its text.
    /// </summary>
    class CompletionData : ICompletionData
    {
        public CompletionData(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }

        public object Content => Text;

        public object Description => Text;

        public ImageSource Image => null;

        /// <summary>
        /// Every entry has the same priority, so none is ranked above another.
        /// </summary>
        public double Priority => 0;

        public void Complete(TextArea textArea, ISegment completionSegment, EventArgs insertionRequestEventArgs)
        {
            // The whole segment is overwritten, so any text inside it is replaced rather than
            // kept.
            textArea.Document.Replace(completionSegment, Text);
        }
    }
}
