/*
 * Builds the settings rows for the data language and region from the language service and writes
 * every new selection back to it at once. The constructor creates both selectable items from the
 * stored values, then subscribes to their PropertyChanged so that a change of SelectedIndex saves
 * the choice. A language change also clears the saved region and replaces the region list. The
 * last row raises an interaction that the view answers by opening the system settings, and closing
 * unsubscribes both handlers before navigating away.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Ardalis.GuardClauses;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Language;
using Pelmerel.Mobile.DeltaMasterLight.Core.Localization;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Settings.Language
{
    /// <summary>
    /// Lets the user choose the language (and region) of the dashboard data. The language of the
    /// app itself is changed in the system settings, which the last row opens.
    /// </summary>
    public class LanguageSettingsVm : MvxViewModel
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly ILanguageSettingsService _languageService;
        /// <summary>
        /// Carries no data; the view decides what to open when it is raised.
        /// </summary>
        private readonly MvxInteraction _systemSettingsInteraction = new MvxInteraction();
        private SelectableValuesItemVm _languageItem;
        private SelectableValuesItemVm _regionItem;
        private ObservableCollection<SettingsItemVm> _items;

        public LanguageSettingsVm(IMvxNavigationService navigationService, ILanguageSettingsService languageService)
        {
            _navigationService = Guard.Against.Null(navigationService, nameof(navigationService));
            _languageService = Guard.Against.Null(languageService, nameof(languageService));

            CloseCommand = new MvxAsyncCommand(CloseAsync);

            CreateItemViewModels();
        }

        public IMvxCommand CloseCommand { get; }

        /// <summary>
        /// Asks the view to open the system settings of the app.
        /// </summary>
        public IMvxInteraction SystemSettingsInteraction => _systemSettingsInteraction;

        public ObservableCollection<SettingsItemVm> Items
        {
            get => _items;
            private set => SetProperty(ref _items, value);
        }

        private void CreateItemViewModels()
        {
            var languages = _languageService.GetAvailableLanguages()
                .Select(l => new SelectableItem(l.Item1, l.Item2))
                .ToList();
            _languageItem = new SelectableValuesItemVm(Strings.Language, languages,
                new SelectableItem(_languageService.GetDataLanguage(), string.Empty));

            // The region list is built for the language the item actually selected, read back from
            // SelectedItem rather than from the service.
            var language = (string)_languageItem.SelectedItem.Value;
            _regionItem = new SelectableValuesItemVm(Strings.Region, GetRegions(language),
                new SelectableItem(_languageService.GetRegion(), string.Empty));
            // With one region or none there is nothing to choose, so the row is disabled; for
            // example, two regions enable it and one disables it.
            _regionItem.IsEnabled = _regionItem.Items.Count > 1;

            // Subscribed only after both items are fully set up, so nothing raised while they are
            // built writes back to the service.
            _languageItem.PropertyChanged += OnLanguageItemPropertyChanged;
            _regionItem.PropertyChanged += OnRegionItemPropertyChanged;

            Items = new ObservableCollection<SettingsItemVm>
            {
                _languageItem,
                _regionItem,
                new SpacingItemVm(),
                new SelectableLabelItemVm(Strings.AppLanguage, true, selectFunc: vm =>
                {
                    _systemSettingsInteraction.Raise();
                    return Task.CompletedTask;
                })
            };
        }

        private IList<SelectableItem> GetRegions(string language)
        {
            // Item1 of each pair from the service becomes the item's value and Item2 its label, in
            // the same order as for the languages.
            return _languageService.GetAvailableRegionsForLanguage(language)
                .Select(r => new SelectableItem(r.Item1, r.Item2))
                .ToList();
        }

        /// <summary>
        /// A region belongs to one language, so choosing another language clears the region before
        /// the new language is saved, and the region list is rebuilt for it.
        /// </summary>
        private void OnLanguageItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Every other property change of the item is ignored; only a new selected index counts
            // as a new choice.
            if (e.PropertyName != nameof(SelectableValuesItemVm.SelectedIndex))
                return;

            var language = (string)_languageItem.SelectedItem.Value;

            // The region is cleared before the language is saved, so the service never holds the
            // new language together with a region of the old one.
            _languageService.SetRegion(LanguageDefaults.EmptyRegion);
            _languageService.SetDataLanguage(language);

            _regionItem.Items = GetRegions(language);
            _regionItem.SelectedIndex = 0;
            _regionItem.IsEnabled = _regionItem.Items.Count > 1;
        }

        private void OnRegionItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(SelectableValuesItemVm.SelectedIndex))
                return;

            // Saves the selected region's Value, which is Item1 of the pair the service supplied.
            _languageService.SetRegion((string)_regionItem.SelectedItem.Value);
        }

        private async Task CloseAsync()
        {
            // Unsubscribing before closing keeps the item handlers from writing to the service
            // after the screen is gone, and releases this view model from the items' events.
            _languageItem.PropertyChanged -= OnLanguageItemPropertyChanged;
            _regionItem.PropertyChanged -= OnRegionItemPropertyChanged;
            await _navigationService.Close(this);
        }
    }
}
