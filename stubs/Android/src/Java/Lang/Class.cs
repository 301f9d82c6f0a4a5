// Stands in for Java.Lang.Class and Java.Lang.JavaSystem: the class of a type, and ending the process.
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

    public static partial class JavaSystem
    {
        public static void Exit(int status)
        {
            System.Environment.Exit(status);
        }
    }
}
