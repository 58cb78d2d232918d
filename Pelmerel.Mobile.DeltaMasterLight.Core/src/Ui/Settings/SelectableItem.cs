/*
 * Pairs a display title with an underlying value for selection lists; ToString shows the title,
 * while equality and hashing go by the value alone.
 */
namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Settings
{
    public class SelectableItem
    {
        public SelectableItem(object value, string title)
        {
            Value = value;
            Title = title;
        }

        public string Title { get; }
        public object Value { get; }

        public override string ToString()
        {
            return Title;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;

            if (ReferenceEquals(this, obj)) return true;

            if (obj is SelectableItem item)
            {
                // Two items with equal Values are equal even if their titles differ.
                return item.Value.Equals(Value);
            }

            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }
    }
}
