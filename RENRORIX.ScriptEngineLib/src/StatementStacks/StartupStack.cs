/*
 * Runs a region's startup as a statement stack stepped by the engine. The first step registers the
 * region's global events, then queues the CONSTRUCT block if one exists and marks the constructor
 * as running. The next step, or that same first step when there is no constructor, pops this
 * stack, queues MAIN if found and returns DisposeReady.
 */
using RENRORIX.ScriptEngineLib.Instructions;

namespace RENRORIX.ScriptEngineLib.StatementStacks;

public class StartupStack : StatementStack {
    private enum StartupState { Startup, Constructor, Main }
    private StartupState _State = StartupState.Startup;

    public StartupStack(RegionStack regionStack) : base(regionStack, null) { }

    public override StatementRunResults Step() {
        switch (_State) {
            case StartupState.Startup:
                return Initialize();

            // Any state but Startup, including Constructor, goes on to main.
            default:
                return StartMain();
        }
    }

    private StatementRunResults Initialize() {
        RegisterForGlobalEvents();
        return StartConstructor();
    }

    public void RegisterForGlobalEvents() {
        foreach (string eventName in RgnStack._Region.GlobalEventList.Keys)
            RgnStack._ScriptEngine.AddRegionGlobalEvent(RgnStack, eventName);
    }

    private StatementRunResults StartConstructor() {
        RgnStack.Constructor.Reset();
        var constructorBlock = RgnStack._Region.FindBlock("CONSTRUCT");
        if (constructorBlock != null) {
            // Leaving Startup makes the next Step call StartMain.
            _State = StartupState.Constructor;
            ControllingActionStack.AddConstructor(constructorBlock);
            RgnStack.Constructor.RunningConstructor = true;
            return StatementRunResults.Ready;
        } else {
            return StartMain();
        }
    }

    private StatementRunResults StartMain() {
        // Cleared whether or not a constructor ran.
        RgnStack.Constructor.RunningConstructor = false;
        PopSelf();
        _State = StartupState.Main;
        BlockInstruction mainBlock = RgnStack._Region.FindBlock("MAIN");
        if (mainBlock != null)
            ControllingActionStack.Add(null, mainBlock);
        // Returned even when no MAIN block exists.
        return StatementRunResults.DisposeReady;
    }
}
