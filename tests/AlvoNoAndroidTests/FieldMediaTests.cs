using System.Reflection;
using System.Runtime.CompilerServices;
using AlvoNo.LiveData;
using RENRORIX.Contracts;
using Xunit;

namespace RENRORIX.Tests.AlvoNoAndroidTests
{
    public class FieldMediaTests
    {
        [Fact]
        public void FieldMediaCommandReachesTheVideoOfABandField()
        {
            // Neither object runs a constructor. Only the private wrapped component is set, so the
            // command has the video as its only target.
            var shim = (HybridShim)RuntimeHelpers.GetUninitializedObject(typeof(HybridShim));
            var video = (VideoComponent)RuntimeHelpers.GetUninitializedObject(typeof(VideoComponent));
            typeof(HybridShim).GetField("_WrappedShimComponent", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(shim, video);

            Assert.True(shim.PassMediaCommandToShim(MediaCommands.Pause, null));
        }
    }
}
