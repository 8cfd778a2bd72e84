using UnityEngine;

namespace DordeVo
{
    /// <summary>
    /// A spawn point. CanSee tells whether the player's camera (Camera.main) sees this point: it is
    /// inside the camera's view and nothing but players and zombies stands between them.
    /// </summary>
    public class CanSeeObject : MonoBehaviour
    {
        public bool CanSee()
        {
            Camera camera = Camera.main;
            if (camera == null)
            {
                return false;
            }
            Plane[] planes = GeometryUtility.CalculateFrustumPlanes(camera);
            if (!GeometryUtility.TestPlanesAABB(planes, new Bounds(transform.position, Vector3.zero)))
            {
                return false;
            }
            Vector3 eye = camera.transform.position;
            Vector3 direction = transform.position - eye;
            int mask = ~(1 << LayerMask.NameToLayer("Player") | 1 << LayerMask.NameToLayer("Zombie"));
            RaycastHit hit;
            return !Physics.Raycast(eye, direction, out hit, direction.magnitude, mask) || hit.transform.IsChildOf(transform);
        }
    }
}
