// Stand-in for MvvmCross Binding: the source side of a binding: a property path read from the data
// context, following INotifyPropertyChanged at every step (MvvmCross.Binding.Bindings.Source).
using System.ComponentModel;
using System.Reflection;

namespace MvvmCross.Binding.Bindings.Source
{
    public sealed class MvxSourcePath : IDisposable
    {
        private readonly string[] _segments;
        private readonly List<INotifyPropertyChanged> _observed = new();
        private object _root;

        /// <param name="path">Dotted property names; empty means the data context itself.</param>
        public MvxSourcePath(string path)
        {
            _segments = string.IsNullOrEmpty(path) ? Array.Empty<string>() : path.Split('.');
        }

        /// <summary>Raised when any object along the path reports a change of the property read from it.</summary>
        public event EventHandler Changed;

        public object Root
        {
            get => _root;
            set
            {
                _root = value;
                Observe();
            }
        }

        /// <summary>False when the data context is unset or a step of the path is null or missing.</summary>
        public bool TryGetValue(out object value)
        {
            value = _root;
            if (_root == null)
                return false;
            foreach (var segment in _segments)
            {
                if (value == null)
                    return false;
                var property = FindProperty(value, segment);
                if (property == null || !property.CanRead)
                    return false;
                value = property.GetValue(value);
            }
            return true;
        }

        /// <summary>The declared type of the last property, for converting values written back.</summary>
        public Type ValueType
        {
            get
            {
                if (!TryGetOwner(out var owner))
                    return typeof(object);
                return _segments.Length == 0 ? owner?.GetType() ?? typeof(object) : FindProperty(owner, _segments[^1])?.PropertyType ?? typeof(object);
            }
        }

        /// <summary>Writes the last property of the path; false when it cannot be reached or written.</summary>
        public bool TrySetValue(object value)
        {
            if (_segments.Length == 0 || !TryGetOwner(out var owner) || owner == null)
                return false;
            var property = FindProperty(owner, _segments[^1]);
            if (property == null || !property.CanWrite)
                return false;
            property.SetValue(owner, MvxValueConversion.MakeSafeValue(property.PropertyType, value));
            return true;
        }

        private bool TryGetOwner(out object owner)
        {
            owner = _root;
            if (_root == null)
                return false;
            for (var i = 0; i < _segments.Length - 1; i++)
            {
                if (owner == null)
                    return false;
                var property = FindProperty(owner, _segments[i]);
                if (property == null)
                    return false;
                owner = property.GetValue(owner);
            }
            return true;
        }

        private static PropertyInfo FindProperty(object source, string name)
        {
            try
            {
                return source.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            }
            catch (AmbiguousMatchException)
            {
                // A property hidden with 'new' in a derived class: the most derived one is the one read.
                return source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(p => p.Name == name)
                    .OrderByDescending(p => Depth(p.DeclaringType))
                    .First();
            }
        }

        private static int Depth(Type type)
        {
            var depth = 0;
            for (var t = type; t != null; t = t.BaseType)
                depth++;
            return depth;
        }

        private void Observe()
        {
            Unobserve();
            var current = _root;
            for (var i = 0; i < _segments.Length && current != null; i++)
            {
                if (current is INotifyPropertyChanged notifier)
                {
                    notifier.PropertyChanged += OnPropertyChanged;
                    _observed.Add(notifier);
                }
                var property = FindProperty(current, _segments[i]);
                if (property == null || !property.CanRead)
                    break;
                current = property.GetValue(current);
            }
        }

        private void Unobserve()
        {
            foreach (var notifier in _observed)
                notifier.PropertyChanged -= OnPropertyChanged;
            _observed.Clear();
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var index = _observed.IndexOf((INotifyPropertyChanged)sender);
            if (index < 0)
                return;
            if (!string.IsNullOrEmpty(e.PropertyName) && e.PropertyName != _segments[index])
                return;
            // A changed step may lead to other objects further along the path.
            if (index < _segments.Length - 1)
                Observe();
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            Unobserve();
            _root = null;
        }
    }
}
