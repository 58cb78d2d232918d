// Stand-in for MvvmCross Binding: binding a command to an event of the target by the event's name
// (MvvmCross.Binding.Bindings.Target.MvxEventNameTargetBinding): raising the event executes the command.
using System.Reflection;
using System.Windows.Input;

namespace MvvmCross.Binding.Bindings.Target
{
    public class MvxEventNameTargetBinding : MvxTargetBinding
    {
        private readonly EventInfo _event;
        private readonly Delegate _handler;
        private ICommand _command;

        public MvxEventNameTargetBinding(object target, EventInfo eventInfo) : base(target)
        {
            _event = eventInfo;
            var parameters = eventInfo.EventHandlerType.GetMethod("Invoke").GetParameters();
            var handler = GetType().GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance)
                .MakeGenericMethod(parameters[1].ParameterType);
            _handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, this, handler);
            _event.AddEventHandler(target, _handler);
        }

        public override Type TargetValueType => typeof(ICommand);

        public override void SetValue(object value) => _command = value as ICommand;

        private void OnEvent<TArgs>(object sender, TArgs args)
        {
            if (_command != null && _command.CanExecute(null))
                _command.Execute(null);
        }

        protected override void Dispose(bool isDisposing)
        {
            var target = Target;
            if (isDisposing && target != null)
                _event.RemoveEventHandler(target, _handler);
            base.Dispose(isDisposing);
        }
    }
}
