/*
 * Iteration callbacks; the two with an out bool must assign it before they return.
 */
using System;

namespace ContentManager.DataModel
{
    public delegate void DateIteration(DateTime date, out bool keepGoing);

    public delegate void LevelIterator<T>(T level, out bool keepGoing) where T : ILevel;

    public delegate void RecurrenceDateIteration(DateTime startDate, DateTime endDate);
}
