/*
 * Shows a label whose text is ellipsized and, on tap, scrolls the view horizontally to reveal the
 * hidden part, then scrolls back. Text assignments and layout changes recheck whether the first
 * line is truncated, and only then is the label clickable; other taps go to the parent view. One
 * ObjectAnimator on ScrollX serves both phases: handlers subscribe for a phase and unsubscribe
 * themselves when fired, chaining the forward scroll, a one-second pause, the return scroll and
 * ellipsis restoration. _isAnimating blocks new disclosures and truncation checks during the run.
 */
using System;

using Android.Content;
using Android.Content.Res;
using Android.Text;
using Android.Animation;
using Android.Views.Animations;
using Android.Runtime;
using Android.Views;
using Android.Util;
using Java.Lang;
using Math = System.Math;
using Exception = System.Exception;
using Android.Graphics;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.CommonViews
{
    [Register("pelmerel.mobile.deltamasterlight.ui.commonviews.disclosinglabel")]
    public class DisclosingLabel : DeltaTextView
	{
		private float _fullLength;
		private float _notVisibleLength;
		private long _time;
		/// <summary>
		/// Used as pixels per millisecond in the forward duration; the division by 2 makes it
		/// effectively 0.1.
		/// </summary>
		private readonly float _textSpeed = 0.05f;
		private ObjectAnimator _objectAnimator = new ObjectAnimator();

		private bool _disclosureNeeded;

		private bool _isAnimating { get; set; }
		public new string Text
		{
			get { return base.Text; }
			set 
			{ 
				base.Text = value; 

				if (!string.IsNullOrEmpty(base.Text))
				{
					UpdateDisclosureNeeded();
				}
			}
		}

		public ColorStateList TextColor
		{
			get { return TextColors; }
			set
			{ 
				SetTextColor(value);
			}
		}

		public DisclosingLabel(Context context) : base(context)
		{
			Init();
		}

		public DisclosingLabel(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Init();
		}

		public DisclosingLabel(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
			Init();
		}

		public DisclosingLabel(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
		{
			Init();
		}

		protected DisclosingLabel(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
			Init();
		}

		void Init()
		{
			LayoutChange += _label_LayoutChange;
			Click += DisclosingLabel_Click;  
			_objectAnimator.SetTarget(this);
			// Animates the view's integer ScrollX, so the animated value is the horizontal scroll
			// offset in pixels.
			_objectAnimator.SetProperty(Property.Of(Class, Integer.Type, "ScrollX"));
			_objectAnimator.SetInterpolator(new LinearInterpolator());
            // Stays unclickable until UpdateDisclosureNeeded finds the text truncated.
            Clickable = false;
		}

		void DisclosingLabel_Click(object sender, EventArgs e)
		{
            // Taps on untruncated text, or during an animation, are forwarded to the parent view
            // instead.
            if (_disclosureNeeded && !_isAnimating)
            {
                DiscloseText();
            }
            else
            {
                ((Parent as View) as View).PerformClick();
            }
		}

		void _label_LayoutChange(object sender, View.LayoutChangeEventArgs e)
		{
			UpdateDisclosureNeeded();
		}

		void UpdateDisclosureNeeded()
		{
			// Skipped during animation, because removing the ellipsis and widening the view would
			// clear the flag mid-run.
			if (Layout != null && !_isAnimating)
			{
				// Only the first line is checked; any ellipsized characters there mean text is
				// hidden.
				_disclosureNeeded = Layout.GetEllipsisCount(0) > 0;
                this.Clickable = _disclosureNeeded;
			}
		}

		private void DiscloseText()
		{
			_isAnimating = true;
			// Hidden width is full text width minus visible width; e.g. 300 px of text in 180 px
			// leaves 120 px.
			_notVisibleLength = -Layout.EllipsizedWidth;
			_fullLength = Paint.MeasureText(Text);
			// Widens the view to the full text so the whole string is drawn while scrolling.
			LayoutParameters.Width = (int)Math.Round(_fullLength);
			_notVisibleLength += _fullLength;
			// For 120 px hidden, 120 / 0.05 / 2 gives 1200 ms.
			_time = Convert.ToInt64(_notVisibleLength / _textSpeed / 2);
			_objectAnimator.SetIntValues(0, (int)Math.Round(_notVisibleLength));
			_objectAnimator.SetDuration(_time);
			// The handlers detach themselves when fired, so each runs once per disclosure.
			_objectAnimator.AnimationStart += _objectAnimator_AnimationStart;
			_objectAnimator.AnimationEnd += _objectAnimator_AnimationEnd;
			_objectAnimator.Start();
		}

		void _objectAnimator_AnimationStart(object sender, EventArgs e)
		{
			_objectAnimator.AnimationStart -= _objectAnimator_AnimationStart;
			// The ellipsis is removed at start so the scrolled-in text is real characters, not
			// "…".
			Ellipsize = null;
		}

		void _objectAnimator_AnimationEnd(object sender, EventArgs e)
		{
			_objectAnimator.AnimationEnd -= _objectAnimator_AnimationEnd;
			// Return phase: scroll back to 0 over 250 ms after a 1000 ms pause on the fully
			// revealed text.
			_objectAnimator.SetIntValues((int)Math.Round(_notVisibleLength), 0);
			_objectAnimator.SetDuration(250);
			_objectAnimator.AnimationStart += _objectAnimator_InnerAnimationStart;
			_objectAnimator.AnimationEnd += _objectAnimator_InnerAnimationEnd;
			_objectAnimator.StartDelay = 1000;
			_objectAnimator.Start();
		}

		void _objectAnimator_InnerAnimationStart(object sender, EventArgs e)
		{
			_objectAnimator.AnimationStart -= _objectAnimator_InnerAnimationStart;

			// Restores wrap-content width as the return scroll begins.
			LayoutParameters.Width = ViewGroup.LayoutParams.WrapContent;
		}

		void _objectAnimator_InnerAnimationEnd(object sender, EventArgs e)
		{
			_objectAnimator.AnimationEnd -= _objectAnimator_InnerAnimationEnd;
			Ellipsize = TextUtils.TruncateAt.End;
			// Delay is reset so the next disclosure starts its forward scroll immediately.
			_objectAnimator.StartDelay = 0;
			// Clears the guard, allowing truncation checks and new disclosures again.
			_isAnimating = false;
		}

        protected override void Dispose(bool disposing)
        {
            // The animator is disposed only while the Java peer is still valid.
            if (PeerReference.IsValid)
            {
                _objectAnimator.Dispose();
            }
            base.Dispose(disposing);
        }
	}

}
