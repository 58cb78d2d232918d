/*
 * Drives the outer KPI table list. Each row is a TreeItem whose ModelObject is a KPI, a structures
 * row, an elements row or a search result, and the row's layout resource id selects one of four
 * cell classes. Binding runs the base MvvmCross binding first and then lets the cell create its
 * own bindings. Item ids are derived from each row's view model so the RecyclerView can track rows
 * across data changes.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Pelmerel.Mobile.Commons;
using Pelmerel.Mobile.DeltaMasterLight.Core.Common.DataStructures;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Extensions;
using Pelmerel.Mobile.DeltaMasterLight.Ui.KpiDashboard;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.DroidX.RecyclerView.ItemTemplates;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Adapters
{
    [Android.Runtime.Register("pelmerel.mobile.deltamasterlight.ui.common.adapters.kpitablesourceadapter")]
    public class KpiTableSourceAdapter : MvxRecyclerAdapter
    {


        #region Constructor
        public KpiTableSourceAdapter(IMvxAndroidBindingContext bindingContext)
            : base(bindingContext)
        {
            // Stable ids depend on GetItemId below; each construction of this adapter also sets up
            // the view holder pools of three cell types.
            HasStableIds = true;

            KpiStructuresCell.InitViewHolderPool();
            KpiElementsCell.InitViewHolderPool();
            ElementCell.InitViewHolderPool();
        }
        #endregion


        #region Public Methods

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var bindingContext = new MvxAndroidBindingContext(parent.Context, BindingContext?.LayoutInflaterHolder, null);
            var itemView = InflateViewForHolder(parent, viewType, bindingContext);

            switch (viewType)
            {
                case Resource.Layout.kpizelle_elements:
                    return new KpiElementsCell(itemView, bindingContext);
                case Resource.Layout.kpizelle_structures:
                    return new KpiStructuresCell(itemView, bindingContext);
                case Resource.Layout.kpizelle_kpi_fragment:
                    return new KpiCell(itemView, bindingContext);
                case Resource.Layout.kpizelle_search_result:
                    return new SearchResultCell(itemView, bindingContext);
                default:
                    throw new ArgumentOutOfRangeException(nameof(viewType), viewType,
                                                          "Not registered type: " + viewType.ToString());
            }
        }

        /// <summary>
        /// The base call sets the data context first, which ParentCalledCreateBindings needs. KPI
        /// rows get the fixed value-group height, which stays 0 unless
        /// KpiTableKpiGroupColumnAdapter.Initialize has run. Search results need nothing more, and
        /// unknown holders throw.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            base.OnBindViewHolder(holder, position);
            switch (holder)
            {
                case KpiStructuresCell kpiStructuresCell:
                    {
                        kpiStructuresCell.ParentCalledCreateBindings();
                    }
                    break;
                case KpiElementsCell kpiElementsCell:
                    kpiElementsCell.ParentCalledCreateBindings();
                    break;
                case KpiCell kpiCell:
                    kpiCell.ItemView.SetHeight(KpiTableKpiGroupColumnAdapter.SummedFixValuesForValueGroup);
                    kpiCell.ParentCalledCreateBindings();
                    break;
                case SearchResultCell _:
                    break;
                default:
                    throw new ArgumentException("Unknown cell type " + holder.GetType().Name);
            }
        }

        /// <summary>
        /// Derives a row id from the row's view model; a row without a TreeItem, or with any other
        /// model type, gets -1.
        /// </summary>
        public override long GetItemId(int position)
        {
            switch (GetItem(position) is TreeItem treeItem ? treeItem.ModelObject : null)
            {
                case KpiVm kpi: return kpi.Kpi.Id;
                case StructuresVm structures: return Util.Concat(structures.SelectedStructure.KpiId, structures.HorizontalScrollGroupId.GetHashCode());
                case ElementsVm elements: return elements.Id;
                // Joins the decimal forms of the KPI id (-1 becomes 0) and the structure id
                // (negatives become 0). KPI 12 with structure 345 gives "12345", and KPI -1 with
                // structure 7 gives "07", which parses to 7.
                case SearchResultVm searchRes:
                    return Util.Concat(
                        ParseOrHash(string.Concat(searchRes.KpiId == -1 ? 0 : searchRes.KpiId,
                                                searchRes.SearchResult.StructureId < 0 ? 0 : searchRes.SearchResult.StructureId)),
                        searchRes.SearchResult.StructureElement.Id.GetHashCode());
                default: return -1;
            }
        }

        /// <summary>
        /// Digits that do not fit an int, for example more than ten of them, fall back to the
        /// string's hash code.
        /// </summary>
        private static int ParseOrHash(string digits)
        {
            return int.TryParse(digits, out var value) ? value : digits.GetHashCode();
        }

        /// <summary>
        /// When disposing, clearing the item template selector releases this adapter's reference to
        /// it before base disposal runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ItemTemplateSelector = null;
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
