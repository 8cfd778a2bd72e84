using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace DordeVo
{
    /// <summary>
    /// Finite state machine over the enum T for one component. ChangeState calls the component's
    /// "State_Exit" for the old state and "State_Enter" for the new one; "State_Update" of the
    /// current state runs every frame while the component is enabled (a StateMachineRunner on its
    /// object drives it). Changing to the current state does nothing. A Safe change asked for while
    /// another change is under way (from an Enter or Exit method) is dropped; Overwrite takes over.
    /// </summary>
    public class StateMachine<T> : IStateMachine where T : struct, Enum
    {
        MonoBehaviour component;
        Dictionary<T, StateMapping> mappings = new Dictionary<T, StateMapping>();
        StateMapping current;
        bool inTransition;
        int changes;

        public MonoBehaviour Component { get { return component; } }
        public StateMapping CurrentStateMap { get { return current; } }
        public bool IsInTransition { get { return inTransition; } }

        /// <summary>
        /// The current state; the first enum value until a state has been entered.
        /// </summary>
        public T State { get { return current != null ? (T)current.state : default(T); } }

        public static StateMachine<T> Initialize(MonoBehaviour component)
        {
            StateMachine<T> machine = new StateMachine<T>();
            machine.component = component;
            Type type = component.GetType();
            foreach (T value in Enum.GetValues(typeof(T)))
            {
                StateMapping map = new StateMapping(value);
                map.Enter = Find(type, component, value + "_Enter");
                map.Update = Find(type, component, value + "_Update");
                map.Exit = Find(type, component, value + "_Exit");
                machine.mappings[value] = map;
            }
            StateMachineRunner runner = component.GetComponent<StateMachineRunner>();
            if (runner == null)
                runner = component.gameObject.AddComponent<StateMachineRunner>();
            runner.Add(component, machine.Update);
            return machine;
        }

        static Action Find(Type type, object target, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                MethodInfo method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null)
                    return (Action)Delegate.CreateDelegate(typeof(Action), target, method);
            }
            return null;
        }

        public void ChangeState(T newState, StateTransition transition = StateTransition.Safe)
        {
            if (inTransition && transition == StateTransition.Safe)
                return;
            if (current != null && EqualityComparer<T>.Default.Equals((T)current.state, newState))
                return;

            int change = ++changes;
            inTransition = true;
            if (current != null && current.Exit != null)
                current.Exit();
            // An Overwrite made inside Exit has already settled the machine.
            if (change != changes)
                return;
            current = mappings[newState];
            if (current.Enter != null)
                current.Enter();
            if (change == changes)
                inTransition = false;
        }

        /// <summary>
        /// Called by the runner once per frame.
        /// </summary>
        void Update()
        {
            if (current != null && current.Update != null && component.enabled)
                current.Update();
        }
    }
}
