using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.CommonViews
{
    /// <summary>
    /// Indeterminate progress dialog.
    /// </summary>
    [Register("pelmerel.mobile.deltamasterlight.ui.commonviews.activityindicatordialog")]
    public class ActivityIndicatorDialog : Dialog
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ActivityIndicatorDialog"/> class.
        /// </summary>
        /// <param name="context">Context.</param>
        /// <param name="cancelable">cancelable.</param>
        /// <param name="cancelHandler">cancelHandler.</param>
        protected ActivityIndicatorDialog(Context context, bool cancelable, EventHandler cancelHandler) : base(context, cancelable, cancelHandler)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivityIndicatorDialog"/> class.
        /// </summary>
        /// <param name="javaReference">Java reference.</param>
        /// <param name="transfer">Transfer.</param>
        protected ActivityIndicatorDialog(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivityIndicatorDialog"/> class.
        /// </summary>
        /// <param name="context">Context.</param>
        public ActivityIndicatorDialog(Context context) : base(context)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivityIndicatorDialog"/> class.
        /// </summary>
        /// <param name="context">Context.</param>
        /// <param name="cancelable">cancelable.</param>
        /// <param name="cancelListener">Cancel listener.</param>
        protected ActivityIndicatorDialog(Context context, bool cancelable, IDialogInterfaceOnCancelListener cancelListener)
            : base(context, cancelable, cancelListener)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivityIndicatorDialog"/> class.
        /// </summary>
        /// <param name="context">Context.</param>
        /// <param name="themeResId">Theme resource Identifier.</param>
        public ActivityIndicatorDialog(Context context, int themeResId) : base(context, themeResId)
        {
        }

        /// <summary>
        /// The content is a single ActivityIndicatorView that is built in code, so no layout
        /// resource is needed.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(new ActivityIndicatorView(Context));
            // The transparent background and the cleared dim flag leave only the spinner visible.
            // The screen behind is neither framed nor darkened.
            Window.SetBackgroundDrawableResource(Android.Resource.Color.Transparent);
            // This must run after SetContentView, because Window is only configured once
            // base.OnCreate has run.
            Window.ClearFlags(WindowManagerFlags.DimBehind);
        }
    }

}
