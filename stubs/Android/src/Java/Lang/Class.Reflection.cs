// Stands in for Java.Lang.Class, Java.Lang.String and Java.Lang.Reflect.Method: reflection over the classes loaded
// in this process. Android's own classes (android.os.SystemProperties, ...) are not among them.
using System;
using System.Linq;

namespace Java.Lang
{
    public sealed partial class Class
    {
        /// <summary>
        /// The loaded class of that full name; ClassNotFoundException when there is none.
        /// </summary>
        public static Class ForName(string className)
        {
            Type type = LoadedType(className);
            if (type == null)
                throw new ClassNotFoundException(className);
            return new Class(type);
        }

        public Reflect.Method GetMethod(string name, params Class[] parameterTypes)
        {
            Type type = LoadedType(Name);
            var method = type.GetMethod(name, parameterTypes.Select(p => p.Name == typeof(String).FullName ? typeof(string) : LoadedType(p.Name)).ToArray());
            if (method == null)
                throw new NoSuchMethodException(name);
            return new Reflect.Method(method);
        }

        private static Type LoadedType(string fullName)
        {
            return AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType(fullName, false))
                .FirstOrDefault(t => t != null);
        }
    }

    public partial class String : Object
    {
        private readonly string _Value;

        public String(string value)
        {
            _Value = value;
        }

        public override string ToString()
        {
            return _Value;
        }
    }

    public partial class Object
    {
        public static implicit operator Object(string value)
        {
            return value == null ? null : new String(value);
        }
    }

    public partial class ClassNotFoundException : System.Exception
    {
        public ClassNotFoundException(string message) : base(message)
        {
        }
    }

    public partial class NoSuchMethodException : System.Exception
    {
        public NoSuchMethodException(string message) : base(message)
        {
        }
    }
}

namespace Java.Lang.Reflect
{
    public partial class Method : Java.Lang.Object
    {
        private readonly System.Reflection.MethodInfo _Method;

        internal Method(System.Reflection.MethodInfo method)
        {
            _Method = method;
        }

        /// <summary>
        /// Calls the method (a static one when receiver is a Class); a string result comes back as a Java string.
        /// </summary>
        public Java.Lang.Object Invoke(Java.Lang.Object receiver, params Java.Lang.Object[] args)
        {
            object target = _Method.IsStatic ? null : receiver;
            object[] values = args.Select(a => a is Java.Lang.String s ? (object)s.ToString() : a).ToArray();
            object result = _Method.Invoke(target, values);
            return result is string text ? new Java.Lang.String(text) : result as Java.Lang.Object;
        }
    }
}
