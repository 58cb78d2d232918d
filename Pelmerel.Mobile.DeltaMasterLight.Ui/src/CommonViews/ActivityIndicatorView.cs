/*
 * A progress bar that every constructor tints with a shared color list and sizes to a square of
 * MinSize pixels, 60 dp converted. IsBusy shows the bar or removes it from layout. The size and
 * tint live in static fields, so all instances share them.
 */
using System;

using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using AndroidX.Core.Content;
using Pelmerel.Mobile.Commons;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.CommonViews
{
    [Register("pelmerel.mobile.deltamasterlight.ui.commonviews.activityindicatorview")]
	public class ActivityIndicatorView : ProgressBar
	{
        /// <summary>
        /// The min size in pixel.
        /// </summary>
		static int _minSize = (int)Util.GetPxFromDp(60);

        /// <summary>
        /// Gets or sets the size of the min in pixel.
        /// </summary>
        /// <value>The size of the min.</value>
		public int MinSize
		{
			get
			{ 
                // A zero size is recomputed from 60 dp on each read, so a zero from the static
                // initializer is retried.
                if (_minSize == 0)
                    _minSize = (int)Util.GetPxFromDp(60);
				return _minSize;
			}
			set 
			{
				// The field is static, so a new value applies to every view initialized
				// afterwards.
				_minSize = value;
			}
		}
        
        /// <summary>
        /// Shared by all instances; resolved once from the first view's context and reused for
        /// later views.
        /// </summary>
        static ColorStateList _commonIndeterminateTintList;

		ColorStateList CommonIndeterminateTintList
		{
			get
			{
				if (_commonIndeterminateTintList == null)
				{
					_commonIndeterminateTintList = ContextCompat.GetColorStateList(Context, Resource.Color.anthraziteLight);
				}
				return _commonIndeterminateTintList;
			}
		}

        bool _isBusy;

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                // Gone removes the bar from layout, so hiding it frees its space.
                Visibility = _isBusy ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Gone;
            }
        }

        protected ActivityIndicatorView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Initialize();
        }

		public ActivityIndicatorView(Context context) : base(context)
		{
			Initialize();
		}

		public ActivityIndicatorView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Initialize();
		}

		public ActivityIndicatorView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
			Initialize();
		}

		public ActivityIndicatorView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
		{
			Initialize();
		}

		/// <summary>
		/// Every constructor runs this, including the JNI one, so all views get the same tint and
		/// size.
		/// </summary>
		void Initialize()
		{
			IndeterminateTintList = CommonIndeterminateTintList;
			// Replaces any layout parameters with a MinSize by MinSize square, e.g. 60 by 60 dp.
			LayoutParameters = new Android.Views.ViewGroup.LayoutParams(MinSize, MinSize);
		}
    }
}
