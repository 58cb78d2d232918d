using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Pelmerel.Mobile.Commons.Core.File;

/// <summary>
/// File access of the app. The Try methods report failure by their result instead of throwing.
/// </summary>
public interface IFileStore
{
	/// <summary>
	/// The path of <paramref name="relativePath"/> (a folder or file name, or "" for the folder
	/// itself) in the given folder.
	/// </summary>
	String GetFullPath(FolderType folderType, String relativePath);

	Boolean ExistsFile(String path);

	Boolean ExistsDirectory(String path);

	/// <summary>
	/// Full paths of the files directly in <paramref name="directory"/> whose extension matches
	/// <paramref name="extension"/> ignoring case; null gives all files. A missing folder gives none.
	/// </summary>
	IEnumerable<String> GetFiles(String directory, String extension);

	/// <summary>
	/// Readable paths of the files bundled with the app in <paramref name="resourceFolder"/> whose
	/// extension matches <paramref name="extension"/> ignoring case.
	/// </summary>
	IEnumerable<String> GetFilesFromResources(String extension, String resourceFolder);

	/// <summary>
	/// Extracts all entries of a zip archive, encrypted with <paramref name="password"/> or not,
	/// into <paramref name="targetDirectory"/>.
	/// </summary>
	UnzipResult ExtractZip(String zipFile, String password, String targetDirectory);

	Boolean IsArchive(String path);

	/// <summary>
	/// Null when the file cannot be read.
	/// </summary>
	Task<String> ReadAllTextAsync(String path);

	/// <summary>
	/// Deletes everything inside the folder and keeps the folder.
	/// </summary>
	Boolean TryCleanDirectory(String path);

	Boolean TryCreateDirectory(String path);

	Boolean TryDeleteDirectory(String path, Boolean recursive);

	Boolean TryDeleteFile(String path);

	Boolean TryCopy(String source, String destination, Boolean overwrite);

	Boolean TryMoveFile(String source, String destination, Boolean overwrite);

	Boolean TryGetCreationTimeUtc(String path, out DateTime? creationTimeUtc);

	Boolean TryGetLastAccessTime(String path, out DateTime? lastAccessTime);

	/// <summary>
	/// Opens the file, creating it (and its folder) when missing: emptied when
	/// <paramref name="createTruncated"/>, positioned at its end for writing when
	/// <paramref name="append"/>, else as it is. Null when it cannot be opened.
	/// </summary>
	Stream TryOpenCreateFileStream(String path, Boolean createTruncated = false, Boolean append = false);
}
