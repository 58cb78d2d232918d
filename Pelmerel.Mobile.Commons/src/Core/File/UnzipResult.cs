namespace Pelmerel.Mobile.Commons.Core.File;

public enum UnzipResult
{
	Ok,
	/// <summary>
	/// Same as Ok.
	/// </summary>
	Success = Ok,
	/// <summary>
	/// The archive is encrypted and the given password does not open it.
	/// </summary>
	InvalidPassword,
	/// <summary>
	/// The file is missing or not a readable zip archive.
	/// </summary>
	InvalidFile,
	/// <summary>
	/// The archive is encrypted and no password was given.
	/// </summary>
	PasswordIsEmpty,
	/// <summary>
	/// An entry could not be read from the archive or written to the target folder.
	/// </summary>
	ExtractStreamFailed
}
