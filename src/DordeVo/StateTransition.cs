/*
 * Declares a two-value transition policy and an interface that exposes a state machine's
 * component, current mapping and transition flag.
 */
using UnityEngine;

namespace DordeVo {
	public enum StateTransition {Safe, Overwrite}
    public interface IStateMachine
    {
        MonoBehaviour Component { get; }
        StateMapping CurrentStateMap { get; }
        bool IsInTransition { get; }
    }

}
