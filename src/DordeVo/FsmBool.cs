/*
 * Serializable bool FSM variable whose writes all go through SetValue, which stores the value and
 * then raises the change callback; it also converts implicitly to and from bool.
 */
using UnityEngine;
using System;

namespace DordeVo
{
    [System.Serializable]
    public class FsmBool : FsmVariable
    {
        [SerializeField]
        bool value;

        public bool Value
        {
            get { return value; }
            set { SetValue(value); }
        }
        public override Type VariableType
        {
            get
            {
                return typeof(bool);
            }
        }

        public override void SetValue(object value)
        {
            // Unboxing throws for a null or non-bool argument, and the callback fires on every
            // call even when the value is unchanged.
            this.value = (bool)value;

            if (m_OnVariableChange != null)
            {
                m_OnVariableChange(this.value);
            }
        }
        public override object GetValue()
        {
            return value;
        }

        public static implicit operator bool(FsmBool value)
        {
            return value.Value;
        }

        /// <summary>
        /// Each conversion creates a new ScriptableObject instance rather than updating an existing
        /// variable.
        /// </summary>
        public static implicit operator FsmBool(bool value)
        {
            FsmBool fsmBool = ScriptableObject.CreateInstance<FsmBool>();
            fsmBool.SetValue(value);
            return fsmBool;
        }
    }
}
