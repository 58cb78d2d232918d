using System;

namespace Pelmerel.Mobile.Commons.Core.Extensions;

public static class UriExtensions
{
	/// <summary>
	/// An absolute file path as a file URI, e.g. "/data/a b.txt" gives "file:///data/a%20b.txt".
	/// </summary>
	public static Uri ToFileUri(this String path) => new Uri(path);

	/// <summary>
	/// The local path of a URI, unescaped; the reverse of ToFileUri.
	/// </summary>
	public static String ToPath(this Uri uri) => uri.LocalPath;
}
