using Android.Views;
using RENRORIX;
using RENRORIX.Contracts;
using RENRORIX.Contracts.Notifications;
using RENRORIX.NotificationService;

namespace RENRORIXApp
{
    public partial class MainAppActivity
    {
        /// <summary>
        /// Builds the player once the storage permissions are settled: the start-up state, the
        /// crash counter and proof-of-play transaction id, the game and its view, the kiosk and
        /// notification services, then asks for the permissions the plugins need.
        /// </summary>
        private void InternalCreate()
        {
            AppMain.Init();

            LoadStateInformation();
            LoadTransactionId();

            RENRORIXInstance = GetNewGameMain();
            RENRORIXInstance.LastExitCode = _LastExitCode;
            RENRORIXInstance.LastTransactionId = _LastTransactionId;
            RENRORIXInstance.OnIncrementTransaction += IncrementTransactionId;
            RENRORIXInstance.OnClearRestartStateInfo += ClearStateInformation;

            SetContentView((View)RENRORIXInstance.Services.GetService(typeof(View)));

            CosuService = new CosuService(this);
            AppMain.COSUName = CosuService.GetAdminClassName();
            AddService(typeof(ICosuService), CosuService);

            LocalNotificationService = new ZALVATRONotificationService();
            AddService(typeof(IFWINotificationService), LocalNotificationService);

            IsCreated = true;

            RequestDangerousPermissionsPlugins();
            HideSystemUI();
        }
    }
}
