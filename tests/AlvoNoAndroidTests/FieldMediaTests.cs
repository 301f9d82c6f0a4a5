/*
 * Tests of HybridShim on bare instances. RuntimeHelpers.GetUninitializedObject builds the objects
 * without running any constructor, and reflection sets only the private field each test needs. A
 * Pause command must reach a wrapped VideoComponent, and a variable value containing a comma must
 * reach the script handler as one argument.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using AlvoNo.LiveData;
using RENRORIX.Contracts;
using RENRORIX.Tests.RENRORIXScriptEngineLibTests;
using Xunit;
using ZalvaTro.Contracts.Players;

namespace RENRORIX.Tests.AlvoNoAndroidTests
{
    public class FieldMediaTests
    {
        [Fact]
        public void FieldMediaCommandReachesTheVideoOfABandField()
        {
            var shim = (HybridShim)RuntimeHelpers.GetUninitializedObject(typeof(HybridShim));
            var video = (VideoComponent)RuntimeHelpers.GetUninitializedObject(typeof(VideoComponent));
            // Only the wrapped component is set, so the command can be handled only through it.
            typeof(HybridShim).GetField("_WrappedShimComponent", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(shim, video);

            Assert.True(shim.PassMediaCommandToShim(MediaCommands.Pause, null));
        }

        [Fact]
        public void ShimVariableValueWithACommaReachesTheVariableWhole()
        {
            string[] args = null;
            var shim = (HybridShim)RuntimeHelpers.GetUninitializedObject(typeof(HybridShim));
            typeof(HybridShim).GetField("_BehaviorManager", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(shim, new AlvoNo.Behaviors.BehaviorManager { Handler = Fake.Of<IScriptHandler>((m, a) => { args = ((IScriptStatement)a[0]).Args; return true; }) });

            shim.SetNewVariable("CITY", "Paris, France", true);
            // The value arrives as one argument, not split at its comma.
            Assert.Equal(new[] { "CITY", "Paris, France" }, args);
        }
    }
}
