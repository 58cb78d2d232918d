// Stand-in for MvvmCross Binding: the binding context of a view (MvvmCross.Binding.BindingContext):
// holds its data context and bindings, pushes a new data context to every binding and runs the
// delayed bind actions when the data context is set.
using System.Reflection;
using MvvmCross.Binding.Attributes;
using MvvmCross.Binding.Bindings;

namespace MvvmCross.Binding.BindingContext
{
    public interface IMvxBindingContext
    {
        object DataContext { get; set; }
        event EventHandler DataContextChanged;
        /// <summary>The action runs when the data context is next set.</summary>
        void DelayBind(Action action);
        void RegisterBinding(object target, IMvxUpdateableBinding binding);
        void ClearAllBindings();
    }

    public interface IMvxBindingContextOwner
    {
        IMvxBindingContext BindingContext { get; set; }
    }

    public class MvxBindingContext : IMvxBindingContext
    {
        private readonly List<Action> _delayedActions = new();
        private readonly List<(object Target, IMvxUpdateableBinding Binding)> _bindings = new();
        private object _dataContext;

        public MvxBindingContext(object dataContext)
        {
            _dataContext = dataContext;
        }

        public event EventHandler DataContextChanged;

        public object DataContext
        {
            get => _dataContext;
            set
            {
                if (ReferenceEquals(_dataContext, value))
                    return;
                _dataContext = value;
                var actions = _delayedActions.ToList();
                _delayedActions.Clear();
                foreach (var action in actions)
                    action();
                foreach (var (_, binding) in _bindings.ToList())
                    binding.DataContext = _dataContext;
                DataContextChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void DelayBind(Action action) => _delayedActions.Add(action);

        public void RegisterBinding(object target, IMvxUpdateableBinding binding) => _bindings.Add((target, binding));

        /// <summary>Disposes every binding and sets the [MvxSetToNullAfterBinding] properties of their targets to null.</summary>
        public void ClearAllBindings()
        {
            var entries = _bindings.ToList();
            _bindings.Clear();
            _delayedActions.Clear();
            foreach (var (_, binding) in entries)
                binding.Dispose();
            foreach (var target in entries.Select(e => e.Target).Where(t => t != null).Distinct())
            {
                foreach (var property in target.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (property.CanWrite && !property.PropertyType.IsValueType
                        && property.GetCustomAttribute<MvxSetToNullAfterBindingAttribute>(true) != null)
                        property.SetValue(target, null);
                }
            }
        }
    }
}
