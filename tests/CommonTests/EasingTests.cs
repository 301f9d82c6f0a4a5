using Common.Engine.Transitions;
using RENRORIX.Contracts;
using Xunit;

namespace RENRORIX.Tests.CommonTests
{
    public class EasingTests
    {
        [Theory]
        [InlineData(AnimationTypes.Linear)]
        [InlineData(AnimationTypes.EaseIn)]
        [InlineData(AnimationTypes.EaseOut)]
        [InlineData(AnimationTypes.EaseInAndOut)]
        [InlineData(AnimationTypes.SmoothStep)]
        public void EveryCurveStartsAtTheStartAndEndsAtTheTarget(AnimationTypes type)
        {
            // An odd duration checks that the two halves of the in-and-out curve meet the end.
            foreach (long duration in new long[] { 1000, 1001 })
            {
                // Time 0 gives the start value, 100. At time equal to the duration the result is
                // 100 + 50 = 150, so the third argument is a change, not an end value. Both are
                // checked to 3 decimal places.
                Assert.Equal(100f, EasingHelpFunctions.Transition(type, 0f, 100f, 50f, duration), 3);
                Assert.Equal(150f, EasingHelpFunctions.Transition(type, duration, 100f, 50f, duration), 3);
            }
        }
    }
}
