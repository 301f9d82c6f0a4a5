using System;
using System.IO;
using Android.Content;
using Common.DataManagement;
using log4net;
using Xunit;

namespace RENRORIX.Tests.CommonTests
{
    // Preferences and the global service container are process-wide, so these run one at a time.
    [Collection("SystemConfig")]
    public class VariableContainerTests
    {
        /// <summary>
        /// Static, so every test in the class shares one preference folder.
        /// </summary>
        private static readonly string _PreferencesRoot = Path.Combine(Path.GetTempPath(), "commontests-prefs-" + Guid.NewGuid().ToString("N"));

        private static VariableContainer CreateScriptContainer()
        {
            // As the player sets up: the global container holds the case-insensitive preferences
            // the variables persist to, here in a folder of the test's own.
            Directory.CreateDirectory(_PreferencesRoot);
            // Points the preference store at the test folder, so the persisted values can be found
            // on disk below.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _PreferencesRoot);
            GlobalServicesHelper.InitServiceContainer(LogManager.GetLogger(typeof(VariableContainerTests)));
            // The global container outlives each test, so the preferences service is added only
            // once.
            if (!GlobalServicesHelper.GlobalServiceContainer.ContainsService(typeof(ISharedPreferences)))
            {
                GlobalServicesHelper.GlobalServiceContainer.AddService(typeof(ISharedPreferences),
                    new SharedPreferencesWrapper(Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context)));
            }
            var container = new VariableContainer();
            container.SetServiceContainer(GlobalServicesHelper.GlobalServiceContainer);
            return container;
        }

        [Fact]
        public void ValuesExpandThroughTheLayersAndPersistentOnesOutliveTheContainer()
        {
            VariableContainer script = CreateScriptContainer();
            script.AddorUpdateVariable("Greeting", "Hello");
            script.AddorUpdateVariable("Name", "lobby");
            // Lookups that miss in item fall back to its parent, script.
            var item = new VariableContainer { Parent = script };
            item.AddorUpdateRuntimeVariable("name", "World");

            // Names match in any case, a runtime value wins over a plain one and an unknown name
            // drops out; the escaped form expands too and comes back escaped.
            Assert.Equal("Hello World!", item.ExpandedValue("%GREETING% %Name%!%NoSuchVariable%"));
            // The parent does not see the child's runtime value, so Name here is still "lobby".
            Assert.Equal("Hello lobby", script.ExpandedValue("%greeting% %name%"));
            // %25 is an escaped %, so %25Greeting%25 expands, and %20 stays escaped in the result.
            Assert.Equal("Hello%20World", item.ExpandedValue("%25Greeting%25%20%25Name%25"));
            // A % with no closing % is left as text.
            Assert.Equal("50% off", item.ExpandedValue("50% off"));

            // The third argument persists the value beyond this container.
            item.AddorUpdateRuntimeVariable("Sound", "On", true);
            // A new container with no parent and no service container set still finds the
            // persisted value, matched in any case.
            var later = new VariableContainer();
            Assert.True(later.TryGet("sound", out string sound));
            Assert.Equal("On", sound);
            // On toggles to Off; the name matches in any case.
            Assert.True(later.TogglePersistentVariable("SOUND"));
            Assert.True(later.TryGet("Sound", out sound));
            Assert.Equal("Off", sound);
            // The toggled value is written into a preference XML file under the test folder.
            Assert.Contains(Directory.GetFiles(_PreferencesRoot, "*.xml", SearchOption.AllDirectories),
                file => File.ReadAllText(file).Contains(">Off<"));
        }

        [Fact]
        public void DurationsAndBooleansTakeTheirWrittenForms()
        {
            VariableContainer script = CreateScriptContainer();
            script.AddorUpdateVariable("Delay", "0:01:30.5");

            // "0:01:30.5" is 1 min 30.5 s, which is 90500 ms.
            Assert.True(script.TryParseDuration("%Delay%", out int duration));
            Assert.Equal(90500, duration);
            // A plain number is taken as milliseconds.
            Assert.True(script.TryParseDuration("2500", out duration));
            Assert.Equal(2500, duration);
            Assert.False(script.TryParseDuration("soon", out duration));

            // Boolean words match in any case; "off" reads as false.
            Assert.True(VariableContainer.TryGetBoolean("YES", out bool value) && value);
            Assert.True(VariableContainer.TryGetBoolean("off", out value) && !value);
            Assert.False(VariableContainer.TryGetBoolean("maybe", out value));
            // Returns True or False capitalized, as written here.
            Assert.True(VariableContainer.TryToggleBoolean("True", out string flipped));
            Assert.Equal("False", flipped);
        }

        [Fact]
        public void FractionalSecondsKeepTheirDotOnADeviceSetToGerman()
        {
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            // de-DE uses a comma as its decimal separator, so a culture-dependent parse would
            // misread ".5". CurrentCulture is restored in finally, because other tests run on this
            // thread.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                Assert.True(VariableContainer.TryParseExpandedDuration("0:01:30.5", out int duration));
                Assert.Equal(90500, duration);
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
