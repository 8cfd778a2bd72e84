using System;
using UnityEngine;

namespace DordeVo
{
    /// <summary>
    /// A graph variable that nodes read and write through fsmVariables. m_OnVariableChange is
    /// called with the new value each time SetValue runs.
    /// </summary>
    [Serializable]
    public abstract class FsmVariable : ScriptableObject
    {
        public Action<object> m_OnVariableChange;

        public abstract Type VariableType { get; }
        public abstract void SetValue(object value);
        public abstract object GetValue();
    }
}
