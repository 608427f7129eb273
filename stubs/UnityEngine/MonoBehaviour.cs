// Stand-in for UnityEngine (Unity 4.6 API): MonoBehaviour — coroutines; its messages are called by the frame loop (Engine).
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken;
        internal bool m_Started;
        // True between OnEnable and OnDisable (the behaviour is enabled on an active scene object).
        internal bool m_OnEnabled;
        internal Engine.Messages m_Messages;
        internal int m_RunningCoroutines;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Engine.StartCoroutine(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            return StartCoroutine(methodName, null);
        }

        /// <summary>Finds the (possibly private) IEnumerator method by name and runs it as a coroutine.</summary>
        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo mi = Engine.FindMethod(GetType(), methodName, value != null);
            if (mi == null || !typeof(IEnumerator).IsAssignableFrom(mi.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            IEnumerator routine;
            try
            {
                routine = (IEnumerator)mi.Invoke(this, mi.GetParameters().Length == 1 ? new[] { value } : null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
            return Engine.StartCoroutine(this, routine, methodName);
        }

        /// <summary>Stops only the coroutines of this behaviour that were started by that name.</summary>
        public void StopCoroutine(string methodName)
        {
            Engine.StopCoroutines(this, c => c.m_MethodName == methodName);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            Engine.StopCoroutines(this, c => c.m_Routine == routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            Engine.StopCoroutines(this, c => c == routine);
        }

        public void StopAllCoroutines()
        {
            Engine.StopCoroutines(this, c => true);
        }
    }
}
