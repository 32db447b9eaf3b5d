/*
 * Adds product-dump commands and the ProductDump text to ScriptsViewModel. InitializeProductDump
 * creates the three commands, and they stay null until it runs. The clipboard command copies
 * ProductDump through the Windows Forms clipboard, DumpProduct resets lines to a new empty list,
 * and CompareProduct returns true.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Ralvinex.Tracer;
using Treadmill.ViewModels;
using Treadmill.Models;
using Treadmill.Utilities;

namespace Treadmill.Views
{
    partial class ScriptsViewModel : ViewModelBase
    {
        public ICommand DumpProductCommand { get; set; }
        public ICommand CopyProductDumpToClipboardCommand { get; set; }
        public ICommand CompareProductCommand { get; set; }

        /// <summary>
        /// DumpProduct replaces this with an empty list each time it runs.
        /// </summary>
        private List<string> lines;

        string productDump;
        public string ProductDump
        {
            get { return productDump; }
            set { productDump = value; NotifyPropertyChanged("ProductDump"); }
        }

        private bool InitializeProductDump()
        {
            try
            {
                DumpProductCommand = new DelegateCommand(x => DumpProduct(), p => true);
                // The lambda runs when the command executes, outside this try block.
                // Clipboard.SetText throws ArgumentNullException for null or empty text, so
                // ProductDump must hold text first.
                CopyProductDumpToClipboardCommand = new DelegateCommand(x => System.Windows.Forms.Clipboard.SetText(ProductDump), p => true);
                CompareProductCommand = new DelegateCommand(x => CompareProduct(), p => true);
                return true;
            }
            catch (Exception e) { return TraceX.ReturnFalse("Failed to : " + e.Message); }
        }

        private bool DumpProduct()
        {
            try
            {
                lines = new List<string>();
                return true;
            }
            catch (Exception e) { return TraceX.ReturnFalse("Failed to DumpProduct: " + e.Message); }
        }

        private bool CompareProduct()
        {
            try
            {
                return true;
            }
            catch (Exception e) { return TraceX.ReturnFalse("Failed to : " + e.Message); }
        }

    }
}
