// Stand-in for UnityEngine (Unity 4.6 API): the Java bridge classes, which exist only on Android devices.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        protected AndroidJavaObject()
        {
            throw new NotSupportedException("AndroidJavaObject: no Java VM outside Android");
        }

        public void Call(string methodName, params object[] args)
        {
            throw new NotSupportedException();
        }

        public T Call<T>(string methodName, params object[] args)
        {
            throw new NotSupportedException();
        }

        public void CallStatic(string methodName, params object[] args)
        {
            throw new NotSupportedException();
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            throw new NotSupportedException();
        }

        public T GetStatic<T>(string fieldName)
        {
            throw new NotSupportedException();
        }

        public void SetStatic<T>(string fieldName, T value)
        {
            throw new NotSupportedException();
        }

        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
        {
        }
    }
}
