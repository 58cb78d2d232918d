/*
 * Reads the version string and date stored in a SourceControlInfoAttribute on the assembly that
 * calls the property.
 */
namespace Pelmerel.Mobile.Commons;

using System;
using System.Globalization;
using System.Reflection;

public static class SourceControlInfo
{
	/// <summary>
	/// GetCallingAssembly picks the assembly of the caller. That assembly must carry the attribute,
	/// because the lookup result is used without a null check.
	/// </summary>
	public static String Version => GetSourceControlInfo(Assembly.GetCallingAssembly()).Version;

	public static DateTime DateTimeValue => GetSourceControlInfo(Assembly.GetCallingAssembly()).DateTimeValue;

	private static SourceControlInfoAttribute GetSourceControlInfo(Assembly assembly)
	{
		return (SourceControlInfoAttribute)Attribute.GetCustomAttribute(assembly, typeof(SourceControlInfoAttribute), false);
	}
}

[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
public class SourceControlInfoAttribute : Attribute
{
	private readonly DateTime dateTimeValue;

	internal DateTime DateTimeValue
	{
		get { return this.dateTimeValue; }
	}

	public String Version { get; set; }

	public SourceControlInfoAttribute(String version, String isoDateTimeString)
	{
		this.Version = version;
		// Parsed with the invariant culture, so the date string reads the same on any device
		// locale; a malformed string throws FormatException when the attribute is built.
		this.dateTimeValue = DateTime.Parse(isoDateTimeString, CultureInfo.InvariantCulture);
	}
}
