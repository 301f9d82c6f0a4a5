using System;
using System.Collections.Generic;
using System.IO;
using CommonItem;
using CommonItem.Calculators;
using CommonShared;
using ContentManager.DataModel;
using Microsoft.Xna.Framework;
using RENRORIX.Contracts;
using RENRORIX.Tests.RENRORIXScriptEngineLibTests;
using Xunit;

namespace RENRORIX.Tests.CommonItemTests
{
    public class TransitionCalculatorTests
    {
        static TransitionCalculatorTests()
        {
            if (Logging.Logger == null)
                Logging.SetLogger(log4net.LogManager.GetLogger(typeof(TransitionCalculatorTests)));
        }

        // A 200x100 component at (50, 20); its properties and the transition calls are recorded.
        private readonly Dictionary<string, object> _Props = new Dictionary<string, object>
        {
            ["Origin"] = new Vector2(50, 20), ["Width"] = 200, ["Height"] = 100, ["ScreenComponentColor"] = Color.White
        };
        /// <summary>
        /// Each helper call is recorded as its method name and arguments joined by spaces. The
        /// asserts compare whole strings, so argument order and each argument's ToString form both
        /// matter.
        /// </summary>
        private readonly List<string> _Calls = new List<string>();

        private IScreenComponent Component()
        {
            // Every helper method returns 0.
            var helper = Fake.Of<ITransitionHelper>((m, a) => { _Calls.Add(m + " " + string.Join(" ", a)); return 0; });
            return Fake.Of<IScreenComponent>((m, a) =>
            {
                // Always the same recording helper, so the calls from one transition land in
                // _Calls.
                if (m == "get_TransitionHelperInterface")
                    return helper;
                // Strips "set_" or "get_" (4 characters), so set_Position stores under "Position".
                // Getters read the same dictionary, and a property never set reads as null.
                if (m.StartsWith("set_"))
                    _Props[m.Substring(4)] = a[0];
                return m.StartsWith("get_") && _Props.TryGetValue(m.Substring(4), out object value) ? value : null;
            });
        }

        /// <summary>
        /// root names the element the converter reads: InTransition for an in-transition,
        /// OutTransition for an out-transition.
        /// </summary>
        private static string TransitionXml(string root, string name, TransitionDirection direction, double seconds)
        {
            var data = new TransitionData { Name = name };
            data.SetDirection(direction);
            data.SetDuration(TimeSpan.FromSeconds(seconds));
            // Script attributes hold the element without an XML declaration.
            var text = new StringWriter();
            using (var writer = System.Xml.XmlWriter.Create(text, new System.Xml.XmlWriterSettings { OmitXmlDeclaration = true }))
                SerializerBuilder.GetSerializer(typeof(TransitionData), root).Serialize(writer, data);
            return text.ToString();
        }

        [Fact]
        public void SlideInStartsOffToTheSideAndEndsAtTheOrigin()
        {
            TransitionData data = StringToTransitionConverter.GetInTransition(TransitionXml("InTransition", "Slide", TransitionDirection.Left, 2), Logging.Logger);
            IScreenComponent cmp = Component();

            // true asks for the in-transition calculator; the fade test passes false for the out
            // one.
            CmpTransitionCalculatorFactory.CreateCalculator(cmp, data, true).Transition(cmp, new GameTime());

            // Start: one width to the right of the origin, fully opaque and shown.
            Assert.Equal(new Vector2(250, 20), _Props["Position"]);
            Assert.Equal(true, _Props["Visible"]);
            Assert.Equal(255, ((Color)_Props["ScreenComponentColor"]).A);
            // End: the slide goes to the origin at full size over the transition's 2 s.
            Assert.Equal(new[] { $"SlideWindow {new GameTime()} {new Vector2(50, 20)} 200 100 2000 False {AnimationTypes.Fast}" }, _Calls);
        }

        [Fact]
        public void FadeOutStartsOpaqueAndEndsTransparent()
        {
            TransitionData data = StringToTransitionConverter.GetOutTransition(TransitionXml("OutTransition", "Fade", TransitionDirection.Up, 0.5), Logging.Logger);
            IScreenComponent cmp = Component();

            CmpTransitionCalculatorFactory.CreateCalculator(cmp, data, false).Transition(cmp, new GameTime());

            // The fade-out begins at full alpha, 255.
            Assert.Equal(255, ((Color)_Props["ScreenComponentColor"]).A);
            // Fades to alpha 0 over 500 ms, the 0.5 s given.
            Assert.Equal(new[] { $"FadeOut {new GameTime()} 0 500" }, _Calls);
        }
    }
}
