using System;
using System.Windows.Input;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls
{
    /// <summary>
    /// Row with a menu button at its end that a swipe to the left reveals (see SwipeDeleteHelper).
    /// The button runs MenuButtonClickCommand while the menu is open; the menu closes again after
    /// the click, on another row's swipe, on a swipe to the right and when the holder is recycled.
    /// </summary>
    [Register("pelmerel.mobile.deltamasterlight.ui.common.controls.slidablebuttonmenumvxviewholder")]
    public abstract class SlidableButtonMenuMvxViewHolder : MvxRecyclerViewHolder
    {
        protected SlidableButtonMenuMvxViewHolder(View itemView, IMvxAndroidBindingContext context) : base(itemView, context)
        {
            // The button is made here, not in the row layouts, so every row type gets the same one.
            MenuButton = new Button(itemView.Context);
            MenuButton.Click += OnMenuButtonClick;
            (itemView as ViewGroup)?.AddView(MenuButton);
        }

        /// <summary>
        /// Text and visibility are bound by the rows; a hidden button cannot be revealed.
        /// </summary>
        public Button MenuButton { get; }

        public ICommand MenuButtonClickCommand { get; set; }

        public bool IsMenuOpen { get; private set; }

        internal void OpenMenu()
        {
            IsMenuOpen = true;
        }

        /// <summary>
        /// Closes the menu; the row first ends whatever it has open.
        /// </summary>
        /// <param name="currentViewHolder">The holder whose action causes the reset.</param>
        internal void ResetView(RecyclerView.ViewHolder currentViewHolder)
        {
            BeforeResetView(currentViewHolder);
            IsMenuOpen = false;
        }

        /// <summary>
        /// Called before the row is reset, while it still has its data context.
        /// </summary>
        protected abstract void BeforeResetView(RecyclerView.ViewHolder currentViewHolder);

        private void OnMenuButtonClick(object sender, EventArgs e)
        {
            // While the menu is closed the row covers the button, so a click cannot reach it.
            if (!IsMenuOpen)
            {
                return;
            }

            var command = MenuButtonClickCommand;
            if (command != null && command.CanExecute(null))
            {
                command.Execute(null);
            }
            ResetView(this);
        }

        public override void OnViewRecycled()
        {
            // Before the base call, which takes the data context away.
            ResetView(this);
            base.OnViewRecycled();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                MenuButton.Click -= OnMenuButtonClick;
                MenuButtonClickCommand = null;
            }
            base.Dispose(disposing);
        }
    }
}
