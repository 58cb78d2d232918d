/*
 * Gives access to one log file, Log.txt in the private folder, through the file store. Callers can
 * read it as text, open it as a stream, get its path or delete it. Each of these except the path
 * getter first checks that the file exists. If it does not, the method returns an empty string,
 * null or nothing.
 */
using System.IO;
using System.Threading.Tasks;
using Pelmerel.Mobile.Commons.Core.File;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Diagnostic;

public class DiagnosticService : IDiagnosticService
{
    private readonly IFileStore _fileStore;
    private readonly string _logFile;

    public DiagnosticService(IFileStore fileStore)
    {
        _fileStore = fileStore;
        // The path is resolved once here, so every method works on the same file.
        _logFile = fileStore.GetFullPath(FolderType.Private, "Log.txt");
    }

    public async Task<string> GetLogTextAsync()
    {
        if (!_fileStore.ExistsFile(_logFile))
        {
            return string.Empty;
        }

        // A null read result also becomes an empty string, so this method never returns null.
        return await _fileStore.ReadAllTextAsync(_logFile) ?? string.Empty;
    }

    public Stream GetLogFileStream()
    {
        if (!_fileStore.ExistsFile(_logFile))
        {
            return null;
        }

        // The file is opened without truncation so its existing content is kept. The caller gets
        // the stream and must dispose it.
        return _fileStore.TryOpenCreateFileStream(_logFile, createTruncated: false);
    }

    public string GetLogFilePath()
    {
        return _logFile;
    }

    public void ClearLog()
    {
        if (!_fileStore.ExistsFile(_logFile))
        {
            return;
        }

        _fileStore.TryDeleteFile(_logFile);
    }
}
