/*
 * Postpones binding the ping table's ItemsSource to the Site's PingTable until the table is shown
 * and laid out, and raises IsReady once the binding is in place. On each show without a source, a
 * one-shot LayoutUpdated handler binds at once for small sites, or else starts a 500 ms one-shot
 * timer whose callback binds on the UI dispatcher. A DataContext change, or a PingTable change
 * while hidden, clears the binding and IsReady so the next show rebinds. Site change subscriptions
 * move from the old DataContext to the new one.
 */
using System;
using System.ComponentModel;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace IndoorPositioningSystem.Views
{
    /// <summary>
    /// Interaction logic for PingTableView.xaml
    /// </summary>
    public partial class PingTableView : UserControl, INotifyPropertyChanged
    {
        #region Fields
        /// <summary>
        /// A System.Timers timer, so Elapsed runs off the UI thread, which is why binding goes
        /// through the dispatcher.
        /// </summary>
        private Timer timer;
        #endregion

        #region Event Handlers
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Event Raisers
        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Properties
        private bool isReady = false;
        /// <summary>
        /// Notifies listeners whenever the ItemsSource binding is set or cleared.
        /// </summary>
        public bool IsReady
        {
            get => isReady;
            private set
            {
                isReady = value;
                RaisePropertyChanged("IsReady");
            }
        }
        #endregion

        #region Constructors
        public PingTableView()
        {
            InitializeComponent();

            // AutoReset false makes Elapsed fire once per Start; Enabled false keeps it idle until
            // Ctrl_LayoutUpdated starts it.
            timer = new Timer(500.0)
            {
                AutoReset = false,
                Enabled = false
            };

            timer.Elapsed += Timer_Elapsed;
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            timer.Stop();
            SetPingTableItemsControlBinding();
        }

        private void SetPingTableItemsControlBinding()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Source is the DataContext at the moment of binding; IsAsync reads PingTable off
                // the UI thread.
                pingTableItemsControl.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("PingTable")
                {
                    Source = pingTableItemsControl.DataContext,
                    IsAsync = true
                });

                IsReady = true;
            });
        }

        private void ItemsControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is ItemsControl itemsControl)
            {
                // Dropping the binding makes the next show rebind against the new Site; while the
                // table is shown, it rebinds after the next layout pass.
                IsReady = false;

                BindingOperations.ClearBinding(itemsControl, ItemsControl.ItemsSourceProperty);

                // Detaching means a replaced Site can no longer clear this table's binding.
                if (e.OldValue is Site oldSite)
                {
                    oldSite.PropertyChanged -= Site_PropertyChanged;
                }

                if (e.NewValue is Site newSite)
                {
                    newSite.PropertyChanged += Site_PropertyChanged;
                    // When hidden, nothing is hooked here; TheGrid_IsVisibleChanged hooks layout
                    // on the next show.
                    if (itemsControl.IsVisible)
                        itemsControl.LayoutUpdated += Ctrl_LayoutUpdated;
                }
            }
        }

        private void Site_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A visible table keeps its binding; only a hidden one is cleared and rebinds when
            // shown.
            if (!pingTableItemsControl.IsVisible
                && string.Equals("PingTable", e.PropertyName))
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    IsReady = false;
                    BindingOperations.ClearBinding(pingTableItemsControl, ItemsControl.ItemsSourceProperty);
                });
            }
        }

        /// <summary>
        /// Runs once per hookup, since it unsubscribes first and LayoutUpdated otherwise fires
        /// after every layout pass.
        /// </summary>
        private void Ctrl_LayoutUpdated(object sender, EventArgs e)
        {
            pingTableItemsControl.LayoutUpdated -= Ctrl_LayoutUpdated;

            // With 3 beacons this binds on this pass; with 10 or more, or a DataContext that is
            // not a Site, it waits for the timer.
            if (pingTableItemsControl.DataContext is Site site && site.SystemConfiguration.Beacons.Count < 10)
            {
                SetPingTableItemsControlBinding();
            }
            else
            {
                // If the table was hidden meanwhile, nothing starts; the next show hooks layout
                // again.
                if (pingTableItemsControl.IsVisible)
                {
                    timer.Start();
                }
            }
        }
        #endregion

        #region Events Handlers

        private void TheGrid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any visibility change cancels a pending delayed bind, so hiding within 500 ms skips
            // that binding.
            timer.Stop();

            // The null ItemsSource check keeps an already bound table from being rebound when
            // shown again.
            if ((bool)e.NewValue && pingTableItemsControl.DataContext is Site && pingTableItemsControl.ItemsSource == null)
            {
                pingTableItemsControl.LayoutUpdated += Ctrl_LayoutUpdated;
            }
        }
        #endregion
    }
}
