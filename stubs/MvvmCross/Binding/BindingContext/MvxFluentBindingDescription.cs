// Stand-in for MvvmCross Binding: fluent binding descriptions
// (MvvmCross.Binding.BindingContext.MvxFluentBindingDescription, MvxFluentBindingDescriptionSet).
using System.Linq.Expressions;
using MvvmCross.Binding.Bindings;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Binding.Combiners;
using MvvmCross.Converters;

namespace MvvmCross.Binding.BindingContext
{
    public class MvxFluentBindingDescriptionSet<TOwningTarget, TSource>
        where TOwningTarget : class, IMvxBindingContextOwner
    {
        private readonly TOwningTarget _owner;
        private readonly List<Action> _applies = new();

        public MvxFluentBindingDescriptionSet(TOwningTarget owner)
        {
            _owner = owner;
        }

        public MvxFluentBindingDescription<TChildTarget, TSource> Bind<TChildTarget>(TChildTarget childTarget)
            where TChildTarget : class
        {
            var description = new MvxFluentBindingDescription<TChildTarget, TSource>(_owner, childTarget);
            _applies.Add(description.Apply);
            return description;
        }

        /// <summary>Creates every binding described, registers it with the owner and feeds it the current data context.</summary>
        public void Apply()
        {
            foreach (var apply in _applies)
                apply();
            _applies.Clear();
        }
    }

    public class MvxFluentBindingDescription<TTarget, TSource>
        where TTarget : class
    {
        private readonly IMvxBindingContextOwner _owner;
        private readonly TTarget _target;
        private readonly MvxBindingDescription _description = new() { Mode = MvxBindingMode.Default, SourcePath = string.Empty };

        public MvxFluentBindingDescription(IMvxBindingContextOwner owner, TTarget target)
        {
            _owner = owner;
            _target = target;
        }

        /// <summary>A property of the target (v => v.Text), or a Bind*() name method (v => v.BindClick()).</summary>
        public MvxFluentBindingDescription<TTarget, TSource> For(Expression<Func<TTarget, object>> targetPropertyPath)
        {
            var body = MvxBindingExpressions.StripConvert(targetPropertyPath.Body);
            _description.TargetName = body is MethodCallExpression call && call.Method.ReturnType == typeof(string)
                ? (string)targetPropertyPath.Compile()(_target)
                : MvxBindingExpressions.GetPath(targetPropertyPath);
            return this;
        }

        /// <summary>
        /// Only an expression path is taken here, while MvvmCross also has To(string) for a dotted
        /// source path.
        /// </summary>
        public MvxFluentBindingDescription<TTarget, TSource> To(Expression<Func<TSource, object>> sourceProperty)
        {
            _description.SourcePath = MvxBindingExpressions.GetPath(sourceProperty);
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> ByCombining(IMvxValueCombiner combiner, params Expression<Func<TSource, object>>[] properties)
        {
            _description.Combiner = combiner;
            _description.CombinedSourcePaths = properties.Select(MvxBindingExpressions.GetPath).ToList();
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> OneWay() => Mode(MvxBindingMode.OneWay);

        public MvxFluentBindingDescription<TTarget, TSource> TwoWay() => Mode(MvxBindingMode.TwoWay);

        public MvxFluentBindingDescription<TTarget, TSource> OneTime() => Mode(MvxBindingMode.OneTime);

        private MvxFluentBindingDescription<TTarget, TSource> Mode(MvxBindingMode mode)
        {
            _description.Mode = mode;
            return this;
        }

        /// <summary>
        /// Only a converter type is taken here; MvvmCross also accepts a converter instance or
        /// name, and a converter parameter.
        /// </summary>
        public MvxFluentBindingDescription<TTarget, TSource> WithConversion<TValueConverter>()
            where TValueConverter : IMvxValueConverter, new()
        {
            _description.Converter = new TValueConverter();
            return this;
        }

        /// <summary>The target value used while the source path cannot be read.</summary>
        public MvxFluentBindingDescription<TTarget, TSource> WithFallback(object fallback)
        {
            _description.FallbackValue = fallback;
            return this;
        }

        public void Apply()
        {
            if (string.IsNullOrEmpty(_description.TargetName))
            {
                if (MvxBindingNameRegistry.Default.TryGetDefaultBindingName(_target.GetType(), out var name))
                    _description.TargetName = name;
            }
            _owner.AddBinding(_target, new MvxFullBinding(_target, _description));
        }
    }

    internal static class MvxBindingExpressions
    {
        public static Expression StripConvert(Expression expression)
        {
            while (expression is UnaryExpression { NodeType: ExpressionType.Convert or ExpressionType.ConvertChecked or ExpressionType.TypeAs } unary)
                expression = unary.Operand;
            return expression;
        }

        /// <summary>"A.B.C" for x => ((T)x.A).B.C; empty for x => x.</summary>
        public static string GetPath(LambdaExpression lambda)
        {
            var parts = new List<string>();
            var current = StripConvert(lambda.Body);
            while (current is MemberExpression member)
            {
                parts.Add(member.Member.Name);
                current = member.Expression == null ? null : StripConvert(member.Expression);
            }
            // An indexer step such as x => x.Items[0] throws here, while MvvmCross turns it into
            // the path "Items[0]".
            if (current is not ParameterExpression)
                throw new ArgumentException($"Unsupported binding expression: {lambda}");
            parts.Reverse();
            return string.Join(".", parts);
        }
    }
}
