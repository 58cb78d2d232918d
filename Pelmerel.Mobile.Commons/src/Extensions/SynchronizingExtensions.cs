using System;
using System.Threading.Tasks;

namespace Pelmerel.Mobile.Commons.Extensions;

public static class SynchronizingExtensions
{
	/// <summary>
	/// Runs the task on the thread pool and blocks until it ends, so a caller on a thread with a
	/// synchronization context cannot deadlock on it.
	/// </summary>
	public static Boolean RunSync(Func<Task<Boolean>> function) => Task.Run(function).GetAwaiter().GetResult();
}
