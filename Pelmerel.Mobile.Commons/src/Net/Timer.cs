/*
 * Wraps System.Timers.Timer behind ITimer. Interval, AutoReset, Enabled, Start and Stop pass
 * straight through, and each tick is raised again as the core ElapsedEventArgs carrying the signal
 * time.
 */
using System;

using Pelmerel.Mobile.Commons.Core.Net;

namespace Pelmerel.Mobile.Commons.Net;

public class Timer : ITimer
{
	private readonly System.Timers.Timer _timer = new System.Timers.Timer();
	public event EventHandler<ElapsedEventArgs> Elapsed;

	public Timer()
	{
		_timer.Elapsed += (sender, args) => Elapsed?.Invoke(sender, new ElapsedEventArgs(args.SignalTime));
	}

	public Double Interval
	{
		get => _timer.Interval;
		set => _timer.Interval = value;
	}

	public Boolean AutoReset
	{
		get => _timer.AutoReset;
		set => _timer.AutoReset = value;
	}

	public Boolean Enabled
	{
		get => _timer.Enabled;
		set => _timer.Enabled = value;
	}

	public void Start()
	{
		_timer.Start();
	}

	public void Stop()
	{
		_timer.Stop();
	}

	public void Dispose()
	{
		_timer?.Dispose();
	}
}
