/*
 * Reads a System.Drawing.Color from a JSON string of four comma-separated integers in red, green,
 * blue, alpha order. Writing a Color always throws NotSupportedException.
 */
using System.Drawing;
using Newtonsoft.Json;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Themes;

public class ColorJsonConverter : JsonConverter<Color>
{
    public override void WriteJson(JsonWriter writer, Color value, JsonSerializer serializer)
    {
        throw new NotSupportedException("Writing colors is not supported.");
    }

    public override Color ReadJson(JsonReader reader, Type objectType, Color existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        var colorString = ((string) reader.Value).Trim();

        var colorValues = colorString.Split(',');

        // The fourth part is the alpha. For example, "255, 0, 0, 128" gives half-transparent red;
        // int.Parse tolerates the spaces. Fewer than four parts makes the indexing throw.
        return Color.FromArgb(int.Parse(colorValues[3]), int.Parse(colorValues[0]), int.Parse(colorValues[1]), int.Parse(colorValues[2]));
    }
}
