using Microsoft.Xna.Framework;
using RENRORIXApp;
using Xunit;

namespace RENRORIX.Tests.Part013
{
    // Each activity made here becomes Game.Activity for a moment, which the other tests of the collection use.
    [Collection("Graphics")]
    public class TransactionIdTests
    {
        private sealed class RestartedActivity : MainAppActivity
        {
            public long LoadedTransactionId()
            {
                LoadTransactionId();
                return _LastTransactionId;
            }
        }

        [Fact]
        public void ATransactionIdSurvivesARestart()
        {
            AndroidGameActivity previous = Game.Activity;
            try
            {
                // The proof-of-play writer hands each new id to the activity, which keeps it in the preferences.
                new RestartedActivity().IncrementTransactionId(4242);

                Assert.Equal(4242, new RestartedActivity().LoadedTransactionId());
            }
            finally
            {
                Game.Activity = previous;
            }
        }
    }
}
