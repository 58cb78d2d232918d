// Stand-in for MvvmCross Binding: one binding between a source path of the data context and a target
// (MvvmCross.Binding.Bindings.MvxFullBinding): copies the source value to the target through the
// converter, follows source changes, and writes target changes back when two-way.
using System.Globalization;
using MvvmCross.Base;
using MvvmCross.Binding.Bindings.Source;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Binding.Combiners;
using MvvmCross.Converters;

namespace MvvmCross.Binding.Bindings
{
    public class MvxBindingDescription
    {
        public string TargetName { get; set; }
        /// <summary>Dotted path from the data context; empty binds the data context itself.</summary>
        public string SourcePath { get; set; }
        /// <summary>With a combiner: the paths whose values it combines (SourcePath is then unused).</summary>
        public IReadOnlyList<string> CombinedSourcePaths { get; set; }
        public IMvxValueCombiner Combiner { get; set; }
        public IMvxValueConverter Converter { get; set; }
        public object FallbackValue { get; set; }
        public MvxBindingMode Mode { get; set; }

        public override string ToString() => $"{TargetName} <- {SourcePath} ({Mode})";
    }

    public interface IMvxUpdateableBinding : IDisposable
    {
        object DataContext { get; set; }
    }

    public class MvxFullBinding : IMvxUpdateableBinding
    {
        private readonly MvxBindingDescription _description;
        private readonly IMvxTargetBinding _targetBinding;
        private readonly List<MvxSourcePath> _sources;
        private readonly MvxBindingMode _mode;
        private object _dataContext;
        private bool _updatingTarget;

        public MvxFullBinding(object target, MvxBindingDescription description)
        {
            _description = description;
            if (!MvxTargetBindingFactoryRegistry.Default.TryCreateBinding(target, description.TargetName, out _targetBinding))
                System.Diagnostics.Trace.TraceWarning($"Binding: no target '{description.TargetName}' on {target?.GetType().Name}");

            var paths = description.Combiner != null ? description.CombinedSourcePaths : new[] { description.SourcePath };
            _sources = paths.Select(p => new MvxSourcePath(p)).ToList();

            _mode = description.Mode == MvxBindingMode.Default && _targetBinding != null ? _targetBinding.DefaultMode : description.Mode;
            if (_mode == MvxBindingMode.Default)
                _mode = MvxBindingMode.OneWay;

            if (_targetBinding == null)
                return;
            if (_mode is MvxBindingMode.OneWay or MvxBindingMode.TwoWay)
            {
                foreach (var source in _sources)
                    source.Changed += OnSourceChanged;
            }
            // Only TwoWay listens to the target here, while MvvmCross also writes target changes
            // back for OneWayToSource.
            if (_mode == MvxBindingMode.TwoWay && description.Combiner == null)
            {
                _targetBinding.SubscribeToEvents();
                _targetBinding.ValueChanged += OnTargetValueChanged;
            }
        }

        public object DataContext
        {
            get => _dataContext;
            set
            {
                _dataContext = value;
                foreach (var source in _sources)
                    source.Root = value;
                UpdateTargetFromSource();
            }
        }

        private void OnSourceChanged(object sender, EventArgs e) => UpdateTargetFromSource();

        private void UpdateTargetFromSource()
        {
            if (_targetBinding == null)
                return;
            var value = GetSourceValue();
            MvxMainThread.Run(() =>
            {
                _updatingTarget = true;
                try
                {
                    _targetBinding.SetValue(value);
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.TraceWarning($"Binding: setting {_description} failed: {e.Message}");
                }
                finally
                {
                    _updatingTarget = false;
                }
            });
        }

        private object GetSourceValue()
        {
            bool available;
            object value;
            if (_description.Combiner != null)
            {
                var values = _sources.Select(s => s.TryGetValue(out var v) ? v : null).ToList();
                available = _description.Combiner.TryGetValue(values, out value);
            }
            else
            {
                available = _sources[0].TryGetValue(out value);
            }
            if (!available)
                return _description.FallbackValue;
            if (_description.Converter == null)
                return value;
            try
            {
                // The converter parameter is always null in this stub, while MvvmCross passes the
                // binding's converter parameter.
                return _description.Converter.Convert(value, _targetBinding.TargetValueType, null, CultureInfo.CurrentUICulture);
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.TraceWarning($"Binding: converting for {_description} failed: {e.Message}");
                return _description.FallbackValue;
            }
        }

        private void OnTargetValueChanged(object sender, MvxTargetChangedEventArgs e)
        {
            if (_updatingTarget)
                return;
            var source = _sources[0];
            var value = e.Value;
            try
            {
                if (_description.Converter != null)
                    value = _description.Converter.ConvertBack(value, source.ValueType, null, CultureInfo.CurrentUICulture);
                source.TrySetValue(value);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceWarning($"Binding: writing back {_description} failed: {ex.Message}");
            }
        }

        public void Dispose()
        {
            foreach (var source in _sources)
            {
                source.Changed -= OnSourceChanged;
                source.Dispose();
            }
            if (_targetBinding != null)
            {
                _targetBinding.ValueChanged -= OnTargetValueChanged;
                _targetBinding.Dispose();
            }
        }
    }
}
