/*
 * Tracks transition-in and transition-out names for nested scopes as a stack. Push opens a scope,
 * Pop closes it, and LastTransitionIn/Out read the innermost scope, or null when none is open. A
 * scope pushed with neither transition copies its parent's pair when the parent lets children
 * inherit.
 */
using System.Collections.Generic;
using System.Linq;

namespace RENRORIX.RENRORIXDownload
{
	internal class TranslateTransitionEntry
	{
		public bool ChildrenInheritTransitions = true;

		public string TransitionIn;

		public string TransitionOut;

		public TranslateTransitionEntry()
		{
		}

		public TranslateTransitionEntry(bool childrenInheritTransitions, string inTrans, string outTrans)
		{
			ChildrenInheritTransitions = childrenInheritTransitions;
			TransitionIn = inTrans;
			TransitionOut = outTrans;
		}
	}

	internal class TranslateTransitionData
	{
		protected Stack<TranslateTransitionEntry> _Entries = new Stack<TranslateTransitionEntry>();

		public void Push(bool childrenInheritTransitions, string transitionIn, string transitionOut)
		{
			// Example: the parent holds ("fade","cut") with inheritance on, and a child pushed
			// with two empty names gets ("fade","cut"). The child's own flag, not the parent's,
			// then governs its children.
			if (string.IsNullOrEmpty(transitionIn) && string.IsNullOrEmpty(transitionOut) && _Entries.Any())
			{
				TranslateTransitionEntry translateTransitionEntry = _Entries.Peek();
				if (translateTransitionEntry.ChildrenInheritTransitions)
				{
					transitionIn = translateTransitionEntry.TransitionIn;
					transitionOut = translateTransitionEntry.TransitionOut;
				}
			}
			_Entries.Push(new TranslateTransitionEntry(childrenInheritTransitions, transitionIn, transitionOut));
		}

		public void Pop()
		{
			// Stack<T>.Pop throws InvalidOperationException when no scope is open, so each Pop
			// must match an earlier Push.
			_Entries.Pop();
		}

		public string LastTransitionIn()
		{
			string result = null;
			if (_Entries.Any())
			{
				result = _Entries.Peek().TransitionIn;
			}
			return result;
		}

		public string LastTransitionOut()
		{
			string result = null;
			if (_Entries.Any())
			{
				result = _Entries.Peek().TransitionOut;
			}
			return result;
		}
	}
}
