using System;
using System.Collections.Generic;
using DisplayPhilips.Communication;
using DisplayPhilips.Item;
using Microsoft.Xna.Framework;
using Xunit;

namespace RENRORIX.Tests.DisplayPhilipsAndroidTests
{
    public class PhilipsComponentTests
    {
        /// <summary>
        /// Total game time is ms, and each frame is a fixed 16 ms.
        /// </summary>
        private static GameTime At(int ms)
        {
            return new GameTime(TimeSpan.FromMilliseconds(ms), TimeSpan.FromMilliseconds(16));
        }

        [Fact]
        public void FadeStepsTheColourFrameByFrameAndStopsAtTheTarget()
        {
            var machine = new PhilipsStateMachine();
            machine.Init(null);
            var component = new PhilipsComponent(null, null, null, machine);
            component.Init();

            component.FadeColor(100, Color.Blue);
            component.Update(At(0));
            // At 50 ms into a 100 ms fade, blue must lie strictly between 0 and 255.
            component.Update(At(50));
            Color halfway = component.ScreenComponentColor;
            Assert.True(halfway.B > 0 && halfway.B < 255, halfway.ToString());

            // Both updates are past the 100 ms end, so the colour must land exactly on blue.
            component.Update(At(150));
            component.Update(At(200));
            Assert.Equal(Color.Blue, component.ScreenComponentColor);

            // A cycle too fast for the display just sets its last colour.
            component.CycleColors(10, 10, new List<Color> { Color.Red, Color.Green });
            Assert.Equal(Color.Green, component.ScreenComponentColor);
        }
    }
}
