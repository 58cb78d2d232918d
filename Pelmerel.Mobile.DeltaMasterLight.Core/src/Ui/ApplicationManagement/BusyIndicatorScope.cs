/*
 * Turns a busy flag on when created and off when disposed, so a using block keeps the indicator on
 * for exactly its duration.
 */
using System;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.ApplicationManagement
{
    internal class BusyIndicatorScope : IDisposable
    {
        private readonly Action<bool> _busyIndicatorAction;

        public BusyIndicatorScope(Action<bool> busyIndicatorAction)
        {
            _busyIndicatorAction = busyIndicatorAction;
            _busyIndicatorAction?.Invoke(true);
        }

        public void Dispose()
        {
            _busyIndicatorAction?.Invoke(false);
        }
    }
}
