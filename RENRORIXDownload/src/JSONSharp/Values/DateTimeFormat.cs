/*
 * Declares a date-time format choice whose only member is ISO8601.
 */
using System.Diagnostics.Contracts;

using Csc = System.Globalization.CultureInfo;

namespace JSONSharp.Values {
    public enum DateTimeFormat {
        ISO8601
    }
}
