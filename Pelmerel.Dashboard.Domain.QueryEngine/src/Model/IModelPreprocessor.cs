/*
 * Disposable preprocessing step whose Execute call reports its outcome as a boolean.
 */
using System;

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;

public interface IModelPreprocessor : IDisposable
{
    bool Execute();
}
