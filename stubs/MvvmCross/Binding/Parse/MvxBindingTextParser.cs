// Stand-in for MvvmCross Binding: reads the text form of bindings written in layouts
// ("Text Title; Visibility IsVisible, Converter=Visibility, Mode=TwoWay") into binding descriptions
// (MvvmCross.Binding.Parse). Keys: Converter, ConverterParameter, FallbackValue, Mode.
using System.Globalization;
using System.Text;
using MvvmCross.Binding.Bindings;
using MvvmCross.Converters;

namespace MvvmCross.Binding.Parse
{
    public static class MvxBindingTextParser
    {
        public static IReadOnlyList<MvxBindingDescription> Parse(string text)
        {
            var descriptions = new List<MvxBindingDescription>();
            foreach (var part in Split(text ?? string.Empty, ';'))
            {
                var item = part.Trim();
                if (item.Length == 0)
                    continue;
                var clauses = Split(item, ',');
                var head = clauses[0].Trim();
                var space = head.IndexOfAny(new[] { ' ', '\t', '\n', '\r' });
                var description = new MvxBindingDescription
                {
                    TargetName = space < 0 ? head : head[..space],
                    SourcePath = space < 0 ? string.Empty : head[(space + 1)..].Trim(),
                    Mode = MvxBindingMode.Default
                };
                if (description.SourcePath == ".")
                    description.SourcePath = string.Empty;
                foreach (var clause in clauses.Skip(1))
                {
                    var equals = clause.IndexOf('=');
                    if (equals < 0)
                        throw new FormatException($"Binding text '{item}': expected Key=Value in '{clause}'");
                    var key = clause[..equals].Trim();
                    var value = ParseValue(clause[(equals + 1)..].Trim());
                    switch (key)
                    {
                        case "Converter":
                            description.Converter = MvxValueConverterRegistry.Current.Find((string)value);
                            break;
                        case "ConverterParameter":
                            description.ConverterParameter = value;
                            break;
                        case "FallbackValue":
                            description.FallbackValue = value;
                            break;
                        case "Mode":
                            description.Mode = Enum.Parse<MvxBindingMode>((string)value, true);
                            break;
                        default:
                            throw new FormatException($"Binding text '{item}': unknown key '{key}'");
                    }
                }
                descriptions.Add(description);
            }
            return descriptions;
        }

        private static object ParseValue(string text)
        {
            if (text.Length >= 2 && (text[0] == '\'' || text[0] == '"') && text[^1] == text[0])
                return text[1..^1];
            if (text == "null")
                return null;
            if (bool.TryParse(text, out var flag))
                return flag;
            if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var integer))
                return integer is >= int.MinValue and <= int.MaxValue ? (int)integer : integer;
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
                return number;
            return text;
        }

        /// <summary>Splits at the separator outside quotes.</summary>
        private static List<string> Split(string text, char separator)
        {
            var parts = new List<string>();
            var current = new StringBuilder();
            char quote = '\0';
            foreach (var c in text)
            {
                if (quote != '\0')
                {
                    if (c == quote)
                        quote = '\0';
                }
                else if (c == '\'' || c == '"')
                {
                    quote = c;
                }
                else if (c == separator)
                {
                    parts.Add(current.ToString());
                    current.Clear();
                    continue;
                }
                current.Append(c);
            }
            parts.Add(current.ToString());
            return parts;
        }
    }
}
