/*
 * Extends EnchancedEditText with a button panel shown above the soft keyboard while one of these
 * fields has focus. On initialization the field searches its ancestors for the panel, and the
 * panel's setter attaches its buttons once to static click handlers, which act on whichever living
 * field is focused. In Index mode the panel shows up and down arrows that move focus to the
 * neighbouring field in the same window, ordered by a number assigned on first attach. In Numeric
 * mode it shows thousand, million and billion multipliers and a sign toggle. Static fields hold
 * the last scrollable parent found, so that state is shared by every instance.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Views.InputMethods;
using Pelmerel.Mobile.DeltaMasterLight.Core.Localization;
using static Pelmerel.Mobile.DeltaMasterLight.Ui.CommonViews.Ui;
using System;
using System.Linq;
using System.Threading.Tasks;
using AndroidX.RecyclerView.Widget;
using MvvmCross.Binding.BindingContext;
using static Android.Views.View;
using Console = System.Console;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls
{
    [Register("pelmerel.mobile.deltamasterlight.ui.common.controls.extrabuttonbaredittext")]
    public class ExtraButtonBarEditText : EnchancedEditText
    {
        /// <summary>
        /// If true, the panel is available in that configuration. Otherwise, it is not
        /// </summary>
        public bool IsPanelAvailable { get; private set; } = false;

        /// <summary>
        /// View handle of the EnchancedEditText that has focus. That is required to recognize if we are changing from one EnchancedEditText to another
        /// Or from a EnchancedEditText to another view (e.g. button)
        /// Sadly, ReferenceEquals(this.PeerReference.Handle, this.WindowId.PeerReference.Handle)
        /// is common for all the living EnchancedEditTexts
        /// </summary>
        public IntPtr? ViewHandle => WindowId?.PeerReference.Handle;

        /// <summary>
        /// Cleans all living ExtraButtonBarEditText that have the same ViewHandle
        /// From <see cref="EnchancedEditText.AllLiving"/>
        /// </summary>
        /// <param name="windowId"></param>
        public static void CleanAllLiving(IntPtr windowId)
        {
            // Removes each ExtraButtonBarEditText whose window handle matches and leaves other
            // EnchancedEditText kinds in the shared list alone; a field whose WindowId is null has
            // a null handle and never matches.
            EnchancedEditText.AllLiving.RemoveAll(r => r is ExtraButtonBarEditText e && e.ViewHandle == windowId);
        }

        /// <summary>
        /// Ancestor reached by the panel search, cached so later lookups start there instead of
        /// walking up the tree again.
        /// </summary>
        private ViewGroup _outerParent = null;
        /// <summary>
        /// Static, so shared by all instances: the last ancestor found by GetScrollableParent, read
        /// by the arrow handler and the scroll helper right after each search.
        /// </summary>
        private static ViewGroup _scrollableParent = null;
        /// <summary>
        /// True when GetScrollableParent found a DeltaMvxRecyclerView or ScrollView ancestor, false
        /// when it fell back to the topmost ancestor.
        /// </summary>
        private static bool _scrollableParentIsRecycler = false;

        /// <summary>
        /// Panel Mode is Index by default, but it can be set to Numeric with <see cref="Initialize(PanelModeEnum)"/>
        /// </summary>
        public PanelModeEnum PanelMode = PanelModeEnum.Index;
        /// <summary>
        /// Guards GetViewHandleAndOrderNumber so a view that is detached and attached again keeps
        /// its first order number.
        /// </summary>
        private bool haveBeenAttached = false;

        private IntPtr? _lastHandle = null;

        protected ExtraButtonBarEditText(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public ExtraButtonBarEditText(Context context) : base(context)
        {
        }

        public ExtraButtonBarEditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ExtraButtonBarEditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        /// <summary>
        /// Gets the panel element without having the FocusChange since it gives null before that
        /// </summary>
        private void GetPanelElement()
        {
            // First call: walk up from the direct parent, searching each ancestor's subtree for
            // the panel and the scroll spacer, until the panel is found or an ancestor without a
            // ViewGroup parent is reached.
            if (_outerParent == null)
            {
                _outerParent = this.Parent != null ? (ViewGroup)this.Parent : null;

                while (_outerParent != null && PanelAboveKeyboard == null)
                {
                    PanelAboveKeyboard = _outerParent.FindViewById(Resource.Id.PanelAboveKeyboard);

                    // The spacer is looked up at every level, so the value kept is the one from
                    // the ancestor where the walk stopped, which may be null.
                    _aboveKeyboardScrollSpace = _outerParent.FindViewById<Space>(Resource.Id.AboveKeyboardScrollSpace);

                    if (_outerParent.Parent is ViewGroup group)
                    {
                        // The step up happens before the loop test, so once the panel is found
                        // _outerParent sits one level above the ancestor that contained it.
                        _outerParent = group;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            else
            {
                // Later calls search only the cached ancestor, and the spacer is not looked up
                // again.
                PanelAboveKeyboard = _outerParent.FindViewById(Resource.Id.PanelAboveKeyboard);
            }

            // Stays false when no ancestor contains the panel, which makes the focus handler skip
            // all panel work.
            IsPanelAvailable = PanelAboveKeyboard != null;
        }

        /// <summary>
        /// Used on focus loss: if focus has moved to another of these fields the panel stays
        /// visible. Fields whose Java peer is no longer valid are ignored.
        /// </summary>
        private bool AnyExtraButtonBarEditTextHasFocus()
        {
            return EnchancedEditText.AllLiving
                .Where(w => w is ExtraButtonBarEditText)
                .Any(a => a.PeerReference.IsValid && a.HasFocus);
        }

        /// <summary>
        /// Configures the panel for the given mode, then shows it. Visibility is set for every
        /// button in both branches because one panel serves fields of both modes.
        /// </summary>
        private void SetupAndShowPanel(View panelAboveKeyboard, PanelModeEnum panelMode)
        {
            if (panelMode == PanelModeEnum.Index)
            {
                (panelAboveKeyboard.FindViewById(Resource.Id.PanelAboveKeyboardLL) as LinearLayout).SetBackgroundColor(Color.White);

                var doneButton = panelAboveKeyboard.FindViewById(Resource.Id.DoneButton) as Button;
                doneButton.SetTextColor(Color.Black);
                doneButton.SetBackgroundColor(Color.White);

                var upImageButton = panelAboveKeyboard.FindViewById(Resource.Id.UpButton) as ImageButton;
                upImageButton.Visibility = ViewStates.Visible;
                var downImageButton = panelAboveKeyboard.FindViewById(Resource.Id.DownButton) as ImageButton;
                downImageButton.Visibility = ViewStates.Visible;

                (panelAboveKeyboard.FindViewById(Resource.Id.PreventTouchOutsideOrigin) as Button).Visibility = ViewStates.Gone;
                (panelAboveKeyboard.FindViewById(Resource.Id.MillionButton) as Button).Visibility = ViewStates.Gone;
                (panelAboveKeyboard.FindViewById(Resource.Id.ThousandButton) as Button).Visibility = ViewStates.Gone;
                (panelAboveKeyboard.FindViewById(Resource.Id.NegativeValueButton) as Button).Visibility = ViewStates.Gone;

                // Holds the focused EnchancedEditText, which may be of another type; arrow
                // enabling is then skipped.
                var allLiving = EnchancedEditText.AllLiving?.FirstOrDefault(f => f.IsFocused);

                if (allLiving is ExtraButtonBarEditText extraValueField)
                {
                    // Counts the fields in the same window, e.g. order numbers 0, 1 and 2 give 3,
                    // so the field numbered 2 gets its down arrow disabled below and the one
                    // numbered 0 its up arrow.
                    var allExtraValueFields = EnchancedEditText.AllLiving.Where(wh => wh is ExtraButtonBarEditText e && e.ViewHandle == extraValueField.ViewHandle).Count();
                    if (extraValueField.ViewOrderNumber == 0)
                    {
                        upImageButton.Enabled = false;
                    }
                    else
                    {
                        upImageButton.Enabled = true;
                    }

                    if (extraValueField.ViewOrderNumber == allExtraValueFields - 1)
                    {
                        downImageButton.Enabled = false;
                    }
                    else
                    {
                        downImageButton.Enabled = true;
                    }
                }
            }
            else
            {
                (panelAboveKeyboard.FindViewById(Resource.Id.PanelAboveKeyboardLL) as LinearLayout).SetBackgroundResource(Resource.Drawable.edit_text_standard);

                var doneButton = panelAboveKeyboard.FindViewById(Resource.Id.DoneButton) as Button;
                doneButton.SetTextColor(Color.White);
                doneButton.SetBackgroundResource(Resource.Drawable.edit_text_standard);
                (panelAboveKeyboard.FindViewById(Resource.Id.PreventTouchOutsideOrigin) as Button).Visibility = ViewStates.Visible;
                (panelAboveKeyboard.FindViewById(Resource.Id.MillionButton) as Button).Visibility = ViewStates.Visible;
                (panelAboveKeyboard.FindViewById(Resource.Id.ThousandButton) as Button).Visibility = ViewStates.Visible;
                (panelAboveKeyboard.FindViewById(Resource.Id.NegativeValueButton) as Button).Visibility = ViewStates.Visible;
                (panelAboveKeyboard.FindViewById(Resource.Id.UpButton) as ImageButton).Visibility = ViewStates.Gone;
                (panelAboveKeyboard.FindViewById(Resource.Id.DownButton) as ImageButton).Visibility = ViewStates.Gone;
            }

            // Shows the instance's own panel reference rather than the parameter; the only caller
            // passes that same view.
            PanelAboveKeyboard.Visibility = ViewStates.Visible;

            if (_aboveKeyboardScrollSpace != null)
            {
                _aboveKeyboardScrollSpace.Visibility = ViewStates.Visible;
                // Requests a new layout so the now visible spacer is measured and placed.
                _aboveKeyboardScrollSpace.RequestLayout();
            }
        }

        /// <summary>
        /// Static because it is attached once to the panel; it acts on whichever EnchancedEditText
        /// is focused, of any type, and does nothing when none is.
        /// </summary>
        private static void DoneButton_Click(object sender, EventArgs e)
        {
            var activeTextControl = EnchancedEditText.AllLiving?.FirstOrDefault(f => f.IsFocused);

            // ime action done is handled by the focus change event of edit texts
            activeTextControl?.OnEditorAction(ImeAction.Done);
        }

        /// <summary>
        /// One handler for the multiplier, sign and arrow buttons. The mode of the focused
        /// ExtraButtonBarEditText decides which branch runs, and nothing happens when no such field
        /// is focused.
        /// </summary>
        private static void AboveKeyboardButton_Click(object sender, EventArgs e)
        {
            var activeTextControl = EnchancedEditText.AllLiving?.FirstOrDefault(f => f is ExtraButtonBarEditText && f.IsFocused) as ExtraButtonBarEditText;

            if (activeTextControl is not ExtraButtonBarEditText textControl)
                return;

            if (textControl.PanelMode == PanelModeEnum.Numeric)
            {
                // multiply shortcut button
                var buttonTitle = (sender as Button).Text;

                // When the text starts with a minus, every minus sign is removed; otherwise one is
                // prepended, e.g. 12 becomes -12 and back.
                if (buttonTitle == "+/-")
                {
                    textControl.Text = textControl.Text.StartsWith("-") ? textControl.Text.Replace("-", "") : textControl.Text.Insert(0, "-");
                    return;
                }

                // Text that does not parse as a double is left unchanged; e.g. 2.5 with the
                // million label becomes 2500000.
                if (double.TryParse(textControl.Text, out double value))
                {
                    textControl.Text = MultiplyValue(buttonTitle, value).ToString();
                }
            }
            else
            {
                // main meat of the up / down buttons for index edit texts

                var direction = (sender as ImageButton).Tag.ToString();
                // Any tag other than up_arrow is treated as down.
                var isGoingUp = direction.Equals("up_arrow");

                // Looks for the field in the same window whose order number is one lower for up or
                // one higher for down; at either end none matches and the press does nothing.
                if (EnchancedEditText.AllLiving.FirstOrDefault(wh => wh is ExtraButtonBarEditText e && e.ViewHandle == textControl.ViewHandle && e.ViewOrderNumber == (textControl.ViewOrderNumber + (isGoingUp ? -1 : 1))) is ExtraButtonBarEditText view)
                {
                    // Fills the static parent fields read below.
                    GetScrollableParent(textControl);

                    if (!view.IsAttachedToWindow && _scrollableParentIsRecycler)
                    {
                        // the new view is not attached to the window and it is in a recycler view, 
                        // therefore the scroll position and the focus management has to be managed once
                        // the recycler is scrolled. let's do it and return since the focus etc. is managed.

                        var parentAsDeltaRecyclerView = _scrollableParent as DeltaMvxRecyclerView;
                        var currentChild = parentAsDeltaRecyclerView.FocusedChild;
                        int pos = parentAsDeltaRecyclerView.GetChildAdapterPosition(currentChild);
                        // Posted to the recycler's message queue, so the search runs later on the
                        // UI thread.
                        parentAsDeltaRecyclerView.Post(() =>
                        {
                            // Steps the adapter position one row at a time from the focused row,
                            // e.g. from 5 going down to 6 then 7, until the row holding the target
                            // field is reached or a position has no view holder, then scrolls to
                            // the position reached.
                            while (currentChild != view.Parent && currentChild != null)
                            {
                                pos = isGoingUp ? pos - 1 : pos + 1;
                                currentChild = parentAsDeltaRecyclerView.FindViewHolderForLayoutPosition(pos)?.ItemView;

                            }

                            parentAsDeltaRecyclerView.GetLayoutManager().ScrollToPosition(pos);
                            // Focus and a cursor at the end of the text follow the scroll.
                            view.RequestFocus();
                            view.SetSelection(view.Text.Length);
                        });
                    }
                    else
                    {
                        // The neighbour is attached, so focus moves at once and the cursor goes to
                        // the end of its text.
                        view.RequestFocus();
                        view.SetSelection(view.Text.Length);

                        // run it in a task since it can block the ui and make the panel unresponsive
                        Task.Run(() =>
                        {
                            GetAFittingParentAndScrollToThisView(view, view.PanelAboveKeyboard);
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Get a parental view which is also a scroll view
        /// </summary>
        /// <param name="view"></param>
        /// <returns></returns>
        private static bool GetScrollableParent(View view)
        {
            // Walks up from the direct parent until a DeltaMvxRecyclerView or ScrollView is met;
            // defaultScrollableParent follows the walk and ends at the topmost ViewGroup ancestor,
            // used as fallback when neither is found.
            _scrollableParent = view.Parent as ViewGroup;

            ViewGroup defaultScrollableParent = _scrollableParent;

            while (_scrollableParent != null && !(_scrollableParent is DeltaMvxRecyclerView || _scrollableParent is ScrollView))
            {
                _scrollableParent = _scrollableParent.Parent as ViewGroup;

                if (_scrollableParent != null)
                    defaultScrollableParent = _scrollableParent;
            }

            if (_scrollableParent != null)
            {
                _scrollableParentIsRecycler = true;
            }
            else if (_scrollableParent == null && defaultScrollableParent != null)
            {
                _scrollableParentIsRecycler = false;
                _scrollableParent = defaultScrollableParent;
            }

            // False only when the view has no ViewGroup parent at all.
            return _scrollableParent != null;
        }

        /// <summary>
        /// Scroll to make the next view visible
        /// </summary>
        /// <param name="view"></param>
        /// <param name="panel"></param>
        private static void GetAFittingParentAndScrollToThisView(View view, View panel)
        {
            // Finds how far the view's bottom plus the panel height reaches past the parent's
            // visible bottom and scrolls by that much, e.g. parent bottom 1800, view bottom 1700
            // and panel 150 give 50 px; zero or less means the view already clears the panel.
            if (GetScrollableParent(view))
            {
                // find out how much we have to scroll

                Rect scrollBounds = new Rect();
                _scrollableParent.GetGlobalVisibleRect(scrollBounds);

                // max y coordinates of the visual part of the scrollable parent
                int maxY = scrollBounds.Bottom;

                scrollBounds = new Rect();
                view.GetGlobalVisibleRect(scrollBounds);

                // max y coordinates of the visual part of the new view
                int maxYViewToShow = scrollBounds.Bottom;

                int newScrollLocation = maxYViewToShow + PanelHeight - maxY;

                if (newScrollLocation <= 0)
                    return;

                // Called from a background task, so the scroll itself is posted to the parent's
                // message queue.
                _scrollableParent.Post(() => { _scrollableParent.ScrollBy(0, newScrollLocation); });
            }
        }

        /// <summary>
        /// -1 means the dimension has not been read yet.
        /// </summary>
        private static int _panelHeight = -1;

        private static int PanelHeight
        {
            get
            {
                // Reads the panelHeight dimension in pixels, rounded, and caches it; a result of 0
                // or less is read again on the next access.
                if (_panelHeight <= 0)
                {
                    _panelHeight = (int)Math.Round(Android.App.Application.Context.Resources.GetDimension(Resource.Dimension.panelHeight));
                }

                return _panelHeight;
            }
        }

        /// <summary>
        /// Scrolling to the view's new position is only possible once the new view is visible. Sadly it is not visible at the current state. Thus an extra measure is necessary.
        /// </summary>
        private static readonly int _scrollHeight = (int)Math.Round(Pelmerel.Mobile.Commons.Util.GetPxFromDp(50));

        /// <summary>
        /// Any label other than the billion or million one multiplies by a thousand, e.g. 3 with
        /// the thousand label gives 3000.
        /// </summary>
        private static double MultiplyValue(string buttonTitle, double value)
        {
            return buttonTitle switch
            {
                var _ when buttonTitle == DataStrings.NumberFormatBillion => value *= 1000000000,
                var _ when buttonTitle == DataStrings.NumberFormatMillion => value *= 1000000,
                _ => value *= 1000,
            };
        }

        public enum PanelModeEnum
        {
            Index = 0,
            Numeric = 1,
        };

        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            // ViewHandle comes from WindowId, which is only available once the view is attached to
            // a window.
            GetViewHandleAndOrderNumber();
        }

        /// <summary>
        /// Gets <see cref="ViewHandle"/> and <see cref="ViewOrderNumber"/> one a view is attached to the window i.e. only once when not attached previously
        /// </summary>
        private void GetViewHandleAndOrderNumber()
        {
            if (haveBeenAttached)
                return;

            haveBeenAttached = true;

            if (EnchancedEditText.AllLiving is not null)
            {
                // Takes the highest order number among the other fields in the same window and
                // adds one, so fields are numbered 0, 1, 2 in attach order and the first in a
                // window gets 0.
                var listItemsLiving = EnchancedEditText.AllLiving
                .Where(w => w is ExtraButtonBarEditText e && e != this && e.ViewHandle == this.ViewHandle)
                .Select(s => s as ExtraButtonBarEditText);

                ViewOrderNumber =
                    listItemsLiving.Count() > 0
                    ? listItemsLiving.Select(s => s.ViewOrderNumber).Max() + 1
                    : 0;
            }
        }

        protected override bool CheckIfFullyInitialized()
        {
            // The lookup is repeated on each check until the panel is found.
            if (PanelAboveKeyboard == null)
            {
                GetPanelElement();
            }

            return base.CheckIfFullyInitialized();
        }

        protected override void EditText_FocusChange(object sender, FocusChangeEventArgs e)
        {
            // Without a panel only the base handling runs.
            if (IsPanelAvailable)
            {
                if (e.HasFocus == false)
                {
                    // Hides the panel only when focus has left every ExtraButtonBarEditText, so
                    // moving between fields keeps it visible, and only for this instance's own
                    // focus event.
                    if (AnyExtraButtonBarEditTextHasFocus() == false && sender == this)
                    {
                        PanelAboveKeyboard.Visibility = ViewStates.Gone;

                        if (_aboveKeyboardScrollSpace != null)
                        {
                            _aboveKeyboardScrollSpace.Visibility = ViewStates.Gone;
                        }
                    }
                }
                else
                {
                    if (sender == this)
                        SetupAndShowPanel(PanelAboveKeyboard, PanelMode);
                }
            }

            // Base handling runs in every case, after the panel logic.
            base.EditText_FocusChange(sender, e);
        }

        /// <summary>
        /// Can be used to set panelMode to Numeric (Index by default).
        /// </summary>
        /// <param name="panelMode"></param>
        public void Initialize(PanelModeEnum panelMode)
        {
            PanelMode = panelMode;
            // Re-runs the initialization check, which also looks up the panel if it is still
            // missing.
            FullyInitialized = CheckIfFullyInitialized();
        }

        /// <summary>
        /// Clear variables
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // _scrollableParent is static, so clearing it here resets it for all instances.
            if (this.PeerReference.IsValid)
            {
                _lastHandle = null;
                _aboveKeyboardScrollSpace = null;
                PanelAboveKeyboard = null;
                _scrollableParent = null;
                _outerParent = null;
            }

            base.Dispose(disposing);
        }

        public View PanelAboveKeyboard
        {
            get
            {
                return panelAboveKeyboard;
            }
            set
            {
                panelAboveKeyboard = value;

                // Attaches the handlers once per panel: a non-empty label on
                // PreventTouchOutsideOrigin marks a panel already set up by another field, so
                // handlers are not added twice.
                if (panelAboveKeyboard != null)
                {
                    var button = panelAboveKeyboard.FindViewById<Button>(Resource.Id.PreventTouchOutsideOrigin);

                    if (!string.IsNullOrEmpty(button.Text))
                        return;

                    // This button serves as the billion multiplier.
                    button.Text = DataStrings.NumberFormatBillion;
                    button.Click += AboveKeyboardButton_Click;

                    var upImageButton = panelAboveKeyboard.FindViewById<ImageButton>(Resource.Id.UpButton);
                    upImageButton.Click += AboveKeyboardButton_Click;

                    var downImageButton = panelAboveKeyboard.FindViewById<ImageButton>(Resource.Id.DownButton);
                    downImageButton.Click += AboveKeyboardButton_Click;

                    button = panelAboveKeyboard.FindViewById<Button>(Resource.Id.MillionButton);
                    button.Text = DataStrings.NumberFormatMillion;
                    button.Click += AboveKeyboardButton_Click;

                    button = panelAboveKeyboard.FindViewById<Button>(Resource.Id.ThousandButton);
                    button.Text = DataStrings.NumberFormatThousand;
                    button.Click += AboveKeyboardButton_Click;

                    button = panelAboveKeyboard.FindViewById<Button>(Resource.Id.NegativeValueButton);
                    // The sign button keeps its existing text, which AboveKeyboardButton_Click
                    // compares with +/-.
                    button.Click += AboveKeyboardButton_Click;

                    button = panelAboveKeyboard.FindViewById<Button>(Resource.Id.DoneButton);
                    button.Text = Strings.Done;
                    button.Click += DoneButton_Click;
                }
            }
        }

        private View panelAboveKeyboard;

        /// <summary>
        /// Spacer shown and hidden together with the panel; stays null when no ancestor contains
        /// one.
        /// </summary>
        private Space _aboveKeyboardScrollSpace = null;

        /// <summary>
        /// Restricted to views inside a recycler view
        /// </summary>
        public int ViewOrderNumber { get; set; } = -1;
    }
}
