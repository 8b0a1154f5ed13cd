// Stand-in for the Unity engine: AndroidJavaClass, the bridge to the device's Java classes. The device's classes are
// the stand-ins in Device (see Classes); an unknown class or static method throws AndroidJavaException, as the bridge does.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
    public sealed class AndroidJavaException : Exception {
        public AndroidJavaException(string message) : base(message) {
        }
    }

    public sealed class AndroidJavaClass : IDisposable {
        /// <summary>The Java classes on the device by name; a test may take one away to see the caller's fallback.</summary>
        public static readonly Dictionary<string, Type> Classes = new Dictionary<string, Type> {
            { "net.obnevex.consentrequester.ConsentRequester", typeof(Device.ConsentLibrary) },
            { "net.obnevex.localnotificationscheduler.LocalNotificationScheduler", typeof(Device.NotificationScheduler) },
        };

        private readonly string _className;
        private readonly Type _type;

        public AndroidJavaClass(string className) {
            if (!Classes.TryGetValue(className, out _type)) {
                throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
            }
            _className = className;
        }

        public void CallStatic(string methodName, params object[] args) {
            Call(methodName, typeof(void), args);
        }

        public T CallStatic<T>(string methodName, params object[] args) {
            return (T)Call(methodName, typeof(T), args);
        }

        // A static method is found by its name, argument types and return type.
        private object Call(string methodName, Type returnType, object[] args) {
            foreach (MethodInfo m in _type.GetMethods(BindingFlags.Public | BindingFlags.Static)) {
                if (m.Name != methodName || m.ReturnType != returnType || !Accepts(m.GetParameters(), args)) continue;
                try {
                    return m.Invoke(null, args);
                } catch (TargetInvocationException e) {
                    throw new AndroidJavaException(e.InnerException.Message);
                }
            }
            List<string> types = new List<string>();
            foreach (object a in args) types.Add(a == null ? "null" : a.GetType().Name);
            throw new AndroidJavaException(string.Format("java.lang.NoSuchMethodError: no static method \"{0}.{1}({2})\" returning {3}",
                _className, methodName, string.Join(", ", types), returnType.Name));
        }

        private static bool Accepts(ParameterInfo[] parameters, object[] args) {
            if (parameters.Length != args.Length) return false;
            for (int i = 0; i < args.Length; i++) {
                Type p = parameters[i].ParameterType;
                if (args[i] == null ? p.IsValueType : !p.IsInstanceOfType(args[i])) return false;
            }
            return true;
        }

        public void Dispose() {
        }
    }
}
