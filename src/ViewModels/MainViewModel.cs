/*
 * Owns the open site and reacts to messenger messages about it. Taking a new site snapshots its
 * XML, clears the selected beacon and broadcasts the beacon list. Saving refreshes the snapshot.
 * The site counts as modified when its current XML differs from the snapshot. Before another file
 * is loaded, a modified site triggers a yes/no query, and the load callback runs only on yes.
 * After a ping table recalculation, the beacon list is sent again.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using IndoorPositioningSystem.Properties;

namespace IndoorPositioningSystem.ViewModels
{
    /// <summary>
    /// Holds the open site and answers the messages about it: open, check, save, the beacons, the
    /// ping table and the selected beacon.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        private Site site;
        private Beacon selectedBeacon;

        /// <summary>
        /// The site as it was opened or last saved, to tell whether it has changed since.
        /// </summary>
        private string savedSite;

        public MainViewModel()
        {
            Messenger.Default.Register<Site>(this, OnSite);
            Messenger.Default.Register<CheckSiteNotModifiedMessageParam>(this, OnCheckSiteNotModified);
            Messenger.Default.Register<CanSaveSiteMessageParam>(this, OnCanSaveSite);
            Messenger.Default.Register<SaveSiteMessageParam>(this, OnSaveSite);
            Messenger.Default.Register<RequestCurrentBeaconConfigurationMessageParam>(this, OnRequestCurrentBeaconConfiguration);
            Messenger.Default.Register<CalculatePingTableParam>(this, OnCalculatePingTable);
            Messenger.Default.Register<(Beacon, string)>(this, OnBeaconMessage);
            // Starts with an empty generic site whose snapshot matches it, so it counts as
            // unmodified.
            OnSite(new Site(VariantType.Generic));
        }

        public Site Site
        {
            get => site;
            private set
            {
                site = value;
                RaisePropertyChanged(nameof(Site));
            }
        }

        public Beacon SelectedBeacon
        {
            get => selectedBeacon;
            set
            {
                selectedBeacon = value;
                RaisePropertyChanged(nameof(SelectedBeacon));
            }
        }

        /// <summary>
        /// Compares the full serialized XML, so a change to any serialized property, including
        /// beacon fields and the ping table, counts; FileName is XmlIgnore and does not.
        /// </summary>
        private bool IsSiteModified => Site.ToXml() != savedSite;

        private void OnSite(Site newSite)
        {
            // The snapshot is taken first, so the incoming site starts out unmodified.
            savedSite = newSite.ToXml();
            Site = newSite;
            SelectedBeacon = null;
            SendBeacons();
        }

        private void OnCheckSiteNotModified(CheckSiteNotModifiedMessageParam param)
        {
            if (!IsSiteModified)
            {
                param.OnFileLoad(param.FileToLoad);
                return;
            }

            Messenger.Default.Send(new YesNoQueryMessageParam(Resources.SiteModifiedQuery, discard =>
            {
                if (discard)
                    param.OnFileLoad(param.FileToLoad);
            }));
        }

        private void OnCanSaveSite(CanSaveSiteMessageParam param)
        {
            // Save As needs only a site; a plain save also needs a file name, which a never-saved
            // site lacks.
            param.OnAnswer(param.IsSaveAs ? Site != null : Site?.FileName != null);
        }

        private void OnSaveSite(SaveSiteMessageParam param)
        {
            // A site with no file name goes through the file dialog, just as Save As does.
            if (param.SaveAs || Site.FileName == null)
                Messenger.Default.Send(new FileBrowseMessageParam(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Resources.FileFilter, SaveSite, true));
            else
                SaveSite(Site.FileName);
        }

        private void SaveSite(string fileName)
        {
            Site.Save(fileName);
            // The snapshot is refreshed after writing, so the site counts as unmodified again.
            savedSite = Site.ToXml();
            Messenger.Default.Send(new UpdateRecentFileListMessage(fileName, true));
        }

        private void OnRequestCurrentBeaconConfiguration(RequestCurrentBeaconConfigurationMessageParam param)
        {
            // ToArray copies the list, but the beacon objects themselves are shared with the site.
            param.RequestBeaconConfiguration(Site.SystemConfiguration.Beacons.ToArray());
        }

        private void OnCalculatePingTable(CalculatePingTableParam param)
        {
            Site.CalculatePingTable();
            SendBeacons();
        }

        private void OnBeaconMessage((Beacon beacon, string action) message)
        {
            // Any other action string on this tuple message is ignored here.
            if (message.action == "SetAsSelected")
                SelectedBeacon = message.beacon;
        }

        private void SendBeacons()
        {
            // Sends the site's own list, not a copy; the explicit IList<Beacon> type decides which
            // registered receivers get it.
            Messenger.Default.Send<IList<Beacon>>(Site.SystemConfiguration.Beacons);
        }
    }
}
