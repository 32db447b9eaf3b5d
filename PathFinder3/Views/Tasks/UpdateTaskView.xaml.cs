/*
 * Code-behind that owns an UpdateTaskViewModel, uses it as the DataContext for the view and the
 * checks button's menu, forwards Loaded and Unloaded to it, and keeps the progress text scrolled
 * to its end.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PathFinder3.Views.Tasks
{
    public partial class UpdateTaskView : UserControl
    {
        UpdateTaskViewModel vm = new UpdateTaskViewModel();
        public UpdateTaskView()
        {
            DataContext = vm;
            InitializeComponent();
            Loaded += (s, e) => { vm.Loaded(); };
            Unloaded += (s, e) => { vm.Unloaded(); };
            // A ContextMenu is not part of the control's visual tree and does not inherit
            // DataContext, so it is set explicitly.
            checksButton.ContextMenu.DataContext = vm;
            progressText.TextChanged += (s, e) =>
            {
                // BeginInvoke defers the caret move and scroll until after the text change has
                // been handled.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    progressText.Focus();
                    progressText.SelectionStart = progressText.Text.Length;
                    progressText.CaretIndex = progressText.Text.Length;
                    progressText.ScrollToEnd();
                }));
            };
        }

        /// <summary>
        /// A plain mouse press opens the menu, which otherwise appears only on right-click.
        /// </summary>
        void checks_MouseDown(object sender, MouseButtonEventArgs e)
        {
            checksButton.ContextMenu.IsOpen = true;
        }
    }
}
