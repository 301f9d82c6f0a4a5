// Stands in for Java.Lang.Class: the class of a type.
using System;

namespace Java.Lang
{
    public sealed partial class Class : Object
    {
        private Class(Type type)
        {
            Name = type.FullName;
        }

        public string Name { get; }

        public static Class FromType(Type type)
        {
            return new Class(type);
        }
    }
}
