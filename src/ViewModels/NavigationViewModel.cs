/*
 * Tracks which main view is shown and controls leaving the beacon view. Entering that view
 * snapshots the beacons through a request message. Leaving it stores the requested view and
 * compares the current beacons with the snapshot. If any position or ranging flag differs, it asks
 * the user whether to recalculate the ping table: yes recalculates and moves on, no opens the ping
 * table view. Views can also be switched by sending a NavigationViewType message.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;

namespace IndoorPositioningSystem.ViewModels
{
    public class NavigationViewModel : ViewModelBase
    {
        private NavigationViewType currentView = NavigationViewType.Site;
        /// <summary>
        /// Clones taken on entering the beacon view; empty until then.
        /// </summary>
        private Beacon[] BeaconsCopy { get; set; } = new Beacon[0];
        private NavigationViewType RequestedView { get; set; } = NavigationViewType.Site;
        public NavigationViewModel()
        {
            Messenger.Default.Register<NavigationViewType>(this, SetCurrentView);
        }

        public NavigationViewType CurrentView
        {
            get { return currentView; }
            set
            {
                if (value != currentView)
                {
                    // This is sent before the beacon check, so it goes out even when the switch is
                    // deferred.
                    if (value == NavigationViewType.Upload)
                        Messenger.Default.Send<(string, object)>(("Summary", null));

                    if (currentView == NavigationViewType.Beacon)
                    {
                        // currentView stays Beacon until a callback moves on, so without a reply
                        // the view doesn't change.
                        RequestedView = value;
                        Messenger.Default.Send(new RequestCurrentBeaconConfigurationMessageParam(OnLeaveBeaconView));
                    }
                    else
                    {
                        if (value == NavigationViewType.Beacon)
                            Messenger.Default.Send(new RequestCurrentBeaconConfigurationMessageParam(OnEnterBeaconView));
                        currentView = value;
                        RaisePropertyChanged("CurrentView");
                    }
                }
            }
        }

        void OnEnterBeaconView(Beacon[] beacons)
        {
            BeaconsCopy = new Beacon[beacons.Length];
            for (int i = 0; i < beacons.Length; i++)
            {
                // Each beacon is cloned so that edits made in the beacon view don't alter the
                // snapshot.
                BeaconsCopy[i] = beacons[i].Clone();
            }
        }

        void OnLeaveBeaconView(Beacon[] beacons)
        {
            bool recalculatePingTable = false;

            // First check for no change
            if (BeaconsCopy.Length == beacons.Length)
            {
                for (int i = 0; i < beacons.Length; i++)
                {
                    // Beacons are matched by index, so reordering them counts as a change. Other
                    // beacon properties are not compared.
                    if (Racelogic.Core.Maths.Compare(beacons[i].UpMetres, BeaconsCopy[i].UpMetres) != 0
                        || Racelogic.Core.Maths.Compare(beacons[i].XMetres, BeaconsCopy[i].XMetres) != 0
                        || Racelogic.Core.Maths.Compare(beacons[i].YMetres, BeaconsCopy[i].YMetres) != 0
                        || beacons[i].IsUsedForRanging != BeaconsCopy[i].IsUsedForRanging)
                    {
                        recalculatePingTable = true;
                        break;
                    }
                }
            }
            else
                recalculatePingTable = true;

            if (recalculatePingTable)
            {
                Messenger.Default.Send(new YesNoQueryMessageParam(Properties.Resources.BeaconsHaveChangedAutoCalculatePingTabeQuery,
                    OnRecalculatePingTableQuery));
            }
            else
            {
                currentView = RequestedView;
                RaisePropertyChanged("CurrentView");
            }
        }

        void OnRecalculatePingTableQuery(bool recalculatePingTable)
        {
            if (recalculatePingTable)
            {
                Messenger.Default.Send(new CalculatePingTableParam());
                currentView = RequestedView;
                RaisePropertyChanged("CurrentView");
            }
            else
            {
                // Declining opens the ping table view instead of the requested one.
                currentView = NavigationViewType.PingTable;
                RaisePropertyChanged("CurrentView");
            }
        }

        private void SetCurrentView(NavigationViewType view)
        {
            CurrentView = view;
        }
    }
}
