/*
 * Holds the latest beacon list received by message and the map display settings, and toggles the
 * live-data connection. Beacons returns a filtered copy: IDs above 200 are dropped, and with
 * HideUnusedBeacons only ranging beacons remain. A change to HideUnusedBeacons,
 * MaximumBeaconsInRange, RoverHeight, ShowBeaconCoverage or UseGroundBounce goes through
 * SetProperty. SetProperty raises the property's change event and broadcasts the current coverage
 * setting.
 */
using CommonServiceLocator;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using Racelogic.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Racelogic.Core.Win;
using IndoorPositioningSystem.Properties;

namespace IndoorPositioningSystem.ViewModels
{
    public class MapViewModel : ViewModelBase
    {
        const byte MaximumFriendlyIdentifier = 200; //Used to know what beacons to not show

        /// <summary>
        /// The unfiltered list from the last beacon message; null until the first message arrives.
        /// </summary>
        List<Beacon> allBeacons;

        MainViewModel mvm = ServiceLocator.Current.GetInstance<MainViewModel>();
        bool isLiveModeEnabled = false;
        bool hideUnusedBeacons = false;
        LiveDataViewModel LiveData = null;
        int maximumBeaconsInRange = 65;
        double roverHeight = 1.5;
        DisplayBeaconCoverage showBeaconcoverage = DisplayBeaconCoverage.Off;
        bool useGroundBounce = false;

        public MapViewModel(LiveDataViewModel liveData)
        {
            Messenger.Default.Register<IList<Beacon>>(this, OnBeaconsChanged);
            ConnectDisconnect = new RacelogicCommand(ExecuteConnectDisconnect, CanConnectDisconnect);
            LiveData = liveData;
        }

        ~MapViewModel()
        {
            Messenger.Default.Unregister<IList<Beacon>>(this, OnBeaconsChanged);
        }

        public bool BeaconsAreAvailable { get { return allBeacons?.Count > 0; } }
        /// <summary>
        /// Counts the beacons used for ranging, treating a null list as zero. The next property
        /// counts the beacons not used.
        /// </summary>
        public bool BeaconsAreInUse { get { return (allBeacons?.Sum(b => b.IsUsedForRanging ? 1 : 0) ?? 0) > 0; } }
        public bool BeaconsAreNotInUse { get { return (allBeacons?.Sum(b => b.IsUsedForRanging ? 0 : 1) ?? 0) > 0; } }
        public ICommand ConnectDisconnect { get; private set; }
        public LatestData Data { get; private set; }

        public bool HideUnusedBeacons
        {
            get { return hideUnusedBeacons; }
            set { SetProperty(ref hideUnusedBeacons, value); }
        }

        public bool IsLiveModeEnabled
        {
            get { return isLiveModeEnabled; }
            internal set
            {
                if (value != isLiveModeEnabled)
                {
                    isLiveModeEnabled = value;
                    RaisePropertyChanged("IsLiveModeEnabled");
                }
            }
        }

        public int MaximumBeaconsInRange
        {
            get { return maximumBeaconsInRange; }
            set { SetProperty(ref maximumBeaconsInRange, value); }
        }

        public double RoverHeight
        {
            get { return roverHeight; }
            set { SetProperty(ref roverHeight, value); }
        }

        public DisplayBeaconCoverage ShowBeaconCoverage
        {
            get { return showBeaconcoverage; }
            set { SetProperty(ref showBeaconcoverage, value); }
        }

        public bool UseGroundBounce
        {
            get { return useGroundBounce; }
            set { SetProperty(ref useGroundBounce, value); }
        }

        internal List<Beacon> Beacons
        {
            get
            {
                // Example: with unused beacons hidden and three beacons, none of them ranging,
                // this returns null rather than an empty list. With one ranging beacon of ID 5 and
                // one of ID 210, the result holds only the ID 5 beacon.
                if (!BeaconsAreAvailable || (HideUnusedBeacons && !BeaconsAreInUse))
                    return null;

                return HideUnusedBeacons
                    ? allBeacons.Where(b => b.IsUsedForRanging && b.FriendlyIdentifier <= MaximumFriendlyIdentifier).ToList()
                    : allBeacons.Where(b => b.FriendlyIdentifier <= MaximumFriendlyIdentifier).ToList();
            }
            private set { allBeacons = value; }
        }

        bool CanConnectDisconnect(object param)
        {
            // Enabled while connected, so the user can disconnect. To connect, the parameter must
            // be a non-empty string, which is handed to LiveData.Connect.
            return IsLiveModeEnabled || !string.IsNullOrEmpty(param as string);
        }

        void ExecuteConnectDisconnect(object param)
        {
            IsLiveModeEnabled = !IsLiveModeEnabled; //It is automatically set back to false if connecting fails
            if (IsLiveModeEnabled)
            {
                if (!LiveData.Connect(param as string))
                {
                    Messenger.Default.Send(new ShowWarningParam(Resources.FailedToOpenComPort ?? ""));
                    // Reverting through the setter raises the change event again, so the UI
                    // returns to the disconnected state.
                    IsLiveModeEnabled = !IsLiveModeEnabled;
                }
            }
            else
            {
                LiveData.Disconnect(false);
            }
        }

        void OnBeaconsChanged(IList<Beacon> beacons)
        {
            // ToList copies the received list, so later changes the sender makes to its list are
            // not seen here.
            Beacons = beacons.ToList();
            RaisePropertyChanged("BeaconsAreAvailable");
            RaisePropertyChanged("BeaconsAreInUse");
            RaisePropertyChanged("BeaconsAreNotInUse");
            // This goes through the setter, so the change is also broadcast.
            if (!BeaconsAreInUse)
                ShowBeaconCoverage = DisplayBeaconCoverage.Off;
        }

        void SetProperty<T>(ref T property, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // Uses Equals on the boxed value. An unchanged value raises no event and sends no
            // message.
            if (!value.Equals(property))
            {
                property = value;
                RaisePropertyChanged(propertyName);
                // Sends the coverage field whichever property changed, so receivers of
                // DisplayBeaconCoverage hear about every settings change.
                Messenger.Default.Send(showBeaconcoverage);
            }
        }
    }
}
