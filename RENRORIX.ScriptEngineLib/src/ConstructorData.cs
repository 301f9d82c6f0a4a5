using System;
using RENRORIX.ScriptEngineLib.StatementStacks;

namespace RENRORIX.ScriptEngineLib
{
	/// <summary>
	/// Constructor Data.
	/// </summary>
	public class ConstructorData : IDisposable
	{
        public ConstructorBlockStack ConstructorBlock;

		/// <summary>
		/// Resets this instance of Constructor Data.
		/// </summary>
		public void Reset()
		{
			RunningConstructor = true;
			if (ConstructorBlock != null)
			{
				ConstructorBlock.Dispose();
				ConstructorBlock = null;
			}
		}

        #region IDisposable Members

		/// <summary>
		/// Clean up done.
		/// </summary>
		public void Dispose()
        {
            // Disposing only resets, so the instance can be reused: RunningConstructor returns to
            // true and any block stack is disposed and dropped.
            Reset();
        }

        public bool RunningConstructor = true;

        #endregion
    }
}
