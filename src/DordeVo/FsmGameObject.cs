using System;
using UnityEngine;

namespace DordeVo
{
    /// <summary>
    /// GameObject variable (a target to look for, or what a node found); every SetValue calls the
    /// change callback.
    /// </summary>
    [Serializable]
    public class FsmGameObject : FsmVariable
    {
        [SerializeField]
        GameObject value;

        public GameObject Value
        {
            get { return value; }
        }

        public override Type VariableType
        {
            get { return typeof(GameObject); }
        }

        public override void SetValue(object value)
        {
            this.value = (GameObject)value;
            if (m_OnVariableChange != null)
            {
                m_OnVariableChange(this.value);
            }
        }

        public override object GetValue()
        {
            return value;
        }
    }
}
