// Stand-in for MvvmValidation's RuleResult: the outcome of one validation rule.
namespace MvvmValidation;

public class RuleResult
{
    public bool IsValid { get; }

    public IReadOnlyList<string> Errors { get; }

    private RuleResult(bool isValid, IReadOnlyList<string> errors)
    {
        IsValid = isValid;
        Errors = errors;
    }

    public static RuleResult Valid() => new RuleResult(true, Array.Empty<string>());

    public static RuleResult Invalid(string error) => new RuleResult(false, new[] { error });
}
