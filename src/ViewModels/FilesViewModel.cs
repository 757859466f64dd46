/*
 * Backs the recent-files list and the commands for opening, creating, deleting and saving sites.
 * Most commands don't act directly: they send Messenger payloads that carry callbacks. Opening a
 * file goes through a site-not-modified check whose callback is OnFileSelected. OpenFile then
 * loads the Site, moves the path to the top of the list and broadcasts the Site. RecentFiles is an
 * observable copy of the settings list that the UI edits, and Cleanup copies it back; the pin
 * command keeps pinned entries ahead of unpinned ones.
 */
using GalaSoft.MvvmLight;
using Racelogic.Core.Win;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using System.IO;
using IndoorPositioningSystem.Properties;

namespace IndoorPositioningSystem.ViewModels
{
    public class FilesViewModel : ViewModelBase
    {
        public ICommand BrowseFiles { get; private set; }
        public ICommand ClearUnpinnedFiles { get; private set; }
        public ICommand CreateNewSite { get; private set; }
        public ICommand DeleteFile { get; private set; }
        public ICommand LoadFile { get; private set; }
        public ICommand PinOrUnPinFile { get; private set; }
        public IList<RecentFile> RecentFiles { get; private set; }
        public ICommand RemoveFromList { get; private set; }
        public ICommand SaveSite { get; private set; }
        public ICommand SaveSiteAlt { get; private set; }
        public ICommand SaveSiteAs { get; private set; }

        private FileActionType fileAction = FileActionType.Open;
        public FileActionType FileAction
        {
            get { return fileAction; }
            set
            {
                fileAction = value;
                RaisePropertyChanged("FileAction");
            }
        }

        public FileOpenType FileOpenMode { get; set; } = FileOpenType.Recent;

        private RecentFile selectedFile;
        public RecentFile SelectedFile
        {
            get { return selectedFile; }
            set
            {
                selectedFile = value;
                RaisePropertyChanged("SelectedFile");
            }
        }

        /// <summary>
        /// This is the same List object held in settings. The class never replaces it; Cleanup only
        /// refills it.
        /// </summary>
        readonly List<RecentFile> UsersRecentFilesList;

        public FilesViewModel(IRecentFiles settings)
        {
            // The list held in settings is kept, so Cleanup can write the edited order back into
            // it.
            UsersRecentFilesList = settings.RecentFiles;
            // A separate collection, so edits made here don't reach settings until Cleanup runs.
            RecentFiles = new ObservableCollection<RecentFile>(UsersRecentFilesList);

            BrowseFiles = new RacelogicCommand(ExecuteBrowseFiles, CanBrowseFiles);
            ClearUnpinnedFiles = new RacelogicCommand(ExecuteClearUnpinnedFiles, CanClearUnpinnedFiles);
            CreateNewSite = new RacelogicCommand(ExecuteCreateNewSite, CanCreateNewSite);
            DeleteFile = new RacelogicCommand(ExecuteDeleteFile, CanDeleteFile);
            PinOrUnPinFile = new RacelogicCommand(ExecutePinOrUnPinFile, CanPinOrUnPinFile);
            RemoveFromList = new RacelogicCommand(ExecuteRemoveFromList, CanRemoveFromList);
            SaveSite = new RacelogicCommand(ExecuteSaveSite, CanSaveSite);
            SaveSiteAlt = new RacelogicCommand(ExecuteSaveSite, CanSaveSiteAlt);
            SaveSiteAs = new RacelogicCommand(ExecuteSaveSiteAs, CanSaveSiteAs);
            LoadFile = new RacelogicCommand(ExecuteLoadFile, CanLoadFile);

            // Lets other code add a path, or move an existing one, to the top of the list by
            // sending a message.
            Messenger.Default.Register<UpdateRecentFileListMessage>(this, UpdateRecentFileList);
        }

        ~FilesViewModel()
        {
            Cleanup();
        }

        /// <summary>
        /// Copies the on-screen list back into the settings list so pins and reordering are kept.
        /// ViewModelLocator.Cleanup calls it before the settings are saved.
        /// </summary>
        public override void Cleanup()
        {
            if (UsersRecentFilesList != null)
            {
                UsersRecentFilesList.Clear();
                UsersRecentFilesList.AddRange(RecentFiles);
            }
            base.Cleanup();
        }

        internal void OnCreateNewSite(string param)
        {
            // The new Site is broadcast to any receiver registered for Site. The parameter is
            // ignored, because the not-modified check passes an empty path here.
            Messenger.Default.Send(new Site(VariantType.Generic));
            FileAction = FileActionType.Open;
        }

        internal void OnFileSelected(string fileName)
        {
            // The file is tested here so the warning can show the path. OpenFile tests it again
            // and does nothing, with no warning, if the file has vanished in between.
            if (File.Exists(fileName))
                OpenFile(fileName);
            else
                Messenger.Default.Send(new ShowWarningParam($"{Resources.FileNotFound}{Environment.NewLine}({fileName})"));
        }

        internal Site CloseFile()
        {
            return null;
        }

        internal void OpenFile(string filename)
        {
            if (File.Exists(filename))
            {
                try
                {
                    // A null result leaves both the list and the current site untouched and shows
                    // no warning. Any exception is turned into a warning that includes the path.
                    Site ConfigSettings = Site.LoadConfigurationFile(filename);
                    if (ConfigSettings != null)
                    {
                        UpdateRecentFileList(new UpdateRecentFileListMessage(filename, true));
                        // UpdateRecentFileList has just put this path at index 0, so this
                        // refreshes the entry being opened. For an entry that was already listed,
                        // its last-access information is updated twice.
                        RecentFiles[0].UpdateLastAccessedInformation();
                        Messenger.Default.Send(ConfigSettings);
                        FileAction = FileActionType.Open;
                    }
                }
                catch (Exception e)
                {
                    Messenger.Default.Send(new ShowWarningParam($"{e.Message}{Environment.NewLine}({filename})"));
                }
            }
        }

        internal void UpdateRecentFileList(UpdateRecentFileListMessage param)
        {
            // string.Equals is ordinal and case-sensitive, so the same path written with different
            // letter case gets its own entry.
            RecentFile file = RecentFiles.FirstOrDefault(f => string.Equals(f.FileName, param.FileName));
            if (file == null)
                RecentFiles.Insert(0, new RecentFile(param.FileName));
            else
            {
                if (param.UpdateLastAccessedInformation)
                    file.UpdateLastAccessedInformation();
                // Removing and then reinserting moves the existing entry to the top.
                // Dispatcher.Invoke makes this change to the bound collection run on the UI
                // thread.
                Application.Current.Dispatcher.Invoke(new Action(() => { RecentFiles.Remove(file); RecentFiles.Insert(0, file); }));
            }

            RaisePropertyChanged("RecentFiles");
        }

        bool CanLoadFile(object param)
        {
            return true;
        }

        bool CanBrowseFiles(object param)
        {
            return true;
        }

        bool CanClearUnpinnedFiles(object param)
        {
            // Enabled only while at least one entry is unpinned.
            return RecentFiles.FirstOrDefault(f => !f.IsPinned) != null;
        }

        bool CanCreateNewSite(object param)
        {
            return true;
        }

        bool CanDeleteFile(object param)
        {
            return (param is RecentFile file) && RecentFiles.Contains(file);
        }

        bool CanPinOrUnPinFile(object param)
        {
            // Any RecentFile is accepted, whether listed or not. The pin command removes and then
            // reinserts it, so an unlisted file ends up added to the list.
            return param is RecentFile;
        }

        bool CanRemoveFromList(object param)
        {
            return (param is RecentFile file) && RecentFiles.Contains(file);
        }

        bool CanSaveSite(object param)
        {
            return CanSaveTheSite(false);
        }

        bool CanSaveSiteAlt(object param)
        {
            return CanSaveTheSite(true);
        }

        bool CanSaveSiteAs(object param)
        {
            return CanSaveTheSite(true);
        }

        bool CanSaveTheSite(bool isSaveAs)
        {
            bool result = false;
            // The lambda must run inside Send to set result before it is returned. If nothing
            // answers, the method returns false.
            Messenger.Default.Send(new CanSaveSiteMessageParam(isSaveAs, (x) => { result = x; }));
            return result;
        }

        void ExecuteBrowseFiles(object param)
        {
            // Browsing starts in the user's Personal folder, and the chosen path comes back
            // through OnFileSelected.
            Messenger.Default.Send(new FileBrowseMessageParam(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Resources.FileFilter, OnFileSelected));
        }

        void ExecuteClearUnpinnedFiles(object param)
        {
            // This builds a new collection, so the settings list only sees the change when
            // Cleanup runs.
            RecentFiles = new ObservableCollection<RecentFile>(RecentFiles.Where(file => file.IsPinned));
            RaisePropertyChanged("RecentFiles");
        }

        void ExecuteCreateNewSite(object param)
        {
            // The empty path marks a new site rather than a file to load.
            Messenger.Default.Send(new CheckSiteNotModifiedMessageParam("", OnCreateNewSite));
        }

        void ExecuteDeleteFile(object param)
        {
            if (param is RecentFile file)
            {
                if (File.Exists(file.FileName))
                {
                    // Only an IOException is caught. It is shown as a warning and leaves the entry
                    // in the list.
                    try
                    {
                        File.Delete(file.FileName);
                    }
                    catch (IOException e)
                    {
                        Messenger.Default.Send(new ShowWarningParam(e.Message));
                        return;
                    }
                }

                // The entry is removed from the list even if the file was missing.
                RemoveFromList.Execute(param);
            }
        }

        /// <summary>
        /// A RecentFile is passed on even if its file is gone, so OnFileSelected can warn about it.
        /// A string path that doesn't exist is ignored with no warning.
        /// </summary>
        void ExecuteLoadFile(object param)
        {
            if (param is RecentFile selectedFile)
            {
                Messenger.Default.Send(new CheckSiteNotModifiedMessageParam(selectedFile.FileName, OnFileSelected));
            }
            else
            {
                if (param is string filename && File.Exists(filename))
                {
                    Messenger.Default.Send(new CheckSiteNotModifiedMessageParam(filename, OnFileSelected));
                }
            }
        }

        void ExecutePinOrUnPinFile(object param)
        {
            if (param is RecentFile file)
            {
                // Removing the entry first keeps the search below from finding the entry itself. A
                // pinned entry goes to the top. An unpinned one goes just before the first
                // unpinned entry, or to the end if all are pinned. Example: in [P1, P2, U1],
                // unpinning P1 gives [P2, P1, U1]; pinning U1 instead gives [U1, P1, P2].
                RecentFiles.Remove(file);
                file.IsPinned = !file.IsPinned;

                int index = 0;
                if (!file.IsPinned)
                {
                    index = RecentFiles.Count;
                    for (int i = 0; i < RecentFiles.Count; ++i)
                    {
                        if (!RecentFiles[i].IsPinned)
                        {
                            index = i;
                            break;
                        }
                    }
                }

                RecentFiles.Insert(index, file);
            }
        }

        void ExecuteRemoveFromList(object param)
        {
            if (param is RecentFile file && RecentFiles.Contains(file))
                RecentFiles.Remove(file);

            // The selection is cleared even when nothing was removed.
            SelectedFile = null;
        }

        void ExecuteSaveSite(object param)
        {
            // If plain Save is not allowed, this requests Save As instead. SaveSiteAlt shares this
            // handler, but its enabled state comes from the Save As check.
            Messenger.Default.Send(new SaveSiteMessageParam(CanSaveSite(param) == false));
        }

        void ExecuteSaveSiteAs(object param)
        {
            // Requests Save As unconditionally; whether that is possible is left to the command's
            // enabled check.
            Messenger.Default.Send(new SaveSiteMessageParam(true));
        }
    }
}
