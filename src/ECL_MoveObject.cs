using UnityEngine;

/// <summary>
/// Moves the object along its local negative x axis at moveSpeed units per second.
/// </summary>
public class ECL_MoveObject : MonoBehaviour
{
    Transform thisTransform;             //transform for translation
    public float moveSpeed = 10.0f;

    // Use this for initialization
    void Start()
    {
        thisTransform = this.transform;
    }

    // Update is called once per frame
    void Update()
    {
        thisTransform.Translate(Vector3.left * Time.deltaTime * moveSpeed);
    }
}
