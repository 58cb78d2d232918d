/*
 * Extends the MvvmCross observable collection with range operations that change several items
 * while per-item notifications are suppressed, then raise one Add or Replace notification covering
 * the whole range at its start index. ReplaceAfter locates an item and delegates to ReplaceAt.
 * ReloadAt raises a Replace for existing items without changing them, so bound views redraw that
 * range.
 */
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Common.Mvx;

public class CustomMvxObservableCollection<T> : MvxObservableCollection<T>
{
    public CustomMvxObservableCollection()
    {
    }

    public CustomMvxObservableCollection(IEnumerable<T> items) : base(items)
    {
    }
    
    public virtual void InsertItems(int start, IEnumerable<T> items)
    {
        if (start < 0 || start > Count)
        {
            throw new ArgumentOutOfRangeException(nameof(start));
        }
        if (items == null)
        {
            throw new ArgumentNullException(nameof(items));
        }

        // Copied once so a lazy sequence is enumerated a single time and the event lists exactly
        // the inserted items.
        var itemsAsList = new List<T>(items);

        using(SuppressEvents())
        {
            int i = 0;
            foreach (var item in itemsAsList)
            {
                // Items keep their order: with start 2 and items a, b, a lands at 2 and b at 3.
                Insert(start + i, item);

                i++;
            }
        }
        // Raised after the suppression scope ends, so listeners see one event for the whole batch.
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, itemsAsList, start));
    }

    public virtual void ReplaceAt(int start, IEnumerable<T> itemsForReplacement)
    {
        if (start < 0 || start >= Count)
        {
            throw new ArgumentOutOfRangeException(nameof(start));
        }
        if (itemsForReplacement == null)
        {
            throw new ArgumentNullException(nameof(itemsForReplacement));
        }

        var newItems = new List<T>(itemsForReplacement);

        // An empty replacement returns without raising anything.
        if(newItems.Count == 0) return;

        // The whole range must already exist: with Count 5, start 3 and three items the last index
        // 5 exceeds 4 and throws.
        if (start + newItems.Count - 1 > Count - 1)
        {
            throw new InvalidOperationException("Maximum item replacement index exceeds collection length.");
        }

        var oldItems = new List<T>();
        using (SuppressEvents())
        {
            int i = 0;
            foreach (var newItem in newItems)
            {
                // Old items are captured before overwriting so the Replace event can report both
                // lists.
                oldItems.Add(this[start + i]);
                SetItem(start + i, newItem);
                i++;
            }
        }
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, newItems, oldItems, start));
    }

    public void ReplaceAfter(T item, IReadOnlyCollection<T> itemsForReplacement)
    {
        if (item == null)
        {
            throw new ArgumentNullException(nameof(item));
        }
        if (itemsForReplacement == null)
        {
            throw new ArgumentNullException(nameof(itemsForReplacement));
        }

        // IndexOf returns -1 when the item is absent, so a missing item gives 0 and is rejected
        // below; replacement starts at the slot after the item.
        int itemIndex = IndexOf(item) + 1;

        if (itemIndex < 1)
        {
            throw new ArgumentException("Item cannot be found in collection.", nameof(item));
        }

        if (itemIndex + itemsForReplacement.Count - 1 > Count - 1)
        {
            throw new InvalidOperationException("Maximum item replacement index exceeds collection length.");
        }

        ReplaceAt(itemIndex, itemsForReplacement);
    }
    
    public void ReloadAt(int start, int count)
    {
        if (start < 0 || start >= Count)
        {
            throw new ArgumentOutOfRangeException(nameof(start));
        }
        if (count < 0 || count > Count)
        {
            throw new ArgumentOutOfRangeException(nameof(count));
        }
        if (start + count > Count)
        {
            throw new InvalidOperationException("Operation exceeds collection length.");
        }

        var newItems = this.Skip(start).Take(count).ToList();

        // Passing the same list as new and old items leaves contents untouched but tells bound
        // views to refresh that range; count 0 raises an event with empty lists.
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, newItems, newItems, start));
    }
}
