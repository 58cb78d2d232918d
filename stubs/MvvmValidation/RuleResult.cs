// Stand-in for MvvmValidation's RuleResult: the outcome of one validation rule.
namespace MvvmValidation;

public class RuleResult
{
    public IReadOnlyList<string> Errors { get; }

    private RuleResult(IReadOnlyList<string> errors)
    {
        Errors = errors;
    }

    public static RuleResult Valid() => new RuleResult(Array.Empty<string>());

    public static RuleResult Invalid(string error) => new RuleResult(new[] { error });
}
