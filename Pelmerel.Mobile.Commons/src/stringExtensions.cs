/*
 * String helpers for hashing, trimming a known prefix or suffix, and shortening text for display.
 */
namespace Pelmerel.Mobile.Commons;

using System;
using System.Security.Cryptography;
using System.Text;

public static class StringExtensions
{
	/// <summary>
	/// MD5 of the UTF-8 bytes, returned as 32 lowercase hex characters.
	/// </summary>
	public static String GetMD5Hash(this String input)
	{
		using var md5 = MD5.Create();
		var inputByteArray = Encoding.UTF8.GetBytes(input);
		var hashbyteArray = md5.ComputeHash(inputByteArray);

		return hashbyteArray.ToHexString();
	}

	/// <summary>
	/// Example: StripPrefix("v1.2", "v") gives "1.2"; text without the prefix is returned
	/// unchanged.
	/// </summary>
	public static String StripPrefix(this String @string, String prefix)
	{
		return @string.StartsWith(prefix) ? @string.Substring(prefix.Length, @string.Length - prefix.Length) : @string;
	}

	public static String StripSuffix(this String @string, String suffix)
	{
		return @string.EndsWith(suffix) ? @string.Substring(0, @string.Length - suffix.Length) : @string;
	}

	/// <summary>
	/// Example: "abcdef" with maxLength 3 gives "abc...", so the result can be up to three
	/// characters longer than maxLength.
	/// </summary>
	public static String WithEllipsisIfLongerThan(this String @string, Int32 maxLength)
	{
		return @string.Length > maxLength ? @string.Substring(0, maxLength) + "..." : @string;
	}
}
