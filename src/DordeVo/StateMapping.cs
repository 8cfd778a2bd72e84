using System;

namespace DordeVo
{
    /// <summary>
    /// One state of a StateMachine: the state value and the component's State_Enter, State_Update
    /// and State_Exit methods for it (null where the component has none).
    /// </summary>
    public class StateMapping
    {
        public object state;
        public Action Enter;
        public Action Update;
        public Action Exit;

        public StateMapping(object state)
        {
            this.state = state;
        }
    }
}
