/*
 * Every mask overload finds candidates with Nearest and passes each one to its single-object
 * overload through a delegate. One test therefore decides both forms, and the mask form returns
 * only the nearest object that passes. The 3D and 2D sight overloads differ only in the look
 * direction and the flat flag they give the shared Sight check. The 2D hearing overload forwards
 * to the 3D one unchanged. Nothing is kept between calls.
 */
using UnityEngine;

namespace DordeVo
{
    /// <summary>
    /// Sight and hearing tests for CanSeeNode and CanHearNode. Sight: the object is within
    /// viewDistance, within half of fieldOfViewAngle of the agent's forward (its up turned by
    /// angleOffset2D in the 2D forms, which work in the XY plane), and the ray from the eye to it,
    /// ignoring ignoreLayerMask, reaches it first. Hearing: a playing AudioSource on the object is
    /// heard when its volume divided by the distance exceeds audibilityThreshold. The mask forms
    /// return the nearest object that passes, or null.
    /// </summary>
    public static class MovementUtility
    {
        public static GameObject WithinSight(Transform transform, Vector3 positionOffset, float fieldOfViewAngle, float viewDistance,
            LayerMask objectLayerMask, Vector3 targetOffset, LayerMask ignoreLayerMask)
        {
            // The delegate captures every argument, so Nearest only has to know whether the test
            // returned the object or null.
            return Nearest(transform, positionOffset, viewDistance, objectLayerMask, delegate (GameObject found)
            {
                return WithinSight(transform, positionOffset, fieldOfViewAngle, viewDistance, found, targetOffset, ignoreLayerMask);
            });
        }

        public static GameObject WithinSight(Transform transform, Vector3 positionOffset, float fieldOfViewAngle, float viewDistance,
            GameObject targetObject, Vector3 targetOffset, LayerMask ignoreLayerMask)
        {
            return Sight(transform, positionOffset, fieldOfViewAngle, viewDistance, targetObject, targetOffset, ignoreLayerMask, transform.forward, false);
        }

        public static GameObject WithinSight2D(Transform transform, Vector3 positionOffset, float fieldOfViewAngle, float viewDistance,
            LayerMask objectLayerMask, Vector3 targetOffset, float angleOffset2D, LayerMask ignoreLayerMask)
        {
            return Nearest(transform, positionOffset, viewDistance, objectLayerMask, delegate (GameObject found)
            {
                return WithinSight2D(transform, positionOffset, fieldOfViewAngle, viewDistance, found, targetOffset, angleOffset2D, ignoreLayerMask);
            });
        }

        public static GameObject WithinSight2D(Transform transform, Vector3 positionOffset, float fieldOfViewAngle, float viewDistance,
            GameObject targetObject, Vector3 targetOffset, float angleOffset2D, LayerMask ignoreLayerMask)
        {
            // Turns the agent's up axis about world Z: with angleOffset2D 90 and up along world
            // +Y, the look points along world -X.
            Vector3 look = Quaternion.Euler(0, 0, angleOffset2D) * transform.up;
            return Sight(transform, positionOffset, fieldOfViewAngle, viewDistance, targetObject, targetOffset, ignoreLayerMask, look, true);
        }

        public static GameObject WithinHearingRange(Transform transform, Vector3 positionOffset, float audibilityThreshold, float hearingRadius, LayerMask objectLayerMask)
        {
            return Nearest(transform, positionOffset, hearingRadius, objectLayerMask, delegate (GameObject found)
            {
                return WithinHearingRange(transform, positionOffset, audibilityThreshold, found);
            });
        }

        public static GameObject WithinHearingRange2D(Transform transform, Vector3 positionOffset, float audibilityThreshold, float hearingRadius, LayerMask objectLayerMask)
        {
            // Same as the 3D form, so the search uses Physics.OverlapSphere and full 3D distances.
            return WithinHearingRange(transform, positionOffset, audibilityThreshold, hearingRadius, objectLayerMask);
        }

        public static GameObject WithinHearingRange(Transform transform, Vector3 positionOffset, float audibilityThreshold, GameObject targetObject)
        {
            AudioSource source = targetObject.GetComponent<AudioSource>();
            if (source == null || !source.isPlaying)
            {
                return null;
            }
            // Measured from the eye to the object's pivot and floored at 1, so the score never
            // exceeds the volume. Volume 0.8 scores 0.8 at 0.2 away and 0.2 at 4 away, and at 4
            // away it is heard only if audibilityThreshold is below 0.2.
            float distance = Mathf.Max(Vector3.Distance(transform.TransformPoint(positionOffset), targetObject.transform.position), 1f);
            return source.volume / distance > audibilityThreshold ? targetObject : null;
        }

        static GameObject Sight(Transform transform, Vector3 positionOffset, float fieldOfViewAngle, float viewDistance,
            GameObject targetObject, Vector3 targetOffset, LayerMask ignoreLayerMask, Vector3 look, bool flat)
        {
            if (targetObject == null)
            {
                return null;
            }
            Vector3 eye = transform.TransformPoint(positionOffset);
            // Both points are offsets in local space, so they scale and turn with the agent and
            // with the target.
            Vector3 direction = targetObject.transform.TransformPoint(targetOffset) - eye;
            if (flat)
            {
                // Drops the depth difference, so range and angle use only XY.
                direction.z = 0;
            }
            float distance = direction.magnitude;
            // Half the cone lies on each side: with fieldOfViewAngle 90, a target 40 degrees off
            // the look passes and one 50 degrees off fails.
            if (distance > viewDistance || Vector3.Angle(direction, look) > fieldOfViewAngle * 0.5f)
            {
                return null;
            }
            RaycastHit hit;
            // Sight is blocked only when the first hit, on a layer outside ignoreLayerMask,
            // belongs to neither the target's hierarchy nor the agent's own. A target at the eye
            // itself skips the ray.
            if (distance > 0 && Physics.Raycast(eye, direction, out hit, distance, ~ignoreLayerMask.value)
                && !hit.transform.IsChildOf(targetObject.transform) && !hit.transform.IsChildOf(transform))
            {
                return null;
            }
            return targetObject;
        }

        /// <summary>
        /// Skips the agent's own colliders and keeps the passing object whose pivot is closest to
        /// the eye. On a tie the first one found stays, and an object with several colliders is
        /// tested once for each.
        /// </summary>
        static GameObject Nearest(Transform transform, Vector3 positionOffset, float radius, LayerMask mask, System.Func<GameObject, GameObject> test)
        {
            Vector3 eye = transform.TransformPoint(positionOffset);
            GameObject nearest = null;
            float best = Mathf.Infinity;
            foreach (Collider collider in Physics.OverlapSphere(eye, radius, mask))
            {
                GameObject found = collider.gameObject;
                if (collider.transform.IsChildOf(transform) || test(found) == null)
                {
                    continue;
                }
                float distance = Vector3.Distance(eye, found.transform.position);
                if (distance < best)
                {
                    best = distance;
                    nearest = found;
                }
            }
            return nearest;
        }
    }
}
