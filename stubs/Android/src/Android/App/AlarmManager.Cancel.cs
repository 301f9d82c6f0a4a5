// Stands in for Android.App.AlarmManager: cancelling the alarms of a pending intent.
namespace Android.App
{
    public partial class AlarmManager
    {
        public void Cancel(PendingIntent operation)
        {
            operation.Cancel();
        }
    }
}
