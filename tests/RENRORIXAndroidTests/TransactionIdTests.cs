using System.Runtime.CompilerServices;
using RENRORIXApp;
using Xunit;

namespace RENRORIX.Tests.RENRORIXAndroidTests
{
    public class TransactionIdTests
    {
        private sealed class RestartedActivity : MainAppActivity
        {
            // Made without its constructor, which would make it Game.Activity for the other tests.
            public static RestartedActivity Create() => (RestartedActivity)RuntimeHelpers.GetUninitializedObject(typeof(RestartedActivity));

            public long LoadedTransactionId()
            {
                LoadTransactionId();
                return _LastTransactionId;
            }
        }

        [Fact]
        public void ATransactionIdSurvivesARestart()
        {
            // The proof-of-play writer hands each new id to the activity, which keeps it in the preferences.
            RestartedActivity.Create().IncrementTransactionId(4242);

            Assert.Equal(4242, RestartedActivity.Create().LoadedTransactionId());
        }
    }
}
