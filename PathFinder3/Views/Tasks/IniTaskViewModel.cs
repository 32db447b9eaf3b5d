/*
 * Shows the content of the selected configuration file in a RichTextBox through one Paragraph
 * owned by this class, marks the file as modified when the edited text differs from its stored
 * content, and highlights matches of a search text of three or more characters. The text is
 * reloaded with the TextChanged handler detached, so only user edits change the modified mark.
 * Upload asks ApplicationModel for a confirmation; on ConfirmOK with either INI context, the box
 * text is written back into the selected file's content and DevicesModel.SaveConfiguration is
 * called. The view must set FileTextBox before Loaded runs, and Loaded and Unloaded add and remove
 * the same handlers.
 */
namespace PathFinder3.Views.Tasks
{
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;

    using PathFinder3.Data;
    using PathFinder3.Models;
    using PathFinder3.Utils;
    using Ralvinex.Tracer;

    class IniTaskViewModel : ViewModelBase     
    {

        const string UPDATE_CONTEXT = "INI_UPDATE";
        const string UPDATE_CHECKED_CONTEXT = "INI_UPDATE_CHECKED";
        const string REBOOT_CONTEXT = "INI_REBOOT";

        string searchText;
        /// <summary>
        /// The single paragraph that holds the file text; it is created once and placed in the
        /// box's document on the first Loaded.
        /// </summary>
        Paragraph paragraph;
        List<TextRange> searchResult; // search result results

        #region Properties: : : : : : : : : : : : : : : : : : : : : : : : : : : :

        public DevicesModel DevicesModel { get; set; }
        public ApplicationModel ApplicationModel { get; set; }
         // for interface ICommand
        public ICommand Command { get; set; }


        public string SearchText
        {
            get { return searchText; }
            set
            {
                searchText = value;
                NotifyPropertyChanged("SearchText");
                // Each change to the search text reloads the file text and reruns the search, so
                // the highlights follow the current search text.
                RefreshText();
            }
        }

        /// <summary>
        /// Assigned by the view right after InitializeComponent; every text operation in this class
        /// goes through it.
        /// </summary>
        public RichTextBox FileTextBox { get; set; }

        string foundCount;

        /// <summary>
        /// The number of matches as text; it is empty when the search finds nothing or is too
        /// short, and null after a reset.
        /// </summary>
        public string FoundCount
        {
            get { return foundCount; }
            set
            {
                foundCount = value;
                NotifyPropertyChanged("FoundCount");
            }
        }

        #endregion

        public IniTaskViewModel()
        {
            DevicesModel = DevicesModel.Inst;
            ApplicationModel = ApplicationModel.Inst;
            Command = new DelegateCommand((x) => HandleCommand(x as string), (x) => EnableCommand(x as string));

            paragraph = new Paragraph();
        }

       
        public bool Loaded()
        {
            try
            {

                // FileTextBox must have been set by the view before this runs.
                // The paragraph joins a document once; a later visit keeps that document.
                if (paragraph.Parent == null)
                    FileTextBox.Document = new FlowDocument(paragraph);

                DevicesModel.PropertyChanged -= DeviceModel_PropertyChanged;
                DevicesModel.PropertyChanged += DeviceModel_PropertyChanged;

                // Removing before adding keeps one handler per event when the view is loaded
                // again.
                FileTextBox.TextChanged -= FileTextBox_TextChanged;
                FileTextBox.TextChanged += FileTextBox_TextChanged;

                ApplicationModel.PropertyChanged -= ApplicationModel_PropertyChanged;
                ApplicationModel.PropertyChanged += ApplicationModel_PropertyChanged;

                return true;
            }
            catch (Exception e)
            {
                return TraceX.ReturnFalse("Failed to : " + e.Message);
            }
        }

        #region Confirmation

        void ApplicationModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ConfirmOK":
                     HandleConfirmation();
                    break;
                case "ConfirmCancel":
                    break;
                case "Reset":
                    HandleReset();
                    break;
            }
        }

        bool HandleReset()
        {
            try
            {
                // Setting SearchText to null already refreshes through its setter, which clears
                // every Found mark and reloads the text without highlights; FoundCount ends as
                // null.
                SearchText = null;
                RefreshText();
                FoundCount = null;
                return true;
            }
            catch (Exception e)
            {
                return TraceX.ReturnFalse("Failed to : " + e.Message);
            }
        }

        bool HandleConfirmation()
        {
            try
            {
                // Both update contexts are handled alike here.
                if (ApplicationModel.Inst.ConfirmationContext == UPDATE_CONTEXT || ApplicationModel.Inst.ConfirmationContext == UPDATE_CHECKED_CONTEXT)
                {
                    // update text

                    TextRange range = new TextRange(FileTextBox.Document.ContentStart, FileTextBox.Document.ContentEnd);
                    Exceptions.ThrowOnNull(DevicesModel.Inst.SelectedFile, "no selected file");
                    // The whole document text is trimmed, so leading and trailing whitespace,
                    // including the final paragraph break, is not saved.
                    DevicesModel.SelectedFile.Content = range.Text.Trim();

                    string ip = DevicesModel.SelectedDevice.Ip;

                    // Content is written before saving; if reading the device or saving throws,
                    // the new Content stays and Modified keeps its old value.
                    DevicesModel.SaveConfiguration();
                    // mark file as updated
                   DevicesModel.SelectedFile.Modified = false;
                }

                return true;
            }
            catch (Exception e)
            {
                return TraceX.ReturnFalse("Failed to HandleConfirmation: " + e.Message);
            }
        }
        #endregion

        public bool Unloaded()
        {
            try
            {
                DevicesModel.PropertyChanged -= DeviceModel_PropertyChanged;
                FileTextBox.TextChanged -= FileTextBox_TextChanged;
                ApplicationModel.PropertyChanged -= ApplicationModel_PropertyChanged;

                return true;
            }
            catch (Exception e)
            {
                return TraceX.ReturnFalse("Failed to : " + e.Message);
            }
        }

        void FileTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                TextRange range = new TextRange(FileTextBox.Document.ContentStart, FileTextBox.Document.ContentEnd);

                FileEntry fileEntry = DevicesModel.SelectedFile;
                Exceptions.ThrowOnNull(fileEntry, "no file entry");

                string factoryString = fileEntry.Content.Trim();
                string rangeString = range.Text.Trim();

                int factoryLength = factoryString.Length;
                int rangeLength = rangeString.Length;

                // Both sides are trimmed before comparing, so adding a blank line at the end
                // leaves Modified false; any other difference sets it true, and undoing an edit
                // back to the stored text sets it false again.
                int compare = factoryString.CompareTo(rangeString);
                fileEntry.Modified = compare != 0;
            }
            catch (Exception ex)
            {
                // Errors are only traced; the modified mark keeps its last value.
                TraceX.TraceError("failed to handle text change: " +ex.Message);
            }
        }

        void DeviceModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Configurations set to null clears the box; a new non-null list does not reload
                // it here, and the text follows SelectedFile instead.
                case "Configurations":
                    HandleConfiguration();
                    break;
                case "SelectedFile":
                    RefreshText();
                    break;
            }

        }

        bool HandleConfiguration()
        {
            try
            {
                if (DevicesModel.Configurations == null)
                {
                    FileTextBox.TextChanged -= FileTextBox_TextChanged;
                    paragraph.Inlines.Clear();
                    FileTextBox.TextChanged += FileTextBox_TextChanged;
                }

                return true;
            }
            catch (Exception e)
            {
                return TraceX.ReturnFalse("Failed to : " + e.Message);
            }
        }

        bool EnableCommand(string arg)
        {
            try
            {
                if (DevicesModel.Inst.Devices == null || DevicesModel.Inst.Devices.Count == 0)
                    return false;
                return true;
            }
            catch (Exception e)
            {
                return TraceX.ReturnFalse("Failed to : " + e.Message);
            }
        }

        bool HandleCommand(string arg)
        {
            try
            {
                switch (arg)
                {
                    case "Save": HandleSave();
                        break;
                    case "Upload": HandleUpload();
                         break;
                    case "Load":HandleLoad();
                        break;
                    case "DebugGet":
                        break;
                }
                return true;
            }
            catch (Exception e)
            {
                return TraceX.ReturnFalse("Failed to : " + e.Message);
            }
        }

        bool HandleLoad()
        {
            try
            {
                var openSettingDlg = new OpenFileDialog();
                openSettingDlg.InitialDirectory = DevicesModel.ConfigurationsDirectory;
                openSettingDlg.Filter = "*.json|*.json";

                // ShowDialog returns a nullable bool, and only an explicit true loads the chosen
                // file; a load that reports false becomes an exception and a false result.
                var res = openSettingDlg.ShowDialog();

                if (res == true)
                {
                    Exceptions.ThrowOnFalse(DevicesModel.LoadConfigurationFromFile(openSettingDlg.FileName), "failed to load configuration from file");
                }

                return true;
            }
            catch (Exception e)
            {
                return TraceX.ReturnFalse("Failed to : " + e.Message);
            }
        }

        bool HandleSave()
        {
            try
            {
                return true;
            }
            catch (Exception e)
            {
                return TraceX.ReturnFalse("Failed to HandleSave: " + e.Message);
            }
        }
        bool HandleUpload()
        {
            try
            {
                // In multiples mode, having no checked device stops with a message before any
                // confirmation; otherwise the confirmation context tells HandleConfirmation which
                // kind of update was requested.
                if (ApplicationModel.Multiples)
                {
                    if ( ! DevicesModel.CheckSelection)
                    {
                        MessageBox.Show("Please check devices to update");
                        return true;
                    }

                }
                
                if (ApplicationModel.Inst.Multiples)
                {
                    ApplicationModel.Inst.AskConfirmation(UPDATE_CHECKED_CONTEXT, "Update checked devices ?");
                }
                else
                {
                    ApplicationModel.Inst.AskConfirmation(UPDATE_CONTEXT, "Update selected device ?");
                }

                return true;
            }
            catch (Exception e)
            {
                return TraceX.ReturnFalse("Failed to : " + e.Message);
            }
        }

        bool RefreshText()
        {
            try
            {
                // The files' Found marks are refreshed first, so the file list follows the search
                // even when no file is selected.
                Exceptions.ThrowOnFalse(UpdateFilesSearch(), "failed to update files search");

                // text

                // With no file, the text of the last one is cleared.
                if (DevicesModel.SelectedFile == null)
                {
                    FileTextBox.TextChanged -= FileTextBox_TextChanged;
                    paragraph.Inlines.Clear();
                    FileTextBox.TextChanged += FileTextBox_TextChanged;
                    return true;
                }

                FileTextBox.TextChanged -= FileTextBox_TextChanged;
                paragraph.Inlines.Clear();
                paragraph.Inlines.Add(DevicesModel.SelectedFile.Content);
                FileTextBox.TextChanged += FileTextBox_TextChanged;

                // search

                FoundCount = string.Empty;

                // A search needs at least three characters; shorter text leaves FoundCount empty
                // and shows no highlights, since the reload above removed the earlier ones.
                if (string.IsNullOrEmpty(SearchText))
                    return true;

                if (SearchText.Length < 3)
                    return true;

                TraceX.TraceInfo("Searching : " + SearchText);
                // The search starts at the document start and walks the text freshly loaded above,
                // which sits in a single run.
                TextPointer curPointer = FileTextBox.Document.ContentStart;
                // Backup the search results
                searchResult = FindWordFromPosition(curPointer, SearchText);

                if (searchResult == null)
                    return true;

                foreach (TextRange occurrence in searchResult)
                {
                    // Each match gets a yellow background; FoundCount is set only when there is at
                    // least one match.
                    occurrence.ApplyPropertyValue(TextElement.BackgroundProperty, Brushes.Yellow);
                }

                if (searchResult != null && searchResult.Count > 0)
                {
                    FoundCount = searchResult.Count.ToString();
                }

                return true;
            }
            catch (Exception e)
            {
                return TraceX.ReturnFalse("Failed to : " + e.Message);
            }
        }

        List<TextRange> FindWordFromPosition(
            TextPointer position,
            string word
            )
        {
            try
            {
                List<TextRange> result = new List<TextRange>();

                // Steps forward through each context position, searching only positions followed
                // by text, so each run's text is read once from its start.
                for (; position != null; position = position.GetNextContextPosition(LogicalDirection.Forward))
                {
                    if (position.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text)
                    {
                        string text = position.GetTextInRun(LogicalDirection.Forward);

                        int index = 0;
                        while (index >= 0)
                        {
                            // The search is case-insensitive, and after a hit the index skips the
                            // word length, so matches never overlap: "aa" in "aaaa" gives offsets
                            // 0 and 2. The loop ends when IndexOf returns -1.
                            index = text.IndexOf(word, index, StringComparison.InvariantCultureIgnoreCase);
                            if (index >= 0)
                            {
                                // Offsets counted from the run start become text pointers; a match
                                // that crosses two runs is not found.
                                TextPointer start = position.GetPositionAtOffset(index);
                                TextPointer end = start.GetPositionAtOffset(word.Length);
                                result.Add(new TextRange(start, end));
                            }

                            if (index >= 0)
                                index += word.Length;
                        }


                    }
                }

                return result;
            }
            catch (Exception e)
            {
                TraceX.TraceError("failed on search:" + e.Message);
                // Returns null on error; RefreshText treats that as no result and leaves
                // FoundCount empty.
                return null;
            }
        }


        bool UpdateFilesSearch()
        {
            try
            {

                var configFiles = DevicesModel.Configurations;

                if (configFiles == null)
                return true;

                // Below three characters, every file's Found mark is cleared, matching the
                // threshold in RefreshText.
                if (string.IsNullOrEmpty(SearchText) || SearchText.Length < 3)
                {
                    foreach (FileEntry configFile in configFiles)
                    {
                        configFile.Found = false;
                    }
                    return true;
                }

                foreach (FileEntry configFile in configFiles)
                {
                    // Each file is marked by a case-insensitive substring test on its whole stored
                    // content, not on the edited box text.
                    configFile.Found = configFile.Content.IndexOf(SearchText, StringComparison.InvariantCultureIgnoreCase) > -1;
                }


                return true;
            }
            catch (Exception e)
            {
                return TraceX.ReturnFalse("Failed to UpdateFilesSearch: " + e.Message);
            }
        }
    }
}
