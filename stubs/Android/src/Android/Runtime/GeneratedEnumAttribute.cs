// Stands in for Android.Runtime.GeneratedEnumAttribute: marks a parameter whose values come from a Java enum.
using System;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed partial class GeneratedEnumAttribute : Attribute
    {
    }
}
