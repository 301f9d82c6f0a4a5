/*
 * Holds the alternative paths that run beside a region's main stack and advances them one step at
 * a time. AddPath initializes each wrapper with the shared RegionStack before storing it. Step
 * advances every path and drops the ones that end or fail. PopAll, Step and the two removal
 * methods dispose each wrapper they take out of the list.
 */
using System.Collections.Generic;
using System.Linq;
using RENRORIX.ScriptEngineLib.StatementStacks;

namespace RENRORIX.ScriptEngineLib.AlternativePaths
{
    public class AlternativeActionPath : List<IAlternativeActionPathWrapper>
    {
        public RegionStack RgnStack { get; protected set; }
        /// <summary>
        /// Cleared at the start of every Step and set by AddPath, so it reads true only when a path
        /// was added since the last Step began.
        /// </summary>
        public bool ElementAdded;

        public AlternativeActionPath(RegionStack region)
        {
            RgnStack = region;
        }

        public void AddPath(IAlternativeActionPathWrapper path, ActionStack stackCollection = null)
        {
            path.Initialize(RgnStack, stackCollection);
            Add(path);
            ElementAdded = true;
        }

        public void PopAll()
        {
            foreach (var path in this)
            {
                path.Dispose();
            }
            Clear();
        }

        public void Reset()
        {
            PopAll();
        }

        public ScriptRunResults Step()
        {
            ElementAdded = false;
            ScriptRunResults totalResult = ScriptRunResults.ScriptReady;

            if (this.Any())
            {
                // Steps over a copy because paths are removed from this list inside the loop, and
                // a live List enumeration would throw on that change.
                var toArray = ToArray();
                    foreach (var path in toArray)
                    {
                        // The value returned is that of the last path stepped. A path that ends or
                        // hits a major error is disposed, removed and reported as ScriptReady, and
                        // an empty list also gives ScriptReady.
                        totalResult = path.Step();
                        if (totalResult == ScriptRunResults.ScriptMajorError || totalResult == ScriptRunResults.ScriptEnd)
                        {
                            path.Dispose();
                            Remove(path);
                            totalResult = ScriptRunResults.ScriptReady;
                        }
                    }
            }

            return totalResult;
        }

        public void RemoveAllOfType<TPath>()
        {
            if (this.Any())
            {
                var tempArray = ToArray();
                foreach (var path in tempArray)
                {
                    if (path is TPath)
                    {
                        path.Dispose();
                        Remove(path);
                    }
                }
            }
        }

        public void RemoveAllOfTypeButLast<TPath>()
        {
            bool lastItemFound = true;
            if (this.Any())
            {
                // Walks a reversed copy, so the first match met is the highest-indexed one; that
                // path is kept and every earlier path of type TPath is disposed and removed.
                var tempArray = ToArray().Reverse();
                foreach (var path in tempArray)
                {
                    if (path is TPath)
                    {
                        if (lastItemFound)
                        {
                            lastItemFound = false;
                        }
                        else
                        {
                            path.Dispose();
                            Remove(path);
                        }
                    }
                }
            }
        }
    }
}
