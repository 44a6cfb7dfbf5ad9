using System;
using System.Windows.Input;
using System.Windows.Threading;

namespace BRASATEC.Windows.Application
{
    public static class UIServices
    {
        private static bool isbusy;

        /// <summary>
        /// Shows the wait cursor until the application is idle again.
        /// </summary>
        public static void SetBusyState()
        {
            if (isbusy)
                return;
            isbusy = true;
            Mouse.OverrideCursor = Cursors.Wait;
            // The timer fires once the dispatcher has worked through everything queued before it.
            new DispatcherTimer(TimeSpan.Zero, DispatcherPriority.ApplicationIdle, (sender, e) =>
            {
                isbusy = false;
                Mouse.OverrideCursor = null;
                ((DispatcherTimer)sender).Stop();
            }, Dispatcher.CurrentDispatcher);
        }
    }
}
