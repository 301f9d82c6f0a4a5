using RENRORIX.ScriptEngineLib;
using RENRORIX.ScriptEngineLib.Instructions;

namespace RENRORIX.ScriptEngineLib.StatementStacks
{
	/// <summary>
	/// Scope for a category loop, where content searches fall back to nested loop scopes.
	/// </summary>
	public class CategoryStack : LoopStack
	{

		public CategoryStack(RegionStack regionStack, StatementStack parentStack, LoopInstruction instruct) : base(regionStack, parentStack, instruct)
		{
		}

		protected override int[] NextInstructionHasContent (bool mustBeQualified, bool formatLoopOnly, ScriptInstruction instruct, int next)
		{
			// Check the next indexed command, and any other inside this scope.
			int[] o = base.NextInstructionHasContent (mustBeQualified, formatLoopOnly, instruct, next);

			// We did not find format/data in our scope so walk the nested
			// statement stacks.
			if (o == null && instruct is LoopInstruction)
			{
				// Nested loops are searched only after this scope yields null, so a hit in this
				// scope always wins, and non-loop instructions never reach the nested search.
				o = this.NextLoopHasContent (mustBeQualified, instruct, next);
			}
			return o;
		}
		protected override int[] PreviousInstructionHasContent (bool mustBeQualified, bool formatLoopOnly, ScriptInstruction instruct, int next)
		{
			// Check the previous indexed command, and any other inside this scope.
			int[] o = base.PreviousInstructionHasContent (mustBeQualified, formatLoopOnly, instruct, next);

			// We did not find format/data in our scope so walk the nested
			// statement stacks.
			if (o == null && instruct is LoopInstruction)
			{
				// Same order as the forward search: this scope first, nested loops second.
				o = this.PreviousLoopHasContent (mustBeQualified, formatLoopOnly, instruct, next);
			}
			return o;
		}
	}
}
