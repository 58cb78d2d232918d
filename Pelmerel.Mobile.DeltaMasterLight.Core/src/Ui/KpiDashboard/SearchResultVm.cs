/*
 * Presents one row of an element search in the KPI dashboard. The row is either a real hit, a
 * "more results" row or a "no results" row, and these are told apart by negative sentinel ids in
 * StructureId and KpiId. The public constructor highlights the search term's words in the element
 * name. The two factories build placeholder rows whose message serves as both the name and the
 * highlighted text. Every command delegates to the parent SearchVm: selecting a hit reveals its
 * filter and display actions, while selecting the "more results" row runs a contains search again
 * with the stored term. HighlightedText carries the name together with (start, length) ranges for
 * the view to emphasise.
 */
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;
using Pelmerel.Mobile.DeltaMasterLight.Core.Localization;
using Mobile.Commons.Core.Mvx.ViewModels;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.ViewModels;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using Ardalis.GuardClauses;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard
{
    public class SearchResultVm : MvxViewModel, IDashboardCellViewModel
    {
        /// <summary>
        /// LightGrey serves as the row border and as the display button's background, while Grey
        /// backs the filter button.
        /// </summary>
        private static readonly Color LightGrey = Color.FromArgb(240, 240, 240);
        private static readonly Color Grey = Color.FromArgb(225, 225, 225);
        /// <summary>
        /// Sentinel ids for the placeholder rows; CanSelectItem expects real hits to have positive
        /// ids.
        /// </summary>
        private const int MoreResultsId = -1;
        private const int NoResultsId = -2;

        private readonly SearchVm _parent;
        private readonly string _searchTerm;

        private string _kpiName;
        private string _structureName;
        private HighlightedText _elementName;
        private bool _areActionsVisible;

        public static readonly string NameSeparator = " |";

        public ElementSearchResultDto SearchResult { get; }

        public int KpiId { get; }

        public SearchResultVm(SearchVm parent, ElementSearchResultDto searchResult, int kpiId, string searchTerm) : this(parent, searchResult, kpiId, searchTerm, searchTerm) { }

        /// <summary>
        /// textToHighlight can differ from searchTerm: the "more results" row highlights its own
        /// message but keeps the user's term for running the search again.
        /// </summary>
        private SearchResultVm(SearchVm parent, ElementSearchResultDto searchResult, int kpiId, string searchTerm, string textToHighlight)
        {
            _parent = Guard.Against.Null(parent, nameof(parent));
            SearchResult = Guard.Against.Null(searchResult, nameof(searchResult));
            KpiId = kpiId;
            _searchTerm = searchTerm;

            StructureName = searchResult.StructureDisplayName;
            SetUpElementName(searchResult.StructureElement.DisplayName, textToHighlight);

            SelectItemCommand = new MvxAsyncCommand(SelectItem, CanSelectItem);
            // Filtering only needs a structure id above -1, so a StructureId of 0 still enables
            // it; displaying additionally needs a KpiId above -1.
            AddAsFilterCommand = new MvxAsyncCommand(async () => { await _parent.AddSearchResultAsFilterAsync(SearchResult); }, () => SearchResult.StructureId > MoreResultsId);
            DisplayElementCommand = new MvxAsyncCommand(async () => { await _parent.DisplayFoundElementAsync(SearchResult, KpiId); }, () => SearchResult.StructureId > MoreResultsId && KpiId > MoreResultsId);
        }

        public static SearchResultVm CreateNoResult(SearchVm parent, bool canSearchMore)
        {
            var message = canSearchMore ? Strings.NoMatchingSearchResults : Strings.NoSearchResults;
            // The message is passed as both name and highlight, so the whole message is
            // highlighted. With both ids at -2, none of the three commands can execute.
            return new SearchResultVm(
                parent,
                new ElementSearchResultDto
                {
                    StructureId = NoResultsId,
                    StructureNameId = string.Empty,
                    StructureDisplayName = string.Empty,
                    StructureElement = new StructureElementDto { Id = message, DisplayName = message }
                },
                NoResultsId,
                message);
        }

        public static SearchResultVm CreateMoreResults(SearchVm parent, string searchTerm, bool hasResults)
        {
            var message = hasResults ? Strings.MoreSearchResults : Strings.SimilarSearchResults;
            // Ids of -1 make SelectItemCommand the only executable command, and it runs the search
            // with searchTerm rather than the message.
            return new SearchResultVm(parent,
                new ElementSearchResultDto
                {
                    StructureId = MoreResultsId,
                    StructureNameId = string.Empty,
                    StructureDisplayName = string.Empty,
                    StructureElement = new StructureElementDto { Id = message, DisplayName = message }
                },
                MoreResultsId,
                searchTerm,
                message);
        }

        #region Additional navigation options

        public IMvxAsyncCommand SelectItemCommand { get; }

        public string AddAsFilterTitle => Strings.DoFilter;

        public Color AddAsFilterBackgroundColor => Grey;

        public IMvxAsyncCommand AddAsFilterCommand { get; }

        public string DisplayElementTitle => Strings.DoDisplay;

        public Color DisplayElementBackgroundColor => LightGrey;

        public IMvxAsyncCommand DisplayElementCommand { get; }

        #endregion

        #region Labels

        public string KpiName
        {
            get => _kpiName;
            // The separator is appended on every set, so "Revenue" is stored as "Revenue |".
            // Assigning the getter's value back would add the separator a second time.
            set => SetProperty(ref _kpiName, value + NameSeparator);
        }

        public string StructureName
        {
            get => _structureName;
            set => SetProperty(ref _structureName, value);
        }

        public HighlightedText ElementName
        {
            get => _elementName;
            set => SetProperty(ref _elementName, value);
        }

        public bool AreActionsVisible
        {
            get => _areActionsVisible;
            set => SetProperty(ref _areActionsVisible, value);
        }

        #endregion

        #region Styling

        public Color BackgroundColor => Ui.White;

        public Color FontColor => Ui.DefaultFontColor;

        public Color BorderColor => LightGrey;

        public int CellHeight => 1;

        #endregion

        private void SetUpElementName(string elementName, string textToHighlight)
        {
            // An exact, case-sensitive match, as the placeholder rows produce, highlights the
            // whole string as one range.
            if (elementName == textToHighlight)
            {
                ElementName = new(elementName, (0, textToHighlight.Length));
                return;
            }

            // Words are matched in order: each search starts after the previous match, tracked in
            // start, which the lambda updates as ToArray enumerates. For example, name "North
            // Sales Region" with term "sales reg" gives (6,5), then the next search starts at 11
            // and gives (12,3).
            var start = 0;
            var highlightedParts = textToHighlight
                .Trim()
                .Split((char[])null, System.StringSplitOptions.RemoveEmptyEntries | System.StringSplitOptions.TrimEntries)
                .Select(textPart =>
                {
                    var index = elementName.IndexOf(textPart, start, System.StringComparison.OrdinalIgnoreCase);
                    start = index + textPart.Length;
                    return (index, textPart.Length);
                })
                .ToArray();
            ElementName = new HighlightedText(elementName, highlightedParts);
        }

        private async Task SelectItem()
        {
            if (SearchResult.StructureId == MoreResultsId && KpiId == MoreResultsId)
            {
                // Selecting the "more results" entry
                if (_parent.SearchElementsContainsCommand.CanExecute(_searchTerm))
                {
                    await _parent.SearchElementsContainsCommand.ExecuteAsync(_searchTerm);
                }
                return;
            }

            // Actions are hidden through the parent first and only then shown for this row, so the
            // visible action buttons end up on the row selected last.
            _parent.HideAllResultActions();
            AreActionsVisible = true;
        }

        private bool CanSelectItem()
        {
            // Only real hits with positive ids, or the "more results" row, can be selected; the
            // "no results" row, with both ids at -2, cannot.
            return (SearchResult.StructureId > 0 && KpiId > 0)
                   || (SearchResult.StructureId == MoreResultsId && KpiId == MoreResultsId); // More results entry
        }

        public record HighlightedText
        {
            public string Text { get; }

            /// <summary>
            /// List of (start,length) index pairs in Text to be highlighted
            /// </summary>
            public (int start, int length)[] HighlightedParts { get; }

            public Color HighlightColor { get; init; } = Color.Black;

            public HighlightedText(string text, params (int start, int length)[] highlightedParts)
            {
                // Text must be non-empty, and every range must end within it or an
                // InvalidOperationException is thrown; an empty list of ranges is accepted.
                Text = Guard.Against.NullOrEmpty(text, nameof(text));
                HighlightedParts = Guard.Against.Null(highlightedParts, nameof(highlightedParts));

                if (highlightedParts.Any(p => p.start + p.length > text.Length))
                {
                    throw new System.InvalidOperationException();
                }
            }

            /// <summary>
            /// HighlightedParts is compared by content with SequenceEqual, because default record
            /// equality would compare the arrays by reference.
            /// </summary>
            public virtual bool Equals(HighlightedText other)
            {
                if (other is null)
                {
                    return false;
                }

                if (ReferenceEquals(this, other))
                {
                    return true;
                }

                return Text == other.Text
                       && HighlightColor == other.HighlightColor
                       && HighlightedParts.SequenceEqual(other.HighlightedParts);
            }

            public override int GetHashCode()
            {
                return System.HashCode.Combine(Text, HighlightColor, HighlightedParts);
            }
        }
    }
}
