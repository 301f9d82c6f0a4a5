using RENRORIX.ScriptEngineLib.Instructions;

namespace RENRORIX.ScriptEngineLib.StatementStacks
{
    /// <summary>
    /// Marks this region as done. The region counts as finished only once some content has played.
    /// </summary>
    class RegionDoneStack : StatementStackBase<RegionDoneInstruction>
    {
        public RegionDoneStack(RegionStack regionStack, StatementStack parentStack, RegionDoneInstruction instruct) :
            base(regionStack, parentStack, instruct)
        {
        }

        public override StatementRunResults Step()
        {

            PopSelf();

            RgnStack.SignalledRegionDone = true;
            //  dispose ready because there is nothing more to do
            StatementRunResults result = StatementRunResults.DisposeReady;
            if (RgnStack.PlayedAtLeastOneContent)
            {
				//  set RunOnceDone so that we know that we can start allowing
				//  external events to bring us out.
                
                RgnStack.RunOnceDone = true;
                ControllingActionStack.ClearForceFlags();

                RgnStack.DoneSoClearForceQualify();

                // Idle when nothing is waiting on this done, otherwise Waiting so that the
                // dependants can resume.
                result =  RgnStack.CountWaitingOnThisDone == 0 ? StatementRunResults.Idle : StatementRunResults.Waiting;
            }
            return result;
        }

    }
}
