using System;
using System.Threading;
using AlvoNo.LiveData;
using log4net;
using RENRORIX.Contracts;
using RENRORIX.Tests.GameContent;
using RENRORIX.Tests.GPSServicesTests;
using Xunit;

namespace RENRORIX.Tests.AlvoNoAndroidTests
{
    [Collection("Graphics")]
    public class ClockTests : IDisposable
    {
        private readonly GraphicsFixture _Graphics;
        private readonly RENRORIXGameEngine _Engine;

        private class Clock : ClockComponent
        {
            public Clock(IGameScreen screen, IMCPContentMgr content) : base(screen, content, null, "Clock", 200, 50) { }

            // The time the clock has pushed to its field, null until one is pushed.
            public string Pushed()
            {
                UpdateComponentsClock();
                return _LiveDataContainer.Event.Value("Date/Time");
            }
        }

        public ClockTests(GraphicsFixture graphics)
        {
            _Graphics = graphics;
            HostActivity.Use();
            Logging.SetLogger(LogManager.GetLogger(typeof(ClockTests)));
            GlobalServicesHelper.InitServiceContainer(null);
            var store = new DataStore(null);
            var events = new RENRORIXSystemEventNotify();
            var local = new RENRORIXServiceContainer(null);
            var global = new RENRORIXServiceContainer(null);
            local.AddService(typeof(IDataStore), store);
            local.AddService(typeof(IMCPSystemEventNotify), events);
            global.AddService(typeof(IMCPSystemEventNotify), events);
            _Engine = new RENRORIXGameEngine(store, null, _Graphics.Services, local, global, _Graphics.Window);
            _Engine.SetupEngine(_Graphics.Device, _Graphics.Services, new CommonShared.Display(), 640, 360, null, typeof(ClockTests).Assembly);
        }

        public void Dispose()
        {
            _Graphics.Services.RemoveService(typeof(IMCPGameEngine));
        }

        [Fact]
        public void MinuteResolutionPushesTheTimeOnlyAtTheStartOfAMinute()
        {
            // Second zero is the one second in which the minute mode pushes.
            while (DateTime.Now.Second == 0 || DateTime.Now.Second == 59)
                Thread.Sleep(200);

            // The page duration the clock shim gives a minute resolution: half of it, capped at one second.
            var minute = new Clock(_Engine.MainAppScreen, _Engine.GlobalContentMgr) { PageDuration = Math.Min(60000 / 2.0, 1000) };
            Assert.Null(minute.Pushed());

            var second = new Clock(_Engine.MainAppScreen, _Engine.GlobalContentMgr) { PageDuration = Math.Min(1000 / 2.0, 1000) };
            Assert.NotNull(second.Pushed());
        }
    }
}
