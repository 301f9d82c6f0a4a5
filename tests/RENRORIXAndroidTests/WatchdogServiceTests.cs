/*
 * Checks on the device that enabling WatchdogService after disabling it schedules its alarm again,
 * seen as a pending service intent for the ContentPlayer.WatchdogService action that NoCreate
 * finds already existing.
 */
using Android.App;
using Android.Content;
using RENRORIXApp;
using Xunit;

namespace RENRORIX.Tests.RENRORIXAndroidTests
{
    public class WatchdogServiceTests
    {
        [Fact]
        public void EnablingTheWatchdogAfterItWasDisabledSetsItsAlarmAgain()
        {
            // Statics the service may change are saved here and put back in finally, so other
            // tests see them unchanged.
            bool exists = CommonShared.MiscUtilityFunctions.WatchdogExists;
            string action = CommonShared.MiscUtilityFunctions.WatchdogDisableActionString;
            var service = new WatchdogService();
            try
            {
                service.DisableWatchdog();
                service.EnableWatchdog();

                Assert.True(service.WatchdogEnabled);
                Assert.NotNull(PendingIntent.GetService(service, 0, new Intent("ContentPlayer.WatchdogService"), PendingIntentFlags.NoCreate));
            }
            finally
            {
                // Cancels the alarm before it goes off, and leaves the statics as they were.
                service.DisableWatchdog();
                WatchdogService.WatchdogEnable = true;
                CommonShared.MiscUtilityFunctions.WatchdogExists = exists;
                CommonShared.MiscUtilityFunctions.WatchdogDisableActionString = action;
            }
        }
    }
}
