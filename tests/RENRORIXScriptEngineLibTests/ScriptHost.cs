using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using log4net;
using Microsoft.Xna.Framework;
using RENRORIX.Contracts;
using RENRORIX.ScriptEngineLib;

namespace RENRORIX.Tests.RENRORIXScriptEngineLibTests
{
    // Interface fake: every call goes to one handler keyed by member name.
    public class Fake : DispatchProxy
    {
        private Func<string, object[], object> _Handler;

        public static T Of<T>(Func<string, object[], object> handler)
        {
            // DispatchProxy.Create works only when T is an interface.
            object proxy = Create<T, Fake>();
            ((Fake)proxy)._Handler = handler;
            return (T)proxy;
        }

        protected override object Invoke(MethodInfo method, object[] args)
        {
            var result = _Handler(method.Name, args);
            var type = method.ReturnType;
            // Null for a value-type return becomes its default value, since the proxy cannot
            // return null there.
            return result == null && type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : result;
        }
    }

    // Variables in a dictionary; lookups fall through to the parent.
    public class Vars
    {
        private readonly Dictionary<string, string> _Values = new Dictionary<string, string>();
        private IVariableContainer _Parent;

        public static IVariableContainer Create(Vars from = null)
        {
            // The clone gets the same parent and its own copy of the values, so later updates stay
            // in one container.
            var vars = new Vars { _Parent = from?._Parent };
            foreach (var kv in from?._Values ?? new Dictionary<string, string>()) vars._Values[kv.Key] = kv.Value;
            return Fake.Of<IVariableContainer>(vars.Call);
        }

        private object Call(string member, object[] a)
        {
            switch (member)
            {
                case "get_Parent": return _Parent;
                case "set_Parent": _Parent = (IVariableContainer)a[0]; return null;
                case "Clone": return Create(this);
                case "AddorUpdateVariable": _Values[(string)a[0]] = (string)a[1]; return null;
                // The out value goes back through the args array, which DispatchProxy copies back
                // to the caller.
                case "TryGet" when a.Length == 2:
                    string value = null;
                    // Own values first, then the parent chain.
                    var found = _Values.TryGetValue((string)a[0], out value) || (_Parent?.TryGet((string)a[0], out value) ?? false);
                    a[1] = value;
                    return found;
                case "TryParseDuration" when a.Length == 2:
                    // Only a plain integer of milliseconds parses; on failure the out value is 0.
                    var parsed = int.TryParse((string)a[0], out var ms);
                    a[1] = ms;
                    return parsed;
                case "AssetContainsNoVariables": return true;
            }
            // Any other member gets null, or the default for a value-type return.
            return null;
        }
    }

    // Runs a script file the way the game screen does, with items that write what happens to them into Log.
    public class ScriptHost
    {
        public readonly List<string> Log = new List<string>();
        public bool SideOn = true;
        public IContentItemNotify Notify;
        public readonly ScriptEngine Engine;
        private TimeSpan _Now;

        public ScriptHost(string scriptFile)
        {
            var engine = Fake.Of<IMCPGameEngine>((m, a) => m switch
            {
                "get_DebugLogger" => LogManager.GetLogger(typeof(ScriptHost)),
                "get_MaxScreenWidth" => 1920,
                "get_MaxScreenHeight" => 1080,
                _ => null
            });
            // Each QUALIFICATION element of the XML passed in becomes one qualification named by
            // its NAME attribute.
            var qualifications = Fake.Of<IQualificationFactory>((m, a) => Fake.Of<IContentQualificationSet>((m2, a2) =>
                XElement.Parse((string)a[0]).Elements("QUALIFICATION")
                    .Select(q => Fake.Of<IContentQualification>((m3, a3) => m3 == "get_Name" ? q.Attribute("NAME").Value : SideOn))
                    .ToArray()));
            var config = new Dictionary<string, object>
            {
                [ScriptEngine.ConfigGameScreenTag] = Fake.Of<IGameScreen>((m, a) => m == "get_Engine" ? engine : null),
                [ScriptEngine.ConfigScriptDirTag] = Path.Combine(AppContext.BaseDirectory, "RENRORIXScriptEngineLibTests", "Data"),
                [ScriptEngine.ConfigContentDepotTag] = Fake.Of<IContentItemDepot>((m, a) => NewItem((string)a[0], (IContentItemNotify)a[2])),
                [ScriptEngine.ConfigVariableFactoryTag] = Fake.Of<IVariableContainerFactory>((m, a) => Vars.Create()),
                [ScriptEngine.ConfigGlobalServiceContainer] = Fake.Of<IMCPServiceContainer>((m, a) =>
                    m == "GetService" && (Type)a[0] == typeof(IQualificationFactory) ? qualifications : null),
            };
            Engine = new ScriptEngine(config);
            Engine.Read(scriptFile);
        }

        /// <summary>
        /// Time accumulates across frames; each frame's elapsed time is ms, 100 by default.
        /// </summary>
        public ScriptRunResults Frame(int ms = 100)
        {
            _Now += TimeSpan.FromMilliseconds(ms);
            return Engine.RunTillBlock(new GameTime(_Now, TimeSpan.FromMilliseconds(ms)));
        }

        private IContentItem NewItem(string type, IContentItemNotify notify)
        {
            // Null stands for an unknown item type, which the engine only logs.
            if (type == "NOSUCH") return null;
            // Keeps the first notify sink, so tests can send region commands through it.
            Notify ??= notify;
            string name = null;
            IVariableContainer vars = null;
            // Declared before the fake so the handler can pass its own proxy to notify.
            IContentItem self = null;
            self = Fake.Of<IContentItem>((m, a) =>
            {
                switch (m)
                {
                    case "get_Name": return name;
                    case "get_Variables": return vars;
                    case "set_Variables": vars = (IVariableContainer)a[0]; return null;
                    case "get_DoneTransition":
                    case "IsStarteddUp": return true;
                    // Types ending in ITEM count as panel items.
                    case "IsPanelItem": return type.EndsWith("ITEM");
                    case "Initialize":
                        var attrs = (ConcurrentDictionary<string, IScriptAttribute>)a[0];
                        name = attrs["NAME"].Value.ToUpper();
                        // Registers the name so commands can find the item; Dispose removes it
                        // again.
                        notify.ContentItemNameAdded(self);
                        Log.Add("create " + name);
                        // A FAIL attribute on the item makes its setup fail, which sends its
                        // region to the ERROR block.
                        return attrs.ContainsKey("FAIL") ? ParseAttributeStatus.Failure : ParseAttributeStatus.Success;
                    case "Alter":
                        Log.Add("alter " + name);
                        return ParseAttributeStatus.Success;
                    case "Dispose":
                        Log.Add("destroy " + name);
                        notify.ContentItemNameRemoved(self);
                        return null;
                }
                return null;
            });
            return self;
        }
    }
}
