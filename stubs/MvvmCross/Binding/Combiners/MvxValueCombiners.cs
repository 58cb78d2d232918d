// Stand-in for MvvmCross Binding: combining several source values into one (MvvmCross.Binding.Combiners).
namespace MvvmCross.Binding.Combiners
{
    public interface IMvxValueCombiner
    {
        /// <param name="values">One value per source path; null where the path is unavailable.</param>
        bool TryGetValue(IReadOnlyList<object> values, out object value);
    }

    /// <summary>True when any of the values is true.</summary>
    public class MvxOrValueCombiner : IMvxValueCombiner
    {
        public bool TryGetValue(IReadOnlyList<object> values, out object value)
        {
            value = values.Any(v => v is true);
            return true;
        }
    }
}
