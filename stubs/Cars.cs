// Stands in for the car controller asset (RCC_*): a small working replacement. A player's
// RCC_EnterExitPlayer.EnterCar puts him into the free car he stands next to (he rides hidden inside
// it, the car can be controlled); the car then drives from the Vertical/Horizontal axes (through its
// Rigidbody's velocity when it has a moving one) and reports its speed in km/h;
// RCC_EnterExitCar.ExitCar sets him down beside it.
using UnityEngine;

public class RCC_Settings
{
    static RCC_Settings instance;
    public static RCC_Settings Instance { get { return instance ?? (instance = new RCC_Settings()); } }
    internal static void Reset() { instance = null; }

    /// <summary>When on, a controlled car left tipped over and slow for 3 s is set upright.</summary>
    public bool autoReset;
}

/// <summary>The asset's car camera; src only finds it in the scene.</summary>
public class RCC_Camera : MonoBehaviour { }

/// <summary>The asset's network sync of a car; src only switches it off offline.</summary>
public class RCC_PhotonNetwork : MonoBehaviour { }

public class RCC_CarControllerV3 : MonoBehaviour
{
    const float TopSpeed = 40f, Acceleration = 12f, Drag = 6f, TurnRate = 60f;

    public bool canControl;
    /// <summary>Ground speed in km/h.</summary>
    public float speed;

    float forward, tippedTime;

    void FixedUpdate()
    {
        float dt = Time.deltaTime;
        // A car with a moving Rigidbody drives through its velocity, so what it hits slows it.
        Rigidbody body = GetComponent<Rigidbody>();
        bool physical = body && !body.isKinematic;
        if (physical) forward = Vector3.Dot(body.velocity, transform.forward);
        float throttle = canControl ? Input.GetAxis("Vertical") : 0f;
        float steer = canControl ? Input.GetAxis("Horizontal") : 0f;
        forward = throttle != 0f
            ? Mathf.MoveTowards(forward, throttle * TopSpeed, Acceleration * dt)
            : Mathf.MoveTowards(forward, 0f, Drag * dt);
        // Steering turns faster with speed, and backwards when reversing.
        transform.Rotate(0f, steer * TurnRate * dt * Mathf.Clamp(forward / 5f, -1f, 1f), 0f);
        if (physical)
        {
            Vector3 v = transform.forward * forward;
            v.y = body.velocity.y;
            body.velocity = v;
        }
        else transform.position += transform.forward * forward * dt;
        speed = Mathf.Abs(forward) * 3.6f;

        float z = transform.eulerAngles.z;
        tippedTime = RCC_Settings.Instance.autoReset && canControl && speed < 5f && z > 60f && z < 300f ? tippedTime + dt : 0f;
        if (tippedTime > 3f)
        {
            transform.rotation = Quaternion.Euler(0f, transform.eulerAngles.y, 0f);
            tippedTime = 0f;
        }
    }
}

public class RCC_EnterExitCar : MonoBehaviour
{
    public bool isPlayerIn;
    GameObject driver;

    internal void Enter(GameObject player)
    {
        driver = player;
        isPlayerIn = true;
        player.transform.SetParent(transform);
        player.transform.localPosition = Vector3.zero;
        player.SetActive(false);
        GetComponent<RCC_CarControllerV3>().canControl = true;
    }

    public void ExitCar()
    {
        if (!isPlayerIn) return;
        isPlayerIn = false;
        GetComponent<RCC_CarControllerV3>().canControl = false;
        if (!driver) return;
        driver.transform.SetParent(null);
        // Beside the car's left door, upright, facing the car's way.
        Vector3 side = transform.right;
        side.y = 0f;
        driver.transform.position = transform.position - side.normalized * 2.5f;
        driver.transform.rotation = Quaternion.Euler(0f, transform.eulerAngles.y, 0f);
        driver.SetActive(true);
        driver = null;
    }
}

public class RCC_EnterExitPlayer : MonoBehaviour
{
    const float EnterDistance = 4f;

    /// <summary>The nearest free car within reach on the ground plane, or null.</summary>
    public RCC_EnterExitCar nearCar
    {
        get
        {
            RCC_EnterExitCar best = null;
            float bestDistance = EnterDistance;
            foreach (RCC_EnterExitCar car in FindObjectsOfType<RCC_EnterExitCar>())
            {
                if (car.isPlayerIn || !car.gameObject.activeInHierarchy) continue;
                Vector3 d = car.transform.position - transform.position;
                d.y = 0f;
                if (d.magnitude < bestDistance) { best = car; bestDistance = d.magnitude; }
            }
            return best;
        }
    }

    public void EnterCar()
    {
        RCC_EnterExitCar car = nearCar;
        if (car) car.Enter(gameObject);
    }
}
