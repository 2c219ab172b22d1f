// Stand-in for the maker's service hosting library: a background service with a timer.
using System;
using System.Threading;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;
using Microsoft.Extensions.Hosting;

namespace Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting
{
    /// <summary>
    /// Background service whose timer calls OnTimerElapsed; an exception thrown by a tick is
    /// logged and the timer goes on.
    /// </summary>
    public abstract class HostedServiceBase : BackgroundService
    {
        private Timer timer;

        /// <summary>
        /// First tick after Delay seconds, then one every Interval seconds.
        /// </summary>
        protected void StartTimer(TimerOptions options)
        {
            timer = new Timer(Tick, null, TimeSpan.FromSeconds(options.Delay), TimeSpan.FromSeconds(options.Interval));
        }

        protected virtual void OnTimerElapsed(object state)
        {
        }

        private void Tick(object state)
        {
            try
            {
                OnTimerElapsed(state);
            }
            catch (Exception ex)
            {
                Logger.Error($"{GetType().Name} timer tick failed: {ex.Message}", ex);
            }
        }

        public override void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                timer?.Dispose();
                base.Dispose();
            }
        }
    }
}
