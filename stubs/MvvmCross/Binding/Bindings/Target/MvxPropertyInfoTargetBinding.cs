// Stand-in for MvvmCross Binding: binding to a plain property of the target
// (MvvmCross.Binding.Bindings.Target.MvxPropertyInfoTargetBinding). Two-way when the target raises a
// "<Property>Changed" event or PropertyChanged for the property.
using System.ComponentModel;
using System.Reflection;

namespace MvvmCross.Binding.Bindings.Target
{
    public class MvxPropertyInfoTargetBinding : MvxTargetBinding
    {
        private EventInfo _changedEvent;
        private Delegate _changedHandler;

        public MvxPropertyInfoTargetBinding(object target, PropertyInfo targetPropertyInfo) : base(target)
        {
            TargetPropertyInfo = targetPropertyInfo;
        }

        public PropertyInfo TargetPropertyInfo { get; }

        public override Type TargetValueType => TargetPropertyInfo.PropertyType;

        public override void SetValue(object value)
        {
            var target = Target;
            if (target == null || !TargetPropertyInfo.CanWrite)
                return;
            TargetPropertyInfo.SetValue(target, MvxValueConversion.MakeSafeValue(TargetPropertyInfo.PropertyType, value));
        }

        public override void SubscribeToEvents()
        {
            var target = Target;
            if (target == null)
                return;
            // MvvmCross keeps this event listening in a separate
            // MvxWithEventPropertyInfoTargetBinding, whose DefaultMode is TwoWay. Here DefaultMode
            // stays the inherited OneWay, even when the event is found.
            _changedEvent = target.GetType().GetEvent(TargetPropertyInfo.Name + "Changed", BindingFlags.Public | BindingFlags.Instance);
            if (_changedEvent != null)
            {
                var invoke = _changedEvent.EventHandlerType.GetMethod("Invoke");
                var parameters = invoke.GetParameters();
                if (invoke.ReturnType == typeof(void) && parameters.Length == 2)
                {
                    var handler = GetType().GetMethod(nameof(OnTargetEvent), BindingFlags.NonPublic | BindingFlags.Instance)
                        .MakeGenericMethod(parameters[1].ParameterType);
                    _changedHandler = Delegate.CreateDelegate(_changedEvent.EventHandlerType, this, handler);
                    _changedEvent.AddEventHandler(target, _changedHandler);
                    return;
                }
                _changedEvent = null;
            }
            if (target is INotifyPropertyChanged notifier)
                notifier.PropertyChanged += OnTargetPropertyChanged;
        }

        private void OnTargetEvent<TArgs>(object sender, TArgs args) => FireCurrentValue();

        private void OnTargetPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == TargetPropertyInfo.Name)
                FireCurrentValue();
        }

        private void FireCurrentValue()
        {
            var target = Target;
            if (target != null && TargetPropertyInfo.CanRead)
                FireValueChanged(TargetPropertyInfo.GetValue(target));
        }

        protected override void Dispose(bool isDisposing)
        {
            var target = Target;
            if (isDisposing && target != null)
            {
                if (_changedEvent != null)
                    _changedEvent.RemoveEventHandler(target, _changedHandler);
                else if (target is INotifyPropertyChanged notifier)
                    notifier.PropertyChanged -= OnTargetPropertyChanged;
                _changedEvent = null;
            }
            base.Dispose(isDisposing);
        }
    }
}
