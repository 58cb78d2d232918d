/*
 * Reads an AnalysisModel asynchronously, pairs it with a ModelReaderResult code and exposes the
 * database path.
 */
using System;
using System.Threading.Tasks;

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;

public interface IModelReader : IDisposable
{
    Task<(ModelReaderResult, AnalysisModel)> GetModelAsync();

    string DatabasePath { get; }
}
