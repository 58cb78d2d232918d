// Stand-in for MvvmValidation's NotifyDataErrorInfoAdapter: exposes a ValidationHelper's last
// result as INotifyDataErrorInfo and raises ErrorsChanged for each property whose errors changed.
using System.Collections;
using System.ComponentModel;

namespace MvvmValidation;

public class NotifyDataErrorInfoAdapter : INotifyDataErrorInfo
{
    private readonly ValidationHelper _validator;

    public NotifyDataErrorInfoAdapter(ValidationHelper validator)
    {
        _validator = validator;
        _validator.ResultChanged += (sender, e) => ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(e.Target));
    }

    public event EventHandler<DataErrorsChangedEventArgs>? ErrorsChanged;

    public bool HasErrors => !_validator.GetResult().IsValid;

    public IEnumerable GetErrors(string? propertyName) => _validator.GetResult().ErrorsFor(propertyName ?? string.Empty);
}
