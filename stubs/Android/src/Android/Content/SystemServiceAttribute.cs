// Part of the Android stand-in: marks the class that Context.GetSystemService returns for a service name.
using System;

namespace Android.Content
{
    [AttributeUsage(AttributeTargets.Class)]
    internal sealed class SystemServiceAttribute : Attribute
    {
        public SystemServiceAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
