using System;
using System.Collections.Generic;
using UnityEngine;

namespace DordeVo
{
    /// <summary>
    /// Added by StateMachine.Initialize to the component's object; runs the current state's
    /// Update method of every machine of that object once per frame.
    /// </summary>
    public class StateMachineRunner : MonoBehaviour
    {
        List<KeyValuePair<MonoBehaviour, Action>> machines = new List<KeyValuePair<MonoBehaviour, Action>>();

        internal void Add(MonoBehaviour component, Action update)
        {
            machines.Add(new KeyValuePair<MonoBehaviour, Action>(component, update));
        }

        void Update()
        {
            foreach (KeyValuePair<MonoBehaviour, Action> machine in machines.ToArray())
            {
                // A copied object may carry the original's list: only this object's machines run.
                if (machine.Key != null && machine.Key.gameObject == gameObject)
                    machine.Value();
            }
        }
    }
}
