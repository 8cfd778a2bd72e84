/*
 * Conditional node that succeeds once the agent hears something. OnStart builds the layer mask and
 * reads a target GameObject from the FSM variable chosen at slot 0. OnUpdate calls Hear and maps
 * its result onto Success or Running. Hear either searches by layer within hearingRadius or tests
 * one tagged or assigned object. The heard object is kept in returnedObject and, when enabled,
 * written back into the same FSM variable slot.
 */
using System;
using UnityEngine;

namespace DordeVo
{
    [Node("Conditionals/Can Hear", true)]
    public class CanHearNode : Node
    {
        [Tooltip("Should the 2D version be used?")]
        public bool usePhysics2D = false;
        [Tooltip("The tag of the object that we are searching for")]
        public string targetTag;
        [Tooltip("The LayerMask of the objects that we are searching for")]
        public LayerMask objectLayerMask = 0;
        [Tooltip("The offset relative to the pivot position")]
        public Vector3 offset = new Vector3();
        [Tooltip("How far away the unit can hear")]
        public float hearingRadius = 5;
        [Tooltip("The further away a sound source is the less likely the agent will be able to hear it. " +
            "Set a threshold for the the minimum audibility level that the agent can hear")]
        public float audibilityThreshold = 0.05f;
        [Tooltip("The returned object that is heard")]
        public GameObject returnedObject;
        public LayerMask _objectLayerMask;

        public bool useInverted;

        public GameObject targetObject;

        // The OnStart function is called when the state first becomes active.
        public override void OnStart()
        {
            isRunning = true;
            // Overwrites objectLayerMask on every start with 1 shifted left by the integer value
            // of _objectLayerMask, so the inspector value of objectLayerMask is not the one passed
            // to the searches.
            objectLayerMask = 1 << _objectLayerMask;

            // The count check guards the cast below; a variable list no longer than the selected
            // index leaves targetObject unchanged.
            if (fsmVariables.Count > indexVarSelected[0])
            {
                FsmGameObject  fsmGameObject= (FsmGameObject)(fsmVariables[indexVarSelected[0]]);
                if (fsmGameObject != null)
                {              
                    targetObject = fsmGameObject.Value;
                }
            }
        }

        // The OnUpdate function is called if the state has already started. Return success or failure.
        public override Task OnUpdate()
        {
            // useInverted swaps the outcomes. Normally silence keeps the node Running and a heard
            // object gives Success. Inverted, silence gives Success, a heard object keeps it
            // Running, and nothing is stored.
            GameObject hear = Hear();
            if (hear == null)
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

            // Only a non-inverted hit reaches here, so the value written is never null.
            if (useInternalVar[0])
                fsmVariables[indexVarSelected[0]].SetValue(hear);

            return Task.Success;
        }

        public GameObject Hear()
        {
            // With no target, every object on the mask within hearingRadius is a candidate;
            // usePhysics2D picks the 2D or 3D search.
            if (targetObject == null)
            {
                if (usePhysics2D)
                {
                    returnedObject = MovementUtility.WithinHearingRange2D(self.transform, offset,
                        audibilityThreshold, hearingRadius, objectLayerMask);
                }
                else
                {
                    returnedObject = MovementUtility.WithinHearingRange(self.transform, offset,
                        audibilityThreshold, hearingRadius, objectLayerMask);
                }
            }
            else
            {

                GameObject taggedObject;
                // A tag containing "Untagged" skips the scene lookup. Otherwise the first object
                // with that tag is tested, and targetObject remains the fallback when none is
                // found.
                if (!targetTag.Contains("Untagged"))
                {
                    taggedObject = GameObject.FindGameObjectWithTag(targetTag);
                }
                else
                {
                    taggedObject = targetObject;
                }

                if (taggedObject == null)
                {
                    taggedObject = targetObject;
                }

                // The tagged object (else the target) is only tested while it is strictly closer than
                // hearingRadius; beyond it nothing is heard.
                returnedObject = null;
                if (Vector3.Distance(taggedObject.transform.position, self.transform.position) < hearingRadius)
                {
                    returnedObject = MovementUtility.WithinHearingRange(self.transform, offset, audibilityThreshold, taggedObject);
                }
            }
            if (returnedObject != null)
            {
                return returnedObject;
            }

            return null;
        }

        public override void OnDrawGizmos()
        {
        }
    }
}
