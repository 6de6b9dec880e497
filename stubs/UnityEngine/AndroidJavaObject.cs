// Stands in for UnityEngine.AndroidJavaObject/AndroidJavaClass (the JNI bridge) as src/GoogleMobileServices and ADM
// call it: a Java class name is looked up among the plain Java plugin stand-ins (AndroidJavaPlugins.cs); an unknown
// class throws as a missing Java class would, an unknown method as a missing Java method would.
using System;
using System.Collections.Generic;
using AndroidPlugins;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        static readonly Dictionary<string, JavaPlugin> _classes = new Dictionary<string, JavaPlugin>();
        readonly JavaPlugin _plugin;

        public AndroidJavaObject(string className, params object[] args)
        {
            _plugin = JavaPlugin.Create(className);
        }

        protected AndroidJavaObject(string className, bool isClass)
        {
            lock (_classes)
            {
                if (!_classes.TryGetValue(className, out _plugin))
                    _classes[className] = _plugin = JavaPlugin.Create(className);
            }
        }

        public void Call(string methodName, params object[] args) => _plugin.Invoke(methodName, args);
        public T Call<T>(string methodName, params object[] args) => Convert<T>(_plugin.Invoke(methodName, args));
        public void CallStatic(string methodName, params object[] args) => _plugin.Invoke(methodName, args);
        public T CallStatic<T>(string methodName, params object[] args) => Convert<T>(_plugin.Invoke(methodName, args));

        public void Dispose() { }

        static T Convert<T>(object value) => value == null ? default(T) : (T)System.Convert.ChangeType(value, typeof(T));
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className, true) { }
    }
}
