/*
 * Copies a file opened from a view intent into a "documents" folder under the app cache and
 * returns its local path. CacheFileData takes a name from the content provider or from the URI
 * path. It then reserves a unique empty file for that name through GenerateFileName and streams
 * the URI content into it. The path of the latest reservation is kept in a static field so that
 * DeleteLastCached can remove it later through the file store. The logger and the file store are
 * resolved lazily from the MvvmCross container.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using Android.Content;
using Android.Database;
using Android.Net;
using Android.Provider;

using Microsoft.Extensions.Logging;

using MvvmCross;

using Java.IO;

using Path = System.IO.Path;
using Uri = Android.Net.Uri;

using Pelmerel.Mobile.Commons.Extensions;
using Pelmerel.Mobile.Commons.Core.File;

namespace Pelmerel.Mobile.Commons.File;

using File = Java.IO.File;

[Android.Runtime.Register("pelmerel.mobile.commons.file.fileshelper"), Android.Runtime.Preserve(AllMembers = true)] // Needs to be kept for dynamic loading
public static class FilesHelper
{
	/// <summary>
	/// Set before the copy starts, so a file reserved by a failed copy can still be deleted.
	/// </summary>
	private static String _lastCached;

	private static ILogger Logger
	{
		get
		{
			// Resolved only once the factory is registered; until then this stays null and the
			// lookup is retried on every access.
			if (_logger == null && Mvx.IoCProvider.CanResolve<ILoggerFactory>())
			{
				_logger = Mvx.IoCProvider.GetSingleton<ILoggerFactory>().CreateLogger(typeof(FilesHelper));
			}
			return _logger;
		}
	}
	private static ILogger _logger;

	private static IFileStore FileStore
	{
		get
		{
			if (_fileStore == null && Mvx.IoCProvider.CanResolve<IFileStore>())
			{
				_fileStore = Mvx.IoCProvider.GetSingleton<IFileStore>();
			}
			return _fileStore;
		}
	}
	private static IFileStore _fileStore;

	public static Boolean IsMatchingIntentType(Intent intent)
	{
		return intent != null && intent.Action != null && intent.Action.Equals("android.intent.action.VIEW") && ("file".Equals(intent.Scheme) || "content".Equals(intent.Scheme));
	}

	public static String CacheFileData(Uri uri, Context context)
	{
		if (uri != null)
		{
			Logger?.LogDebug("URI scheme: {UriScheme}", uri.Scheme);
			Logger?.LogDebug("URI authority: {UriAuthority}", uri.Authority);
			Logger?.LogDebug("URI path: {UriPath}", uri.Path);
		}
		var filename = GetFileName(context, uri);
		var folder = GetDocumentCacheDir(context);
		var destination = GenerateFileName(filename, folder);

		// Null when no name was found, or when the empty file could not be created inside the
		// cache folder.
		if (destination == null)
		{
			return null;
		}

		var path = destination.AbsolutePath;

		_lastCached = path;
		Logger?.LogDebug("Resolved path: {Path}", path);
		if (!SynchronizingExtensions.RunSync(async () => await SaveFileFromUri(context, uri, path)))
		{
			return null;
		}

		return path;
	}

	public static File GenerateFileName(String name, File directory)
	{
		if (name == null)
		{
			return null;
		}
		var file = new File(directory, name);
		// Canonical paths resolve "..", so a name such as "../x" has a parent outside the folder
		// and is refused.
		if (!IsDirectChild(file, directory))
		{
			return null;
		}
		if (file.Exists())
		{
			// Example: if report.pdf exists, report-1.pdf and then report-2.pdf are tried until
			// one is free. A name with no dot after its first character is not renamed, so
			// CreateNewFile fails and null is returned.
			var index = name.LastIndexOf('.');
			if (index > 0)
			{
				var newName = name.Substring(0, index);
				var extension = name.Substring(index);
				var count = 0;
				while (file.Exists())
				{
					count++;
					name = $"{newName}-{count}{extension}";
					file = new File(directory, name);
				}
			}
		}

		try
		{
			if (!file.CreateNewFile())
			{
				return null;
			}
		}
		catch (Exception e)
		{
			Logger.LogError(e, "File creation failed");
			return null;
		}

		return file;
	}

	private static Boolean IsDirectChild(File file, File directory)
	{
		if (directory == null)
		{
			return file.ParentFile == null;
		}
		try
		{
			var parent = file.CanonicalFile.ParentFile;
			return parent != null && parent.Equals(directory.CanonicalFile);
		}
		catch (Exception e)
		{
			Logger?.LogError(e, "Resolving file path failed");
			return false;
		}
	}

	public static void DeleteLastCached()
	{
		if (String.IsNullOrEmpty(_lastCached))
		{
			return;
		}
		FileStore.TryDeleteFile(_lastCached);
	}

	private static String GetFileName(Context context, Uri uri)
	{
		var filename = String.Empty;
		if (uri.Scheme.Equals("content"))
		{
			ICursor cursor = context.ContentResolver.Query(uri, null, null, null, null);
			try
			{
				if (cursor != null && cursor.MoveToFirst())
				{
					filename = cursor.GetString(cursor.GetColumnIndex(IOpenableColumns.DisplayName));
				}
			}
			finally
			{
				cursor?.Close();
			}
		}

		// Falls back to the URI path when the provider gave no display name; only the text after
		// the last slash is kept, so /docs/a.txt gives a.txt.
		if (String.IsNullOrEmpty(filename))
		{
			filename = uri.Path;
		}

		if (filename != null)
		{
			var cut1 = filename.LastIndexOf('/');
			if (cut1 != -1)
			{
				filename = filename.Substring(cut1 + 1);
			}
		}

		return filename;
	}

	public static File GetDocumentCacheDir(Context context)
	{
		var dir = new File(context.CacheDir, "documents");
		if (!dir.Exists())
		{
			dir.Mkdirs();
		}

		return dir;
	}

	private static async Task<Boolean> SaveFileFromUri(Context context, Uri uri, String destinationPath)
	{
		Stream stream = null;
		BufferedOutputStream bos = null;
		try
		{
			stream = context.ContentResolver.OpenInputStream(uri);
			bos = new BufferedOutputStream(System.IO.File.OpenWrite(destinationPath));
			var bufferSize = 4096;
			var buffer = new Byte[bufferSize];
			var len = 0;
			// Copies in 4096-byte blocks until ReadAsync returns 0 at the end of the stream.
			while ((len = await stream.ReadAsync(buffer, 0, bufferSize)) > 0)
			{
				await bos.WriteAsync(buffer, 0, len);
			}

			bos.Flush();
			return true;
		}
		catch (Exception e)
		{
			Logger.LogError(e, "Saving file failed");
			return false;
		}
		finally
		{
			// Close failures are only logged, so they cannot change the result already chosen.
			try
			{
				stream?.Close();
				bos?.Close();
			}
			catch (Exception e)
			{
				Logger.LogError(e, "Closing streams failed");
			}
		}
	}
}
