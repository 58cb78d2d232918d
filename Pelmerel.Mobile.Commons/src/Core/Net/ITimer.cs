using System;

namespace Pelmerel.Mobile.Commons.Core.Net;

/// <summary>
/// A timer raising Elapsed every Interval milliseconds once started, or once when AutoReset is
/// false. Named like System.Threading.ITimer: files importing both need an alias.
/// </summary>
public interface ITimer : IDisposable
{
	event EventHandler<ElapsedEventArgs> Elapsed;

	Double Interval { get; set; }

	Boolean AutoReset { get; set; }

	Boolean Enabled { get; set; }

	void Start();

	void Stop();
}

public class ElapsedEventArgs : EventArgs
{
	public DateTime SignalTime { get; }

	public ElapsedEventArgs(DateTime signalTime)
	{
		SignalTime = signalTime;
	}
}
