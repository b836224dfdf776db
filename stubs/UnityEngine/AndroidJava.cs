// Stand-in for Unity's engine (UnityEngine): AndroidJavaClass/AndroidJavaObject; there is no Java VM off Android, so creating one fails as a JNI call would.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args)
        {
            throw new UnityException("AndroidJavaObject: no Java VM to create '" + className + "' (not running on Android)");
        }

        public T Call<T>(string methodName, params object[] args) { return default(T); }

        public T CallStatic<T>(string methodName, params object[] args) { return default(T); }

        public T GetStatic<T>(string fieldName) { return default(T); }

        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
