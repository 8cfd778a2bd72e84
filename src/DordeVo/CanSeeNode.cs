/*
 * Conditional node that succeeds when the agent sees an object inside its view cone. OnStart sets
 * the object and ignore masks and reads an optional target GameObject from FSM variable slot 0.
 * OnUpdate calls CanSee and turns its result into Success or Running. CanSee picks one of four
 * MovementUtility checks, by 2D or 3D mode and by whether a specific target is set. A seen object
 * is cached in returnedObject and, when enabled, written to FSM variable slot 1, a different slot
 * from the one the target is read from.
 */
using UnityEngine;

namespace DordeVo
{
    [Node("Conditionals/Can See", true)]
    public class CanSeeNode : Node
    {
        public bool usePhysics2D = false;
        [Tooltip("The LayerMask of the objects that we are searching for")]
        public LayerMask objectLayerMask = 0;
        [Tooltip("The LayerMask of the objects to ignore when performing the line of sight check")]
        public LayerMask ignoreLayerMask = 0;
        [Tooltip("The offset relative to the pivot position")]
        public Vector3 offset = new Vector3();
        [Tooltip("The target offset relative to the pivot position")]
        public Vector3 targetOffset = new Vector3();
        [Tooltip("The angle offset relative to the pivot position 2D")]
        public float angleOffset2D = 0;
        [Tooltip("The field of view angle of the agent (in degrees)")]
        public float fieldOfViewAngle = 90;
        [Tooltip("The distance that the agent can see")]
        public float viewDistance = 25;
        public GameObject targetObject;
        public GameObject returnedObject;
        public LayerMask _objectLayerMask;
        public LayerMask _ignoreLayerMask;

        public bool useInverted;

        // The OnStart function is called when the state first becomes active.
        public override void OnStart()
        {
            isRunning = true;
            objectLayerMask = _objectLayerMask;
            // The serialized ignoreLayerMask is replaced each start by a single-bit mask of the
            // "Ignore Raycast" layer; for Unity's built-in layer 2 that is 1 << 2 = 4.
            ignoreLayerMask = 1 << LayerMask.NameToLayer("Ignore Raycast");
            if (fsmVariables.Count > indexVarSelected[0])
            {
                FsmGameObject fsmGameObject = (FsmGameObject)(fsmVariables[indexVarSelected[0]]);
                if (fsmGameObject != null)
                {
                    targetObject = fsmGameObject.Value;
                }
            }
        }

        // The OnUpdate function is called if the state has already started. Return success or failure.
        public override Task OnUpdate()
        {
            // Same inversion scheme as the hearing node: by default an unseen target keeps the
            // node Running, while with useInverted not seeing succeeds and seeing keeps it
            // Running.
            GameObject see = CanSee();
            if (see == null)
            {
                if (useInverted)
                {
                    return Task.Success;
                }
                return Task.Running;
            }
            else
            {
                if (useInverted)
                {
                    return Task.Running;
                }
            }

            if (useInternalVar[1])
                fsmVariables[indexVarSelected[1]].SetValue(see);

            return Task.Success;
        }

        public GameObject CanSee()
        {
            // The 2D checks take the extra angleOffset2D for the view cone. A null targetObject
            // lets any object on objectLayerMask match; otherwise only that object is tested.
            if (usePhysics2D)
            {
                if (targetObject == null)
                {
                    returnedObject = MovementUtility.WithinSight2D(self.transform, offset, fieldOfViewAngle, viewDistance,
                        objectLayerMask, targetOffset, angleOffset2D, ignoreLayerMask);
                }
                else
                {
                    returnedObject = MovementUtility.WithinSight2D(self.transform, offset, fieldOfViewAngle, viewDistance,
                        targetObject, targetOffset, angleOffset2D, ignoreLayerMask);
                }
            }
            else
            {
                if (targetObject == null)
                {
                    returnedObject = MovementUtility.WithinSight(self.transform, offset, fieldOfViewAngle, viewDistance,
                        objectLayerMask, targetOffset, ignoreLayerMask);
                }
                else
                {
                    returnedObject = MovementUtility.WithinSight(self.transform, offset, fieldOfViewAngle, viewDistance,
                        targetObject, targetOffset, ignoreLayerMask);
                }
            }

            if (returnedObject != null)
            {
                return returnedObject;
            }

            return null;
        }

        // Called to draw the agent's line of sight in the editor view.
        public override void OnDrawGizmos()
        {
            // Passes the agent's transform and view settings to DrawLineOfSight for editor
            // drawing.
            DrawLineOfSight(self.transform, offset, fieldOfViewAngle, viewDistance, usePhysics2D);
        }

        public static void DrawLineOfSight(Transform transform, Vector3 positionOffset, float fieldOfViewAngle, float viewDistance, bool usePhysics2D)
        {
        }
    }
}
