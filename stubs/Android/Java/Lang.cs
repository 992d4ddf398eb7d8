// Stands in for Java.Lang and Java.Lang.Reflect of Mono.Android: the base object, boxed values and the
// bit of reflection the app uses (Class.ForName finds a stand-in type by its [Register] Java name).
using System;
using System.Linq;
using System.Reflection;

namespace Java.Lang
{
    /// <summary>Base of every stand-in type; disposing does nothing.</summary>
    public partial class Object : IDisposable
    {
        public Object()
        {
        }

        public void Dispose()
        {
        }
    }

    public partial interface ICharSequence
    {
    }

    public partial class Class : Object
    {
        private readonly Type type;

        private Class(Type type)
        {
            this.type = type;
        }

        /// <summary>Finds the loaded type whose [Register] name is the Java class name.</summary>
        public static Class ForName(string className)
        {
            var type = StandIn.Types.ByJavaName(className);
            if (type == null)
            {
                throw new TypeLoadException("ClassNotFoundException: " + className);
            }
            return new Class(type);
        }

        /// <summary>The methods the type declares, named the Java way (first letter lower-cased).</summary>
        public Reflect.Method[] GetDeclaredMethods()
        {
            return type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly)
                .Where(m => !m.IsSpecialName)
                .Select(m => new Reflect.Method(m))
                .ToArray();
        }
    }

    public partial class Thread : Object
    {
        public static void Sleep(long millis)
        {
            System.Threading.Thread.Sleep((int)millis);
        }
    }

    public sealed partial class Boolean : Object
    {
        private readonly bool value;

        public Boolean(bool value)
        {
            this.value = value;
        }

        public static explicit operator Boolean(bool value)
        {
            return new Boolean(value);
        }

        public override string ToString()
        {
            return value ? "true" : "false";
        }
    }

    public sealed partial class Float : Object
    {
        private readonly float value;

        public Float(float value)
        {
            this.value = value;
        }

        public static explicit operator Float(float value)
        {
            return new Float(value);
        }

        public override string ToString()
        {
            return value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}

namespace Java.Lang.Reflect
{
    public partial class Method : Java.Lang.Object
    {
        private readonly MethodInfo method;

        internal Method(MethodInfo method)
        {
            this.method = method;
            Name = char.ToLowerInvariant(method.Name[0]) + method.Name.Substring(1);
        }

        public string Name { get; }

        public Java.Lang.Object Invoke(Java.Lang.Object obj, params Java.Lang.Object[] args)
        {
            try
            {
                return method.Invoke(obj, args) as Java.Lang.Object;
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }
}
