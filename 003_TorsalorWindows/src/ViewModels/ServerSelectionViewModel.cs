/*
 * Drives the server picker. It keeps the loaded server list and the user's alarm and filter
 * choices, and rebuilds the grouped categories the view shows. Data comes in through subscribed
 * events: user details decide which options are offered, server lists are stored, policy updates
 * can force alarm servers, and a selection request restores saved settings, builds the list and
 * navigates here. While the screen is active, changes to the alarm, best-server or filter
 * properties rebuild the list through OnPropertyChanged. Picking a server saves the choices,
 * publishes the server and returns to the main view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Torsalor.Utilities;
using Torsalor.Windows.Events;
using Torsalor.Windows.Models;
using Torsalor.Windows.Mvvm;
using Torsalor.Windows.Properties;

namespace Torsalor.Windows.ViewModels
{
    public sealed class ServerSelectionViewModel : ViewModelBase
    {
        private bool _cyberAlarm;
        private bool _canFilter;
        private bool _cyberAlarmAvailable;
        private bool _cyberAlarmEnabled;
        private bool _filtersSelected;
        private bool _filterStreaming;
        private bool _filterP2P;
        private bool _hasB2B;
        private bool _filterB2B;
        private bool _bestServer;
        /// <summary>
        /// True only from the end of OnServerSelection until the next navigation. OnPropertyChanged
        /// uses it so property changes made during setup or by other events do not rebuild the
        /// list.
        /// </summary>
        private bool _selectionActive;

        public DelegateCommand BackCommand { get; }
        public DelegateCommand ToggleCyberAlarmCommand { get; }
        public DelegateCommand ToggleP2PFilterCommand { get; }
        public DelegateCommand ToggleStreamingFilterCommand { get; }
        public DelegateCommand ToggleB2BFilterCommand { get; }
        public DelegateCommand<ServerCategoryItemModel> ToggleFavouriteCommand { get; }
        public DelegateCommand<ServerCategoryItemModel> SelectServerCommand { get; }

        public bool CyberAlarm
        {
            get => _cyberAlarm;
            set => SetProperty(ref _cyberAlarm, value);
        }
        public bool CanFilter
        {
            get => _canFilter;
            set => SetProperty(ref _canFilter, value);
        }
        public bool CyberAlarmAvailable
        {
            get => _cyberAlarmAvailable;
            set => SetProperty(ref _cyberAlarmAvailable, value);
        }
        public bool CyberAlarmEnabled
        {
            get => _cyberAlarmEnabled;
            set => SetProperty(ref _cyberAlarmEnabled, value);
        }
        public bool FiltersSelected
        {
            get => _filtersSelected;
            set => SetProperty(ref _filtersSelected, value);
        }
        public bool FilterStreaming
        {
            get => _filterStreaming;
            set
            {
                // FiltersSelected is recomputed from the incoming value and the other two filters,
                // so it is true whenever any filter is on. For example, turning streaming off
                // while P2P is on leaves it true.
                SetProperty(ref _filtersSelected, value || _filterP2P || _filterB2B, nameof(FiltersSelected));
                SetProperty(ref _filterStreaming, value);
            }
        }
        public bool FilterP2P
        {
            get => _filterP2P;
            set
            {
                // Same rule as FilterStreaming: FiltersSelected is the OR of all three filters,
                // using the new P2P value.
                SetProperty(ref _filtersSelected, _filterStreaming || value || _filterB2B, nameof(FiltersSelected));
                SetProperty(ref _filterP2P, value);
            }
        }
        public bool HasB2B
        {
            get => _hasB2B;
            set => SetProperty(ref _hasB2B, value);
        }
        public bool FilterB2B
        {
            get => _filterB2B;
            set
            {
                // Same rule again, using the new B2B value.
                SetProperty(ref _filtersSelected, _filterStreaming || _filterP2P || value, nameof(FiltersSelected));
                SetProperty(ref _filterB2B, value);
            }
        }
        public bool BestServer
        {
            get => _bestServer;
            set => SetProperty(ref _bestServer, value);
        }

        public ObservableCollection<ServerCategoryModel> ServerCategories { get; }
        public ServerModel SelectedServer { get; set; }

        /// <summary>
        /// Null until a ServersLoadedEvent arrives, and null again after logout. BuildServerList
        /// does nothing while it is null.
        /// </summary>
        private IEnumerable<ServerModel> AllServers { get; set; }

        private NavigateEvent NavigateEvent { get; }
        private ServerSelectedEvent ServerSelectedEvent { get; }

        public ServerSelectionViewModel()
        {
            CanFilter = true;
            ServerCategories = new ObservableCollection<ServerCategoryModel>();

            NavigateEvent = Events.Get<NavigateEvent>();
            ServerSelectedEvent = Events.Get<ServerSelectedEvent>();

            BackCommand = new DelegateCommand(() => { NavigateEvent.Publish<MainViewModel>(); });
            ToggleCyberAlarmCommand = new DelegateCommand(() => { CyberAlarm = !CyberAlarm; });
            ToggleP2PFilterCommand = new DelegateCommand(() => { FilterP2P = !FilterP2P; });
            ToggleStreamingFilterCommand = new DelegateCommand(() => { FilterStreaming = !FilterStreaming; });
            ToggleB2BFilterCommand = new DelegateCommand(() => { FilterB2B = !FilterB2B; });
            ToggleFavouriteCommand = new DelegateCommand<ServerCategoryItemModel>(OnToggleFavourite);
            SelectServerCommand = new DelegateCommand<ServerCategoryItemModel>(OnSelectServer);

            // Every navigation, including the one this view model publishes for itself, marks the
            // selection screen as inactive.
            NavigateEvent.Subscribe(o => { _selectionActive = false; });

            Events.Get<UserLoadedEvent>().Subscribe(OnUserLoaded);
            Events.Get<ServersLoadedEvent>().Subscribe(OnServersLoaded);
            Events.Get<ServerSelectionEvent>().Subscribe(OnServerSelection);
            Events.Get<PolicyUpdateEvent>().Subscribe(OnPolicyUpdate);
            Events.Get<LoggedOutEvent>().Subscribe(OnLoggedOut);
        }

        /// <summary>
        /// Does nothing unless the screen is active. A change to CanFilter that turns it off clears
        /// all three filters. A change to BestServer, CyberAlarm or any filter recomputes CanFilter
        /// and rebuilds the list.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            if (!_selectionActive)
            {
                return;
            }

            switch (propertyName)
            {
                case nameof(CanFilter):
                    if (!CanFilter)
                    {
                        FilterP2P = false;
                        FilterStreaming = false;
                        FilterB2B = false;
                    }
                    break;
                case nameof(BestServer):
                case nameof(CyberAlarm):
                case nameof(FilterStreaming):
                case nameof(FilterP2P):
                case nameof(FilterB2B):
                    // Filtering is allowed only when alarm servers are not shown. For example,
                    // CyberAlarm true gives CanFilter false, and once that change is reported the
                    // case above clears the filters.
                    CanFilter = !CyberAlarm;
                    BuildServerList();
                    break;
            }
        }

        private void OnServerSelection(ServerModel obj)
        {
            // Restores the saved grouping mode. When obj is null, CyberAlarm, CanFilter and
            // SelectedServer keep their current values.
            BestServer = Settings.BestServer;
            if (obj != null)
            {
                if (!CyberAlarmAvailable)
                {
                    CyberAlarm = false;
                }
                else
                {
                    // Without alarm access, alarm mode is off. With access, it is forced on when
                    // the policy disabled the toggle (CyberAlarmEnabled false); otherwise it
                    // follows the current server. For example, enabled with obj.IsAlarms false
                    // gives CyberAlarm false and CanFilter true.
                    CyberAlarm = !CyberAlarmEnabled || obj.IsAlarms;
                }
                CanFilter = !CyberAlarm;
                SelectedServer = obj;
            }
            // Saved filters are restored only when filtering is allowed, so an alarm view always
            // starts with all three off.
            FilterStreaming = CanFilter && Settings.FilterStreaming;
            FilterP2P = CanFilter && Settings.FilterP2P;
            FilterB2B = CanFilter && Settings.FilterB2B;
            BuildServerList();
            NavigateEvent.Publish<ServerSelectionViewModel>();
            // Must come after the navigate publish, because the NavigateEvent handler from the
            // constructor sets this flag back to false on every navigation.
            _selectionActive = true;
        }
        private void OnToggleFavourite(ServerCategoryItemModel obj)
        {
            // Every server in the item takes the inverse of the item's state. In country mode an
            // item counts as favourite if any of its servers is, so toggling a partly favourite
            // country clears all of its servers.
            obj.Servers.ForEach(s => { s.IsFavourite = !obj.IsFavourite; });
            BuildServerList();
        }
        private void OnSelectServer(ServerCategoryItemModel obj)
        {
            // The current choices are written and saved to Settings before the server is
            // published.
            Settings.BestServer = BestServer;
            Settings.FilterStreaming = FilterStreaming;
            Settings.FilterP2P = FilterP2P;
            Settings.FilterB2B = FilterB2B;
            Settings.Save();
            // For a country item this is the first server of the group.
            SelectedServer = obj.Servers.FirstOrDefault();
            ServerSelectedEvent.Publish(SelectedServer);
            NavigateEvent.Publish<MainViewModel>();
        }
        private void BuildServerList()
        {
            // No-op until servers are loaded. After that, the collection is cleared and refilled
            // on every call.
            if (AllServers == null)
            {
                return;
            }
            ServerCategories.Clear();
            List<ServerCategoryModel> categories = new List<ServerCategoryModel>();

            List<ServerCategoryItemModel> serverItems;
            // A server must match CyberAlarm exactly, so alarm mode shows only alarm servers and
            // normal mode shows none. When any filter is on, the server needs at least one of the
            // chosen features. For example, with P2P and Streaming on, a streaming-only server
            // passes.
            IEnumerable<ServerModel> filteredServers = AllServers.Where(s => s.IsAlarms == CyberAlarm &&
                (!FiltersSelected || (FilterP2P && s.IsP2P) || (FilterB2B && s.IsB2B) || (FilterStreaming && s.IsStreaming)));

            // Country mode makes one item per GroupedName. The item is selected if any server in
            // the group equals SelectedServer.
            if (BestServer)
            {
                // If creating a list of Countries, group by servers within one country

                serverItems = filteredServers
                .GroupBy(s => s.GroupedName)
                .Select(s => new ServerCategoryItemModel
                {
                    Name = s.Key,
                    IsFavourite = s.Any(i => i.IsFavourite),
                    IsSelected = s.Any(i => i.Equals(SelectedServer)),
                    Servers = s.ToArray()
                })
                .OrderBy(i => i.Name)
                .ToList();
            }
            else
            {
                // If creating a list of Servers, group by server
                serverItems = filteredServers
                .Select(s => new ServerCategoryItemModel
                {
                    Name = s.Name,
                    Country = s.GroupedName,
                    Tags = s.Tags.Select(t => this["Label_" + t] ?? t),
                    IsFavourite = s.IsFavourite,
                    IsSelected = s.Equals(SelectedServer),
                    Servers = new[] { s }
                })
                .OrderBy(i => i.Name)
                .ToList();
            }

            // The Selected category is built from SelectedServer itself, so it appears even when
            // the current filters exclude that server. In country mode it holds only that single
            // server under its country name.
            if (SelectedServer != null)
            {
                ServerCategoryModel selected = new ServerCategoryModel { Name = Resources.Label_Selected };
                if (BestServer)
                {
                    selected.Items.Add(new ServerCategoryItemModel
                    {
                        Name = SelectedServer.GroupedName,
                        IsFavourite = SelectedServer.IsFavourite,
                        IsSelected = true,
                        Servers = new[] { SelectedServer }
                    });
                }
                else
                {
                    selected.Items.Add(new ServerCategoryItemModel
                    {
                        Name = SelectedServer.Name,
                        Country = SelectedServer.GroupedName,
                        Tags = SelectedServer.Tags.Select(t => this["Label_" + t] ?? t),
                        IsFavourite = SelectedServer.IsFavourite,
                        IsSelected = SelectedServer.Equals(SelectedServer),
                        Servers = new[] { SelectedServer }
                    });
                }
                categories.Add(selected);
            }
            // Favourite items are added here without checking IsSelected, so a favourite that is
            // also selected shows up under both Selected and Favourites.
            if (serverItems.Any(i => i.IsFavourite))
            {
                ServerCategoryModel favourites = new ServerCategoryModel { Name = Resources.Label_Favourites };

                serverItems.Where(i => i.IsFavourite).ForEach(favourites.Items.Add);
                categories.Add(favourites);
            }
            if (BestServer)
            {
                // Selected items are left out here because the Selected category already lists
                // them.
                if (serverItems.Any(i => !i.IsSelected))
                {
                    ServerCategoryModel others = new ServerCategoryModel { Name = Resources.Label_Countries };
                    serverItems.Where(i => !i.IsSelected).ForEach(others.Items.Add);
                    categories.Add(others);
                }
            }
            else
            {
                // One category per distinct country, in name order. Each holds that country's
                // non-selected items, already sorted by name.
                foreach (string country in serverItems.Where(i => !i.IsSelected).Select(i => i.Country).Distinct().OrderBy(i => i))
                {
                    ServerCategoryModel categoryModel = new ServerCategoryModel { Name = country };
                    serverItems.Where(i => !i.IsSelected && i.Country == country).ForEach(categoryModel.Items.Add);
                    categories.Add(categoryModel);
                }
            }

            // The final order is Selected, then Favourites, then countries (or the single
            // Countries category).
            categories.ForEach(ServerCategories.Add);
        }
        private void OnUserLoaded(UserModel obj)
        {
            CyberAlarmAvailable = obj.HasAlarms;
            // Controls whether the B2B filter is offered.
            HasB2B = obj.IsB2B;
            // Users without business access, who have no business filter to see, have it reset.
            if (!obj.IsB2B)
            {
                FilterB2B = false;
            }
        }
        private void OnServersLoaded(IEnumerable<ServerModel> obj)
        {
            // Only stores the list. It is built at the next selection request or policy update.
            AllServers = obj;
        }
        private void OnPolicyUpdate(Policy policy)
        {
            // A policy with FilterCA disables the toggle, forces alarm mode and blocks filtering.
            // A policy without it only re-enables the toggle and leaves CyberAlarm unchanged.
            CyberAlarmEnabled = !policy.FilterCA;
            if (policy.FilterCA)
            {
                CyberAlarm = true;
                CanFilter = false;
                ServerModel selected = SelectedServer;
                if (AllServers != null && (selected == null || !selected.IsAlarms))
                {
                    // A non-alarm or missing selection is replaced by the first alarm server, or
                    // by null if there is none. The list is rebuilt only in this case.
                    SelectedServer = AllServers.FirstOrDefault(s => s.IsAlarms);
                    BuildServerList();
                }
            }
        }
        private void OnLoggedOut()
        {
            // With AllServers null, later rebuilds do nothing until new servers load.
            // SelectedServer and the filter flags are kept.
            AllServers = null;
            ServerCategories.Clear();
        }
    }
}
