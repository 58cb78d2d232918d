/*
 * Maps folder kinds to paths, lists plain and bundled files, builds bundled SQL scripts into
 * databases, extracts zip archives and wraps common file operations. The root and temporary paths
 * are fixed at construction. GetFilesFromResources reuses GetFiles for both the wanted files and
 * the scripts, and GetFullPath for where built databases go. The Try methods, ReadAllTextAsync and
 * the zip methods turn the listed file-system exceptions into false, null or an UnzipResult, and
 * any other exception reaches the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.Zip;

using Microsoft.Data.Sqlite;

namespace Pelmerel.Mobile.Commons.Core.File;

/// <summary>
/// Keeps the app's files under one data root, given by the host: Cache, Caches, Documents,
/// PersonalFolder and Private are the root itself, Temp and TemporaryFiles its subfolder
/// "TemporaryFiles". Bundled files are read from the "Assets" folder beside the app.
/// </summary>
public class FileStore : IFileStore
{
	private const String TemporaryFolderName = "TemporaryFiles";
	private const String DatabaseExtension = ".DB";
	private const String SqlExtension = ".sql";

	private readonly String _rootFolder;
	private readonly String _temporaryFolder;
	private readonly String _resourcesFolder = Path.Combine(AppContext.BaseDirectory, "Assets");

	public FileStore(String rootFolder)
	{
		// GetFullPath resolves a relative root against the current directory at construction, and
		// a null root throws here rather than on first use.
		_rootFolder = Path.GetFullPath(rootFolder ?? throw new ArgumentNullException(nameof(rootFolder)));
		_temporaryFolder = Path.Combine(_rootFolder, TemporaryFolderName);
	}

	public String GetFullPath(FolderType folderType, String relativePath)
	{
		// Any value other than Temp and TemporaryFiles, including one outside the enum, maps to
		// the root.
		var folder = folderType switch
		{
			FolderType.Temp or FolderType.TemporaryFiles => _temporaryFolder,
			_ => _rootFolder
		};
		// Path.Combine drops the folder when relativePath is rooted, and "" gives the folder
		// itself.
		return Path.Combine(folder, relativePath);
	}

	public Boolean ExistsFile(String path) => System.IO.File.Exists(path);

	public Boolean ExistsDirectory(String path) => Directory.Exists(path);

	public IEnumerable<String> GetFiles(String directory, String extension)
	{
		if (!Directory.Exists(directory))
		{
			return Array.Empty<String>();
		}

		// The extension must carry its dot, since Path.GetExtension returns one: ".sql" matches
		// "a.SQL", while "sql" matches nothing.
		return Directory.GetFiles(directory)
			.Where(file => extension == null || String.Equals(Path.GetExtension(file), extension, StringComparison.OrdinalIgnoreCase))
			.ToArray();
	}

	/// <summary>
	/// Databases are bundled as SQL scripts: for ".DB", each bundled "name.sql" without a bundled
	/// "name.DB" is run into a database "name.DB" under the data root (made again when the script
	/// is newer), and that file is given.
	/// </summary>
	public IEnumerable<String> GetFilesFromResources(String extension, String resourceFolder)
	{
		var folder = Path.Combine(_resourcesFolder, resourceFolder);
		var files = GetFiles(folder, extension).ToList();
		if (!String.Equals(extension, DatabaseExtension, StringComparison.OrdinalIgnoreCase))
		{
			return files;
		}

		foreach (var script in GetFiles(folder, SqlExtension))
		{
			var name = Path.GetFileNameWithoutExtension(script);
			// A bundled database wins over a script of the same name: with x.DB and x.sql both
			// bundled, only the bundled x.DB is given.
			if (files.Any(file => String.Equals(Path.GetFileNameWithoutExtension(file), name, StringComparison.OrdinalIgnoreCase)))
			{
				continue;
			}

			// The caller's extension names the file, so ".db" builds "name.db" under
			// root/Resources/resourceFolder.
			var database = Path.Combine(GetFullPath(FolderType.Cache, Path.Combine("Resources", resourceFolder)), name + extension);
			// The database is rebuilt when it is missing or older than its script by last write
			// time. A failure in CreateDatabase is not caught and ends the whole call.
			if (!System.IO.File.Exists(database) || System.IO.File.GetLastWriteTimeUtc(database) < System.IO.File.GetLastWriteTimeUtc(script))
			{
				CreateDatabase(script, database);
			}
			files.Add(database);
		}

		return files;
	}

	/// <summary>
	/// The script runs into a new file beside the target, which then replaces the target, so no
	/// half-made database is ever given.
	/// </summary>
	private static void CreateDatabase(String script, String database)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(database));
		var newDatabase = database + ".new";
		// Removes a leftover from an interrupted build so the script runs into an empty file;
		// deleting a missing file does not throw.
		System.IO.File.Delete(newDatabase);
		// Without pooling, the file is closed when the connection is disposed, which the move
		// below needs.
		using (var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = newDatabase, Pooling = false }.ToString()))
		{
			connection.Open();
			using var command = connection.CreateCommand();
			command.CommandText = System.IO.File.ReadAllText(script);
			command.ExecuteNonQuery();
		}
		System.IO.File.Move(newDatabase, database, true);
	}

	public UnzipResult ExtractZip(String zipFile, String password, String targetDirectory)
	{
		ZipFile zip;
		try
		{
			// Failures to open become InvalidFile, and other exception types propagate.
			zip = new ZipFile(zipFile);
		}
		catch (Exception e) when (e is SharpZipBaseException or IOException or UnauthorizedAccessException or ArgumentException)
		{
			return UnzipResult.InvalidFile;
		}

		using (zip)
		{
			var entries = zip.Cast<ZipEntry>().Where(entry => entry.IsFile).ToArray();
			// Checked before anything is written, and only when some entry is encrypted, so a
			// plain archive extracts with an empty password.
			if (String.IsNullOrEmpty(password) && entries.Any(entry => entry.IsCrypted))
			{
				return UnzipResult.PasswordIsEmpty;
			}

			zip.Password = password;
			// Turns each entry name into a path under targetDirectory.
			var names = new WindowsNameTransform(targetDirectory);
			foreach (var entry in entries)
			{
				try
				{
					var target = names.TransformFile(entry.Name);
					Directory.CreateDirectory(Path.GetDirectoryName(target));
					using var input = zip.GetInputStream(entry);
					// File.Create replaces an existing file. The first failing entry ends
					// extraction, and files already written stay.
					using var output = System.IO.File.Create(target);
					input.CopyTo(output);
				}
				catch (SharpZipBaseException) when (entry.IsCrypted)
				{
					// A wrong password fails the entry's password check or, rarely, its data.
					return UnzipResult.InvalidPassword;
				}
				catch (Exception e) when (e is SharpZipBaseException or IOException or UnauthorizedAccessException)
				{
					return UnzipResult.ExtractStreamFailed;
				}
			}
		}

		return UnzipResult.Ok;
	}

	public Boolean IsArchive(String path)
	{
		try
		{
			using var zip = new ZipFile(path);
			return true;
		}
		catch (Exception e) when (e is SharpZipBaseException or IOException or UnauthorizedAccessException or ArgumentException)
		{
			return false;
		}
	}

	public async Task<String> ReadAllTextAsync(String path)
	{
		try
		{
			return await System.IO.File.ReadAllTextAsync(path);
		}
		catch (Exception e) when (IsFileError(e))
		{
			return null;
		}
	}

	/// <summary>
	/// A missing folder counts as success, and a failure partway leaves whatever was already
	/// deleted gone.
	/// </summary>
	public Boolean TryCleanDirectory(String path) => Try(() =>
	{
		if (!Directory.Exists(path))
		{
			return;
		}
		foreach (var file in Directory.GetFiles(path))
		{
			System.IO.File.Delete(file);
		}
		foreach (var directory in Directory.GetDirectories(path))
		{
			Directory.Delete(directory, true);
		}
	});

	public Boolean TryCreateDirectory(String path) => Try(() => Directory.CreateDirectory(path));

	/// <summary>
	/// A missing folder gives true, while a non-recursive delete of a non-empty folder throws
	/// IOException and gives false.
	/// </summary>
	public Boolean TryDeleteDirectory(String path, Boolean recursive) => Try(() =>
	{
		if (Directory.Exists(path))
		{
			Directory.Delete(path, recursive);
		}
	});

	/// <summary>
	/// A missing file gives true, as File.Delete does not throw for it.
	/// </summary>
	public Boolean TryDeleteFile(String path) => Try(() => System.IO.File.Delete(path));

	public Boolean TryCopy(String source, String destination, Boolean overwrite) => Try(() =>
	{
		Directory.CreateDirectory(Path.GetDirectoryName(destination));
		System.IO.File.Copy(source, destination, overwrite);
	});

	public Boolean TryMoveFile(String source, String destination, Boolean overwrite) => Try(() =>
	{
		Directory.CreateDirectory(Path.GetDirectoryName(destination));
		System.IO.File.Move(source, destination, overwrite);
	});

	public Boolean TryGetCreationTimeUtc(String path, out DateTime? creationTimeUtc)
	{
		creationTimeUtc = System.IO.File.Exists(path) ? System.IO.File.GetCreationTimeUtc(path) : null;
		return creationTimeUtc.HasValue;
	}

	public Boolean TryGetLastAccessTime(String path, out DateTime? lastAccessTime)
	{
		// Local time, unlike the UTC creation time above.
		lastAccessTime = System.IO.File.Exists(path) ? System.IO.File.GetLastAccessTime(path) : null;
		return lastAccessTime.HasValue;
	}

	public Stream TryOpenCreateFileStream(String path, Boolean createTruncated = false, Boolean append = false)
	{
		try
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			// Append ignores createTruncated and opens the file write-only. ReadWrite sharing lets
			// other handles use the file meanwhile, and the caller disposes the stream.
			return append
				? new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite)
				: new FileStream(path, createTruncated ? FileMode.Create : FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
		}
		catch (Exception e) when (IsFileError(e))
		{
			return null;
		}
	}

	private static Boolean Try(Action action)
	{
		try
		{
			action();
			return true;
		}
		catch (Exception e) when (IsFileError(e))
		{
			return false;
		}
	}

	private static Boolean IsFileError(Exception e) =>
		e is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException;
}
