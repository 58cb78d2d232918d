using System;
using System.Reflection;

namespace Pelmerel.Mobile.Commons.Core.Extensions;

public static class AssemblyExtensions
{
	/// <summary>
	/// When the assembly was built, taken as the time its file was written (UTC).
	/// </summary>
	public static DateTime GetBuildTime(this Assembly assembly) => System.IO.File.GetLastWriteTimeUtc(assembly.Location);
}
