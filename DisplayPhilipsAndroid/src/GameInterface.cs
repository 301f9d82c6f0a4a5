/*
 * Plugin entry point that builds the Philips LED chain. Initialize creates the state machine, an
 * invisible PhilipsComponent that feeds it colors, and the script handler that drives the
 * component. It registers that handler under "Player.LedControl" when a script depot exists, then
 * starts the machine. Stop halts the machine's loop; the other lifecycle overrides do nothing
 * beyond the base class.
 */
using RENRORIX.Contracts;
using RENRORIX.RENRORIXDownload.ZalvaTroScripting;

using Microsoft.Xna.Framework;

namespace DisplayPhilips
{
    public class GameInterface : RENRORIX.RENRORIXGameInterface
    {
        /// <summary>
        /// Set by Initialize; Instance returns null before then.
        /// </summary>
        static GameInterface _Instance;
        private const string LocationServicesInterface = "PhilipsServices";
        
        protected IExpandedScriptHandlerDepot _ScriptDepot;
        protected PhilipsExpandedScripting _ExpandedScripting = null;
        
        protected Communication.PhilipsStateMachine _StateMachine;
        protected Item.PhilipsComponent _PhilipsComponent = null;

        public override string FriendlyName
        {
            get { return "Philips Services Plugin"; }
        }

        static public GameInterface Instance()
        {
            return _Instance;
        }

        public override void Pause()
        {
            base.Pause();
        }

        public override void Resume()
        {
            base.Resume();
        }

        /// <summary>
        /// Init must precede Start so the loop's wait handles exist. The component's Init then sets
        /// its color to black, which passes through to the machine's SetColor.
        /// </summary>
        public override int Initialize(IPluginServices pluginServices)
        {
            _PluginServices = pluginServices;
            _Instance = this;
            int retValue = base.Initialize(pluginServices);

            _StateMachine = new Communication.PhilipsStateMachine();
            _StateMachine.Init(pluginServices.GlobalServiceContainer);

            _PhilipsComponent = new Item.PhilipsComponent(pluginServices.GameScreen,
                                                          pluginServices.GlobalContentManager, null,
                                                          _StateMachine);

            _ExpandedScripting = new PhilipsExpandedScripting(_PhilipsComponent);
            _ScriptDepot = GetScriptDepot();
            
            // Without a depot the handler stays unregistered, so scripts cannot reach the LED, but
            // the machine and component still start.
            if (_ScriptDepot != null)
            {
                _ScriptDepot.Register(PhilipsExpandedScripting.CommandName, _ExpandedScripting);
            }

            _StateMachine.Start();
            _PhilipsComponent.Init();
            return retValue;
        }

        /// <summary>
        /// Prefers the local service container and falls back to the global one. Returns null if
        /// neither supplies a depot or if PluginServices is null.
        /// </summary>
        private IExpandedScriptHandlerDepot GetScriptDepot()
        {
            IExpandedScriptHandlerDepot scriptDepot = null;

            if (PluginServices != null)
            {
                if (PluginServices.LocalServiceContainer != null)
                {
                    scriptDepot = PluginServices.LocalServiceContainer.GetService<IExpandedScriptHandlerDepot>();
                }

                if ((scriptDepot == null)
                    && (PluginServices.GlobalServiceContainer != null))
                {
                    scriptDepot = PluginServices.GlobalServiceContainer.GetService<IExpandedScriptHandlerDepot>();
                }
            }

            return scriptDepot;
        }

        public override int LoadContent()
        {
            return 0;
        }

        public override int UnloadContent()
        {
            return 0;
        }

        public override int Start()
        {
            base.Start();
            
            return 0;
        }

        public override int Stop()
        {
            // Stops the state machine's loop before the base class stops.
            _StateMachine.Stop();
            
            base.Stop();
            
            return 0;
        }

        public override int Reset()
        {
            return 0;
        }

        public override string Description
        {
            get { return "Services to control Philips displays."; }
        }

        public override bool ContainsAdditionalMenu()
        {
            return false;
        }

        public override IMenuBase GetMenu(IMCPGameEngine engine)
        {
            return null;
        }
    }
}
