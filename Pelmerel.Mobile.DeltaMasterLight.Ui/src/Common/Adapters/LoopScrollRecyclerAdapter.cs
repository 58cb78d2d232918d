/*
 * Base adapter for horizontally looping lists. Sequences of two or more items are padded with
 * AddDummies, and the padded length is recorded as the item count plus two. GetCorrectedPosition
 * maps the outer padded positions to inner ones. StopScrollAtNeighboringBorder limits a drag to
 * one list width, using the drag state inherited from BasicRecyclerAdapter.
 */
using System;
using System.Collections;
using System.Linq;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Pelmerel.Mobile.Commons.Core.Extensions;
using Pelmerel.Mobile.DeltaMasterLight.Core.Extensions;
using MvvmCross.Binding.Attributes;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Adapters
{
    public abstract class LoopScrollRecyclerAdapter : BasicRecyclerAdapter
    {
        #region Private Fields

        /// <summary>
        /// Length of the bound sequence including the two padding positions, or the plain length
        /// when there are fewer than two items.
        /// </summary>
        private int _itemCount = 0;
        #endregion

        #region Public Properties

        [MvxSetToNullAfterBinding]
        public override IEnumerable ItemsSource
        {
            get => base.ItemsSource;
            set => base.ItemsSource = EnumerableWithDummies(value);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Null clears the count; zero or one item is returned as an array without padding.
        /// </summary>
        private IEnumerable EnumerableWithDummies(IEnumerable values)
        {
            if (values == null)
            {
                _itemCount = 0;
                return null;
            }

            var itemArray = values.OfType<object>().ToArray();

            if (itemArray.Length < 2)
            {
                _itemCount = itemArray.Length;
                return itemArray;
            }

            _itemCount = (itemArray.Length + 2);
            return itemArray.AddDummies().ToList();
        }
        #endregion

        #region Constructor
        protected LoopScrollRecyclerAdapter(IMvxAndroidBindingContext bindingContext) : base(bindingContext) { }
        #endregion



        #region Public Methods

        /// <param name="selectedValue">can be null</param>
        public int GetCurrentScrollPosition(object selectedValue)
        {
            // A null ItemsSource gives -1, which GetCorrectedPosition passes through unchanged.
            var index = ItemsSource?.OfType<object>().IndexOf(selectedValue) ?? -1;
            return GetCorrectedPosition(index);
        }



        /// <summary>
        /// With 3 items the count is 5: index 0 maps to 3, index 4 maps to 1, and indexes 1 to 3
        /// stay the same. -1 and unpadded lists are returned unchanged.
        /// </summary>
        public int GetCorrectedPosition(int index)
        {
            if (index == -1 || _itemCount < 2)
                return index;
            else if (index == 0)
                return _itemCount - 2;
            else if (index == _itemCount - 1)
                return 1;

            return index;
        }

        /// <summary>
        /// Acts only during a drag. If the horizontal offset has moved more than one width from the
        /// drag start, the fling stops and the view is scrolled to exactly one width from the
        /// start. For example, with width 1000, start 2000 and offset 3300, the distance is 1300
        /// and the target is 3000, so it calls ScrollBy(-300).
        /// </summary>
        public void StopScrollAtNeighboringBorder(RecyclerView recyclerView)
        {
            if (!IsDragging)
                return;

            var width = recyclerView.Width;
            var distance = recyclerView.ComputeHorizontalScrollOffset() - ScrollStartOffset;
            var dragDirection = Math.Sign(distance);

            if (Math.Abs(distance) > width)
            {
                recyclerView.StopScroll();
                int requiredDx = ScrollStartOffset + dragDirection * width;
                recyclerView.ScrollBy(requiredDx - recyclerView.ComputeHorizontalScrollOffset(), 0);
            }
        }
        #endregion
    }
}
