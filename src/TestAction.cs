using UnityEngine;

/// <summary>
/// Every member has an empty body, so adding this component changes nothing.
/// </summary>
public class TestAction : MonoBehaviour
{
    public TestAction()
    { }
    // Use this for initialization
    void Start()
    { }
    // Update is called once per frame
    void Update()
    {

    }

    public void Test(int id)
    {
    }
}
