// Stand-in for MvvmValidation's ValidationHelper: rules per target property, run by ValidateAll;
// GetResult gives the outcome of the last run, ResultChanged tells which targets changed.
using System.Linq.Expressions;

namespace MvvmValidation;

public class ValidationHelper
{
    private readonly List<(string Target, Func<RuleResult> Rule)> _rules = new();
    private Dictionary<string, IReadOnlyList<string>> _errors = new();

    public event EventHandler<ValidationResultChangedEventArgs> ResultChanged;

    public void AddRequiredRule(Expression<Func<object>> propertyExpression, string errorMessage)
    {
        var getValue = propertyExpression.Compile();
        AddRule(propertyExpression, () =>
        {
            var value = getValue();
            var missing = value == null || (value is string text && string.IsNullOrWhiteSpace(text));
            return missing ? RuleResult.Invalid(errorMessage) : RuleResult.Valid();
        });
    }

    public void AddRule(Expression<Func<object>> targetExpression, Func<RuleResult> validateDelegate)
    {
        _rules.Add((GetPropertyName(targetExpression), validateDelegate));
    }

    public ValidationResult ValidateAll()
    {
        var errors = _rules
            .GroupBy(r => r.Target)
            .ToDictionary(g => g.Key, g => (IReadOnlyList<string>)g.SelectMany(r => r.Rule().Errors).ToList());
        var previous = _errors;
        _errors = errors;

        foreach (var target in errors.Keys)
        {
            previous.TryGetValue(target, out var old);
            if (!(old ?? Array.Empty<string>()).SequenceEqual(errors[target]))
            {
                ResultChanged?.Invoke(this, new ValidationResultChangedEventArgs(target));
            }
        }

        return GetResult();
    }

    public ValidationResult GetResult() => new ValidationResult(_errors);

    private static string GetPropertyName(Expression<Func<object>> expression)
    {
        var body = expression.Body is UnaryExpression unary ? unary.Operand : expression.Body;
        return ((MemberExpression)body).Member.Name;
    }
}

public class ValidationResult
{
    private readonly IReadOnlyDictionary<string, IReadOnlyList<string>> _errors;

    public ValidationResult(IReadOnlyDictionary<string, IReadOnlyList<string>> errors)
    {
        _errors = errors;
    }

    public bool IsValid => _errors.Values.All(e => e.Count == 0);

    public IReadOnlyList<string> ErrorsFor(string target) =>
        _errors.TryGetValue(target, out var errors) ? errors : Array.Empty<string>();
}

/// <summary>
/// MvvmValidation's event arguments also carry the new ValidationResult and type Target as object.
/// This stub gives only a string Target.
/// </summary>
public class ValidationResultChangedEventArgs : EventArgs
{
    public string Target { get; }

    public ValidationResultChangedEventArgs(string target)
    {
        Target = target;
    }
}
