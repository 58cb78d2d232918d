/*
 * Displays one dummy element row of the KPI dashboard list in an Android RecyclerView. The
 * constructor looks up the row's layout, indentation spacer and background view, then defers the
 * bindings until a view model is attached. The bindings drive the background colour and bottom
 * margin from the view model. Each time the row is attached to the window, the spacer's width is
 * set from the element's tree level.
 */
#nullable enable

using System.Drawing;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Pelmerel.Mobile.Commons;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Converters;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Plugin.Color.Platforms.Android;
using MvvmCross.Plugin.Color.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.KpiDashboard
{
    [Register("pelmerel.mobile.deltamasterlight.ui.kpidashboard.dummyelementcell")]
    class DummyElementCell : TypedMvxRecyclerViewHolder<DummyElementVm>
    {
        #region Private member

        private LinearLayout? _tableItem_DummyElement;
        private Android.Widget.Space? _dummyElementsCellIndent;
        private BaseView? _dummyElementsCellBackground;

        /// <summary>
        /// Indentation in dp, counted from tree level 3: a level of 5 gives 2 * IndentationWidth,
        /// and a missing view model gives 0.
        /// </summary>
        private int Indentation => (LastKnownDataContext?.TreeLevel - 3).GetValueOrDefault() * CommonViews.Ui.IndentationWidth;

        #endregion
        #region Constructor

        public DummyElementCell(View itemView, IMvxAndroidBindingContext context)
            : base(itemView, context)
        {
            _tableItem_DummyElement = itemView.FindViewById<LinearLayout>(Resource.Id.dummyElementsCellLayout);
            _dummyElementsCellIndent = _tableItem_DummyElement.FindViewById<Android.Widget.Space>(Resource.Id.dummyElementsCellIndentation);
            _dummyElementsCellBackground = _tableItem_DummyElement.FindViewById<BaseView>(Resource.Id.dummyElementsCellBackground);

            // CreateBindings runs only once a data context exists, so the bindings always have a
            // view model to read.
            this.DelayBind(CreateBindings);
        }

        #endregion
        #region Create bindings

        private void CreateBindings()
        {
            // Bindings for DummyElementCell.
            var set = this.CreateBindingSet<DummyElementCell, DummyElementVm>();
            // Gray is used when the colour can't be taken from the view model.
            set.Bind(_dummyElementsCellBackground).For(g => g.BindBackgroundColor()).To(vm => vm.BackgroundColor).WithConversion<ColorToColorConverter>().WithFallback(System.Drawing.Color.FromArgb(Android.Graphics.Color.Gray).ToNativeColor());

            // BottomSpacing is in dp and is converted to pixels before it becomes the bottom
            // margin.
            set.Bind(_tableItem_DummyElement).For(c => c.BindMarginBottom()).To(vm => vm.BottomSpacing).WithConversion<IntegerDpToPxConverter>();

            set.Apply();
        }

        #endregion

        public override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            // Without a view model there is no tree level, so the spacer is left unchanged.
            if (DataContext == null)
                return;

            // Levels below 3 give a negative value and are skipped, so the spacer keeps its
            // current width.
            if (Indentation >= 0)
            {
                var indentPxFromDp = (int)Util.GetPxFromDp(Indentation);
                if (_dummyElementsCellIndent?.LayoutParameters is LinearLayout.LayoutParams layoutParams && layoutParams.Width != indentPxFromDp)
                    layoutParams.Width = indentPxFromDp;
            }
        }

        #region IMvxRecyclerViewHolder
        #region IDisposable Support

        protected override void Dispose(bool disposing)
        {
            // The view references are cleared only while the Java peer is still valid.
            if (PeerReference.IsValid)
            {
                _tableItem_DummyElement = null;
                _dummyElementsCellIndent = null;
                _dummyElementsCellBackground = null;
            }

            base.Dispose(disposing);
        }

        #endregion
        #endregion
    }
}
