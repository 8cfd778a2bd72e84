// The level's car, as the editor would have placed it: the car controller asset's parts (controller,
// enter/exit, network sync), CarImpact, a body and a box collider, parked to the right ahead of the
// player's start and facing the way he does. LevelScene.Build calls Build.
using UnityEngine;

public static class LevelCars
{
    public static void Build()
    {
        var car = new GameObject("Car");
        car.transform.position = new Vector3(3, 0, 10);
        car.AddComponent<Rigidbody>().mass = 1000;
        var box = car.AddComponent<BoxCollider>();
        (box.size, box.center) = (new Vector3(2, 1.5f, 4), new Vector3(0, 0.75f, 0));
        car.AddComponent<RCC_CarControllerV3>();
        car.AddComponent<RCC_EnterExitCar>();
        car.AddComponent<RCC_PhotonNetwork>();
        car.AddComponent<CarImpact>();
    }
}
