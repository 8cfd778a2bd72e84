// Jobs resting on the engine stand-in's physics, cameras, renderers and navigation: the
// follow cameras (G14), 3D and 2D culling (K1, K2), the fader and mover (K3), DesactivateAtDistance
// and EnemyDontSamePath (K6), each built as a scene and run through the engine's frames.
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// Builds small scenes with EngineHost.Build, advances them with Run or Frame, and then checks
/// camera positions, renderer flags, active states and transforms. The objects made inside each
/// build lambda are captured in locals so the assertions can reach them after Build returns.
/// Spawning is done by holding O for exactly one Frame and then releasing it, and the clone is
/// found by its "(Clone)" name. Because every test starts from a reset host and its own prefs file,
/// no static state carries over from one fact to another.
/// </summary>
public class EngineTests
{
    /// <summary>
    /// xUnit makes a new instance for every fact, so this runs before each test. It clears the
    /// host's static state and points PlayerPrefs at a new GUID-named file in the temp folder, so
    /// no test reads prefs written by another.
    /// </summary>
    public EngineTests()
    {
        EngineHost.Reset();
        PlayerPrefs.FilePath = Path.Combine(Path.GetTempPath(), "engine-" + System.Guid.NewGuid() + ".json");
    }

    /// <summary>
    /// Makes a named object under parent (null keeps it at the root), places it at a world position
    /// and adds one T. Callers then fetch that component with GetComponent.
    /// </summary>
    static GameObject Shape<T>(string name, Vector3 position, Transform parent) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent);
        go.transform.position = position;
        go.AddComponent<T>();
        return go;
    }

    /// <summary>
    /// Reads the enabled flag of the object's Renderer, so it needs an object built with one. It
    /// looks only at the renderer flag, not at whether the object itself is active.
    /// </summary>
    static bool Shown(GameObject go) => go.GetComponent<Renderer>().enabled;

    /// <summary>
    /// Tagged MainCamera so that it counts as the scene's main camera.
    /// </summary>
    static GameObject MainCamera(Vector3 position)
    {
        var cam = new GameObject("Main Camera") { tag = "MainCamera" };
        cam.transform.position = position;
        cam.AddComponent<Camera>();
        return cam;
    }

    [Fact]
    public void G14_CamerasRiseWhenTheViewIsBlockedAndEaseBackAfterTwoClearSeconds()
    {
        // Runs the same scenario once for each follow component. The host is reset on each pass,
        // so objects from the first pass are gone.
        foreach (bool smooth in new[] { false, true })
        {
            EngineHost.Reset();
            GameObject target = null, cam = null, wall = null;
            // NameToLayer gives a layer index, and shifting 1 by that index makes the single-bit
            // mask handed to layerToTransparent.
            int mask = 1 << LayerMask.NameToLayer("Collider");
            EngineHost.Build(() =>
            {
                target = new GameObject("Player");
                cam = new GameObject("Camera");
                if (smooth)
                {
                    var follow = cam.AddComponent<SmoothCameraFollow>();
                    follow.target = target; follow.layerToTransparent = mask;
                }
                else
                {
                    // PlayerCamera starts at its rest spot, 10 back and 3 up to match distance and
                    // height. Its distance from the origin is sqrt(100 + 9) ≈ 10.44, inside the
                    // 10–11 range checked below.
                    cam.transform.position = new Vector3(0, 3, -10);
                    var follow = cam.AddComponent<PlayerCamera>();
                    follow.target = target.transform; follow.distance = 10; follow.height = 3; follow.layerToTransparent = mask;
                }
                // The 4×5×2 wall, centred at (0, 2.5, -7.5), spans z -8.5 to -6.5 and y 0 to 5.
                // That puts it between the target at the origin and a camera near (0, 3, -10). It
                // starts inactive so the rest distance is measured with a clear view.
                wall = Shape<BoxCollider>("Wall", new Vector3(0, 2.5f, -7.5f), null);
                wall.layer = LayerMask.NameToLayer("Collider");
                wall.transform.localScale = new Vector3(4, 5, 2);
                wall.SetActive(false);
            });
            // Distance from the origin, where the target stays throughout.
            float Away() => cam.transform.position.magnitude;
            EngineHost.Run(1f);
            float rest = Away();
            Assert.InRange(rest, 10f, 11f);
            Assert.True(cam.transform.position.z < -9f, "behind the target");

            // Blocked for 0.6 s, the camera must end more than 2 units farther out than at rest.
            wall.SetActive(true);
            EngineHost.Run(0.6f);
            Assert.True(Away() > rest + 2f, "lifted while blocked");
            wall.SetActive(false);
            // One clear second is not enough to bring the camera down.
            EngineHost.Run(1f);
            Assert.True(Away() > rest + 2f, "still up before two clear seconds");
            // After three clear seconds in all, it must be back within 1 unit of its rest
            // distance.
            EngineHost.Run(2f);
            Assert.InRange(Away(), rest - 1f, rest + 1f);
        }
    }

    [Fact]
    public void K1_CullingSphereShowsWhatIsInItsSphereAndViewAndFollowsTheCamera()
    {
        GameObject cam = null, near = null, far = null, behind = null;
        EngineHost.Build(() =>
        {
            var world = new GameObject("_World").transform;
            // With the camera at the origin facing +z, Near (z 10) and Far (z 50) lie ahead and
            // Behind (z -10) lies behind it. After 0.2 s, only Near may show.
            near = Shape<MeshRenderer>("Near", new Vector3(0, 0, 10), world);
            far = Shape<MeshRenderer>("Far", new Vector3(0, 0, 50), world);
            behind = Shape<MeshRenderer>("Behind", new Vector3(0, 0, -10), world);
            cam = MainCamera(Vector3.zero);
            // This orthographic child has size 1 and a far plane of 2, so its box reaches no
            // farther than z 2 and holds none of the three objects.
            var ortho = Shape<Camera>("Ortho", Vector3.zero, cam.transform).GetComponent<Camera>();
            ortho.orthographic = true; ortho.orthographicSize = 1; ortho.farClipPlane = 2;
            var cull = cam.AddComponent<ECL_CullingSphere>();
            cull.parentRootTransform = world; cull.tagsToCull = new List<string>();
            // The spawner's prefab is a Crate passed through EngineHost.MakeAsset, and its clone
            // is looked up as Crate(Clone).
            Shape<ECL_DynamicObjectSpawnTest>("Spawner", Vector3.zero, null).GetComponent<ECL_DynamicObjectSpawnTest>().spawnedObject =
                EngineHost.MakeAsset(Shape<MeshRenderer>("Crate", Vector3.zero, null));
        });
        EngineHost.Run(0.2f);
        Assert.True(Shown(near));
        Assert.False(Shown(far));
        Assert.False(Shown(behind));

        // Turned 180° about y, the camera faces -z, so Near and Behind swap places.
        cam.transform.rotation = Quaternion.Euler(0, 180, 0);
        EngineHost.Run(0.2f);
        Assert.False(Shown(near));
        Assert.True(Shown(behind));

        // O is held for exactly one Frame and then released, giving a single press.
        Input.SetKey(KeyCode.O, true);
        EngineHost.Frame();
        Input.SetKey(KeyCode.O, false);
        GameObject crate = GameObject.Find("Crate(Clone)");
        EngineHost.Run(0.2f);
        Assert.True(Shown(crate));
        EngineHost.Run(5f);
        // The clone is checked with == null after 5 more seconds.
        Assert.True(crate == null, "auto-destroyed after 5 s");
        // Nothing may be logged during the whole test, so any error or warning from the components
        // fails it.
        Assert.Empty(Debug.Logged);
    }

    /// <summary>
    /// Adds an orthographic child camera at its parent's position, with the given orthographic size
    /// and a far plane of 2.
    /// </summary>
    static Camera Ortho(GameObject cam, float size)
    {
        var ortho = Shape<Camera>("Ortho", cam.transform.position, cam.transform).GetComponent<Camera>();
        ortho.orthographic = true; ortho.orthographicSize = size; ortho.farClipPlane = 2;
        return ortho;
    }

    [Fact]
    public void K1_CullingSphereFadesAndDisablesObjectsSeesNearOnesByItsOrthoCameraAndSwitchesCameras()
    {
        GameObject cam = null, other = null, ahead = null, side = null, back = null;
        ECL_CullingSphere cull = null;
        EngineHost.Build(() =>
        {
            var world = new GameObject("_World").transform;
            ahead = Shape<MeshRenderer>("Ahead", new Vector3(0, 0, 10), world);
            // Side, at (3, 0, 1), lies outside the main perspective view but inside the box of the
            // size-4 orthographic child.
            side = Shape<MeshRenderer>("Side", new Vector3(3, 0, 1), world);
            back = Shape<MeshRenderer>("Back", new Vector3(0, 0, -10), world);
            cam = MainCamera(Vector3.zero);
            Ortho(cam, 4);
            other = new GameObject("Rear Camera");
            // The rear camera faces -z, and its orthographic child is only size 1.
            other.transform.rotation = Quaternion.Euler(0, 180, 0);
            other.AddComponent<Camera>();
            Ortho(other, 1);
            cull = cam.AddComponent<ECL_CullingSphere>();
            cull.parentRootTransform = world; cull.tagsToCull = new List<string>();
            // Fading, switching whole objects off and the extra-camera list are all turned on for
            // this test.
            cull.enableFading = cull.disableGameObject = cull.useAdditionalCameras = true;
            cull.additionalCamera = new List<Camera> { other.GetComponent<Camera>() };
        });
        float Alpha(GameObject go) => go.GetComponent<Renderer>().material.color.a;
        EngineHost.Run(0.1f);
        Assert.True(ahead.activeSelf && Shown(ahead));
        Assert.True(side.activeSelf && Shown(side), "outside the perspective view, inside the ortho camera's");
        Assert.False(back.activeSelf);
        // At the start only the main pair is enabled, and both rear cameras must be off.
        Assert.False(other.GetComponent<Camera>().enabled || other.transform.GetChild(0).GetComponent<Camera>().enabled);

        // The rear camera takes over: the main pair is switched off, what it sees fades in, the rest
        // fades out and is then switched off.
        cull.SwitchActiveCamera();
        Assert.Equal(other.GetComponent<Camera>(), cull.GetActiveCamera());
        Assert.False(cam.GetComponent<Camera>().enabled || cam.transform.GetChild(0).GetComponent<Camera>().enabled);
        Assert.True(other.transform.GetChild(0).GetComponent<Camera>().enabled);
        EngineHost.Run(0.1f);
        Assert.True(back.activeSelf && Shown(back));
        Assert.True(ahead.activeSelf && Alpha(ahead) < 1f, "fading out");
        // Another 0.5 s lets the fade-out finish, after which Ahead and Side are inactive.
        EngineHost.Run(0.5f);
        Assert.False(ahead.activeSelf || side.activeSelf);
        Assert.True(back.GetComponent<ECL_FadeManager>().isVisible);

        // A second switch returns to the main camera, which is reported as ID -1.
        cull.SwitchActiveCamera();
        Assert.Equal(-1, cull.GetActiveCameraID());
        Assert.True(cam.GetComponent<Camera>().enabled && !other.GetComponent<Camera>().enabled);
        EngineHost.Run(0.1f);
        Assert.True(ahead.activeSelf && Shown(ahead) && Alpha(ahead) < 1f, "fading in again");
        // After 0.6 s more, Ahead has finished fading in and Back, now unseen, is switched off.
        EngineHost.Run(0.6f);
        Assert.True(ahead.GetComponent<ECL_FadeManager>().isVisible);
        Assert.False(back.activeSelf);
    }

    [Fact]
    public void K2_2DCullingHidesSpritesOutOfRangeAndShowsThemWhenTheyComeBack()
    {
        GameObject cam = null, mover = null, side = null, left = null, ahead = null, behind = null, aside = null, bird = null;
        EngineHost.Build(() =>
        {
            // The camera at z -10 faces +z toward the xy plane where the sprites lie.
            cam = MainCamera(new Vector3(0, 0, -10));
            var box = cam.AddComponent<ECL_CullingBox2D>();
            box.parentRootTransform = new GameObject("_Side").transform;
            side = Shape<SpriteRenderer>("Near", new Vector3(10, 0, 0), box.parentRootTransform);
            left = Shape<SpriteRenderer>("Left", new Vector3(-40, 0, 0), box.parentRootTransform);
            // Far starts at x 40 and carries ECL_MoveObject. By 2 s in all it must have moved into
            // the box and faded in.
            mover = Shape<SpriteRenderer>("Far", new Vector3(40, 0, 0), box.parentRootTransform);
            mover.AddComponent<ECL_MoveObject>();
            var circle = cam.AddComponent<ECL_CullingSphere2D>();
            circle.parentRootTransform = new GameObject("_World").transform;
            circle.tagsToCull = new List<string>(); circle.enableFading = false;
            ahead = Shape<SpriteRenderer>("Ahead", Vector3.zero, circle.parentRootTransform);
            // Behind, at z -20, is behind the camera at z -10, and Aside sits at x 25. Only Ahead,
            // at the origin, must show at first.
            behind = Shape<SpriteRenderer>("Behind", new Vector3(0, 0, -20), circle.parentRootTransform);
            aside = Shape<SpriteRenderer>("Aside", new Vector3(25, 0, 0), circle.parentRootTransform);
            // The Bird asset carries ECL_DynaCull2D and serves as the 2D spawner's prefab.
            bird = EngineHost.MakeAsset(Shape<SpriteRenderer>("Bird", Vector3.zero, null));
            bird.AddComponent<ECL_DynaCull2D>();
            Shape<ECL_DynamicObjectSpawnTest2D>("Spawner", Vector3.zero, null).GetComponent<ECL_DynamicObjectSpawnTest2D>().spawnedObject = bird;
        });
        EngineHost.Run(0.5f);
        Assert.True(Shown(side));
        Assert.False(Shown(mover), "faded out beyond the box");
        Assert.False(Shown(left), "beyond the box on the camera's left");
        Assert.True(Shown(ahead));
        Assert.False(Shown(behind));
        Assert.False(Shown(aside));

        EngineHost.Run(1.5f);
        Assert.True(Shown(mover) && mover.GetComponent<ECL_FadeManager>().isVisible, "moved left into the box and faded in");
        // Moving the camera to x 25 brings Aside into view and leaves Ahead out.
        cam.transform.position = new Vector3(25, 0, -10);
        EngineHost.Run(0.1f);
        Assert.True(Shown(aside));
        Assert.False(Shown(ahead));

        cam.transform.position = new Vector3(0, 0, -10);
        Input.SetKey(KeyCode.O, true);
        EngineHost.Frame();
        Input.SetKey(KeyCode.O, false);
        GameObject spawned = GameObject.Find("Bird(Clone)");
        // This clone is made directly at x 50, not by the spawner, so its culling comes only from
        // its own ECL_DynaCull2D.
        var far = Object.Instantiate(bird, new Vector3(50, 0, 0), Quaternion.identity);
        EngineHost.Run(0.5f);
        Assert.True(Shown(spawned));
        Assert.False(Shown(far), "registered by ECL_DynaCull2D with the box and culled");
        // Its ECL_DynaCull2D destroyed while the box is off, the sprite is the box's no more.
        cam.GetComponent<ECL_CullingBox2D>().enabled = false;
        Object.Destroy(far.GetComponent<ECL_DynaCull2D>());
        // One Frame runs while the box is still off, so the destroy takes effect before the box is
        // enabled again.
        EngineHost.Frame();
        cam.GetComponent<ECL_CullingBox2D>().enabled = true;
        // At the origin it would be inside the box, yet it must stay hidden because the box no
        // longer handles it.
        far.transform.position = Vector3.zero;
        EngineHost.Run(0.5f);
        Assert.False(Shown(far), "left alone");
        Object.Destroy(far);
        EngineHost.Run(5f);
        Assert.True(spawned == null, "auto-destroyed after 5 s");
        Assert.Empty(Debug.Logged);
    }

    [Fact]
    public void K2_CullingSwitchesObjectsOffAndOnAndTheCircleFollowsThePlayerWithItsChildCamera()
    {
        GameObject hero = null, near = null, far = null, below = null, box = null;
        EngineHost.Build(() =>
        {
            // The box switches whole objects off and has fading turned off, so the Crate at x 40
            // ends inactive.
            var cull = MainCamera(new Vector3(0, 0, -10)).AddComponent<ECL_CullingBox2D>();
            cull.parentRootTransform = new GameObject("_Side").transform;
            cull.enableFading = false; cull.disableGameObject = true;
            box = Shape<SpriteRenderer>("Crate", new Vector3(40, 0, 0), cull.parentRootTransform);
            var world = new GameObject("_World").transform;
            near = Shape<SpriteRenderer>("Near", new Vector3(5, 0, 0), world);
            far = Shape<SpriteRenderer>("Far", new Vector3(20, 0, 0), world);
            below = Shape<SpriteRenderer>("Below", new Vector3(0, -8, 0), world);
            hero = Shape<SpriteRenderer>("Hero", Vector3.zero, null);
            // The camera is a child of Hero at world (0, 0, -10), so it moves with Hero.
            Shape<Camera>("Camera", new Vector3(0, 0, -10), hero.transform);
            var circle = hero.AddComponent<ECL_CullingSphere2D>();
            circle.parentRootTransform = world; circle.tagsToCull = new List<string>();
            // With a radius of 15 around Hero, Near (5 away) and Below (8 away) are inside the
            // circle and Far (20 away) is not. Below is still switched off because the child
            // camera does not see it.
            circle.cullingRadius = 15; circle.disableGameObject = true;
        });
        EngineHost.Run(0.6f);
        Assert.False(box.activeSelf);
        Assert.True(near.activeSelf && near.GetComponent<ECL_FadeManager>().isVisible);
        Assert.False(far.activeSelf, "out of the circle");
        Assert.False(below.activeSelf, "in the circle, out of the child camera's view");

        // The Crate moves to x 10, inside the box. Hero moves to x 25, so Far is now 5 away and
        // Near is 20 away, outside the radius.
        box.transform.position = new Vector3(10, 0, 0);
        hero.transform.position = new Vector3(25, 0, 0);
        EngineHost.Run(0.1f);
        Assert.True(box.activeSelf && Shown(box));
        Assert.True(far.activeSelf && Shown(far));
        // The circle still fades, so Near stays active while it fades out and is off 0.5 s later.
        Assert.True(near.activeSelf, "fading out");
        EngineHost.Run(0.5f);
        Assert.False(near.activeSelf);
        Assert.True(far.GetComponent<ECL_FadeManager>().isVisible);
    }

    [Fact]
    public void K3_FadeManagerFadesItsRendererAndMoveObjectMovesLeft()
    {
        GameObject go = null;
        EngineHost.Build(() =>
        {
            go = Shape<MeshRenderer>("Ghost", Vector3.zero, null);
            go.AddComponent<ECL_FadeManager>();
            go.AddComponent<ECL_MoveObject>().moveSpeed = 2;
        });
        var r = go.GetComponent<Renderer>();
        var fader = go.GetComponent<ECL_FadeManager>();
        // The object starts fully transparent with its renderer off, so SetVisible must fade in
        // from alpha 0.
        r.material.color = new Color(1, 1, 1, 0);
        r.enabled = false;
        fader.fadingInSpeed = 2; fader.fadingOutSpeed = 5;
        fader.SetVisible();
        // After 0.24 s at fade-in speed 2, alpha must lie in 0.4–0.6 (2 × 0.24 = 0.48), with the
        // fade not yet finished.
        EngineHost.Run(0.24f);
        Assert.True(r.enabled);
        Assert.InRange(r.material.color.a, 0.4f, 0.6f);
        Assert.False(fader.isVisible);
        // By 0.54 s in all, the fade-in must be complete.
        EngineHost.Run(0.3f);
        Assert.True(fader.isVisible);
        fader.SetInvisible();
        // The fade-out, at speed 5, must have switched the renderer off within 0.3 s.
        EngineHost.Run(0.3f);
        Assert.False(r.enabled);
        Assert.False(fader.IsObjectVisible());
        // The mover has run 0.24 + 0.3 + 0.3 = 0.84 s at speed 2 to the left, about 1.68 units,
        // hence x between -1.7 and -1.66.
        Assert.InRange(go.transform.position.x, -1.7f, -1.66f);
        // Switched off at once during a fade-out, it still fades in again.
        fader.SetVisible();
        EngineHost.Run(0.6f);
        fader.SetInvisible();
        fader.SetInvisibleImmediately();
        // One Frame lets the immediate switch-off apply, and the renderer must then be enabled
        // again as soon as SetVisible is called.
        EngineHost.Frame();
        fader.SetVisible();
        Assert.True(r.enabled);
    }

    [Fact]
    public void K6_DesactivateAtDistanceHidesTheMeshWhileThePlayerIsFar()
    {
        GameObject tree = null, player = null;
        EngineHost.Build(() =>
        {
            // The level's GameManager and player are only referred to here, not run.
            player = new GameObject("Player");
            player.SetActive(false);
            var manager = new GameObject("GameManager");
            manager.SetActive(false);
            // GameManager.current is assigned by hand and given the PUNPlayer, while both of their
            // objects stay inactive.
            GameManager.current = manager.AddComponent<GameManager>();
            GameManager.current.Player = player.AddComponent<PUNPlayer>();
            tree = Shape<MeshRenderer>("Tree", Vector3.zero, null);
            tree.AddComponent<DesactivateAtDistance>();
        });
        // At 150 units away, the tree must still show at 2.9 s and be hidden by 3.1 s.
        player.transform.position = new Vector3(150, 0, 0);
        EngineHost.Run(2.9f);
        Assert.True(Shown(tree), "checked only every 3 s");
        EngineHost.Run(0.2f);
        Assert.False(Shown(tree));
        // At 50 units away, it must be shown again within the next 3.1 s.
        player.transform.position = new Vector3(0, 0, 50);
        EngineHost.Run(3.1f);
        Assert.True(Shown(tree));
    }

    [Fact]
    public void K6_EnemyDontSamePathWalksTheAgentToItsMovingTarget()
    {
        GameObject zombie = null, target = null;
        EngineHost.Build(() =>
        {
            target = new GameObject("Target");
            target.transform.position = new Vector3(10, 0, 0);
            zombie = new GameObject("Zombie");
            var agent = zombie.AddComponent<NavMeshAgent>();
            // The agent moves at 2 units per second and stops 1 unit short of its target.
            agent.speed = 2; agent.stoppingDistance = 1;
            zombie.AddComponent<EnemyDontSamePath>().target = target.transform;
        });
        // After 1 s at speed 2, the agent must be about 2 units along x toward the target at x 10,
        // facing +x.
        EngineHost.Run(1f);
        Assert.InRange(zombie.transform.position.x, 1.9f, 2.1f);
        Assert.True(Vector3.Distance(zombie.transform.forward, Vector3.right) < 1e-3f, "faces its way");
        // By 6 s in all, it must stand at x 9, 1 unit short of the target.
        EngineHost.Run(5f);
        Assert.InRange(zombie.transform.position.x, 8.99f, 9.01f);
        // The target moves to (9, 0, 10), 10 units from the agent. Covering 9 units at speed 2
        // takes 4.5 s, well within the 6 s run, after which the agent must again stand 1 unit
        // away.
        target.transform.position = new Vector3(9, 0, 10);
        EngineHost.Run(6f);
        Assert.InRange(Vector3.Distance(zombie.transform.position, target.transform.position), 0.99f, 1.01f);
    }
}
