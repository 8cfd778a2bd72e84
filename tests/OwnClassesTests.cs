// Tests of the project's own classes: the AI node graph (K4), the trailer actors (K5),
// SetDestination and the crafting selection rule, each run through the engine stand-in's frames.
using System.Collections.Generic;
using System.IO;
using DordeVo;
using UnityEngine;
using Xunit;

/// <summary>
/// Exercises the game's AI graph nodes, the trailer actors and SetDestination by building a scene
/// inside EngineHost.Build, advancing simulated time with Run or single Frame calls, and asserting
/// on node flags, animator parameters, positions, variable writes and health. Graphs are assembled
/// with the Node helper: list order plus first-connector links form the chain an EasyAIFSM walks,
/// with StartAINode created unlinked as the root. The constructor gives every test fresh shared
/// state: a reset EngineHost, its own PlayerPrefs file and networking switched off. Body and Actor
/// make colliding scene objects, and Trailer wires an actor into a ZombieWarTrailer role.
/// </summary>
public class OwnClassesTests
{
    /// <summary>
    /// xUnit builds a new instance per test, so this reset runs before each test and no scene
    /// objects or node state carry over.
    /// </summary>
    public OwnClassesTests()
    {
        EngineHost.Reset();
        // A new Guid names a separate prefs file for every instance, so no test reads values
        // another test saved.
        PlayerPrefs.FilePath = Path.Combine(Path.GetTempPath(), "own-" + System.Guid.NewGuid() + ".json");
        GameData.Networked = false;
    }

    /// <summary>
    /// Creates the node asset, appends it to the graph list and, when a predecessor is given, links
    /// the predecessor's first connector to this node's first connector. Both node types must own a
    /// connector at index 0 once created. Passing no predecessor leaves the node unlinked, which is
    /// how the StartAINode roots are made.
    /// </summary>
    static T Node<T>(List<Node> nodes, Node from = null) where T : Node
    {
        T node = ScriptableObject.CreateInstance<T>();
        nodes.Add(node);
        if (from != null)
            from.connectors[0].connections.Add(node.connectors[0]);
        return node;
    }

    /// <summary>
    /// The BoxCollider is what lets these bodies block sight, enter trigger zones and touch each
    /// other. Its default size is one unit, so two bodies collide once their centres are closer
    /// than one unit on an axis.
    /// </summary>
    static GameObject Body(string name, Vector3 position, string tag = "Untagged")
    {
        GameObject go = new GameObject(name);
        go.tag = tag;
        go.transform.position = position;
        go.AddComponent<BoxCollider>();
        return go;
    }

    [Fact]
    public void K4_GraphRunsFromStartThroughItsNodesAndStartsAgain()
    {
        var nodes = new List<Node>();
        var vars = new List<FsmVariable>();
        FsmGameObject target = ScriptableObject.CreateInstance<FsmGameObject>();
        FsmGameObject seen = ScriptableObject.CreateInstance<FsmGameObject>();
        var changes = new List<object>();
        // Records every value written into the second variable, so the test can check what CanSee
        // stored and how often.
        seen.m_OnVariableChange = v => changes.Add(v);
        vars.Add(target); vars.Add(seen);
        int events = 0;
        GameObject agent = null, player = null;
        TimerNode timer = null; OnTriggerEnterNode trigger = null;
        EngineHost.Build(() =>
        {
            agent = Body("Agent", Vector3.zero);
            agent.AddComponent<Animator>();
            player = Body("Player", new Vector3(0, 0, -10), "Player");
            target.SetValue(player);
            var start = Node<StartAINode>(nodes);
            timer = Node<TimerNode>(nodes, start);
            timer.timer = 1f;
            var run = Node<AnimatorSetBoolNode>(nodes, timer);
            run.Parameter = "Run"; run.Value = true;
            var see = Node<CanSeeNode>(nodes, run);
            // Slot 0 points at the variable holding the player and reads it as the target; slot 1
            // is the internal variable that receives what is seen, as the single player entry in
            // changes later shows.
            see.fsmVariables = vars; see.indexVarSelected = new[] { 0, 1 }; see.useInternalVar = new[] { false, true };
            var send = Node<SendEventNode>(nodes, see);
            send.Actions = new UnityEngine.Events.UnityEvent();
            send.Actions.AddListener(() => events++);
            trigger = Node<OnTriggerEnterNode>(nodes, send);
            trigger.Tag = "Player";
            Node<StartAgainNode>(nodes, trigger);
            // The node list is handed over only once the whole chain is linked.
            agent.AddComponent<EasyAIFSM>().nodes = nodes;
        });
        Animator animator = agent.GetComponent<Animator>();

        // Half of the one-second timer has passed, so the chain has not yet reached the node that
        // sets Run.
        EngineHost.Run(0.5f);
        Assert.True(timer.isRunning);
        Assert.False(animator.GetBool("Run"));
        // At 1.5 seconds in total the timer is done and the next node has set Run.
        EngineHost.Run(1f);
        Assert.True(animator.GetBool("Run"));
        Assert.True(timer.hasFinished);
        // The player stands behind the agent: out of its 90 degree view, so nothing is sent yet.
        Assert.Equal(0, events);
        // Moving to z = 10 puts the player straight ahead of the agent, which faces +z, so within
        // 0.1 seconds CanSee passes and SendEvent fires once.
        player.transform.position = new Vector3(0, 0, 10);
        EngineHost.Run(0.1f);
        Assert.Equal(1, events);
        Assert.Equal(new object[] { player }, changes);
        Assert.True(trigger.isRunning);

        // An untagged collider does not match the Player tag, so the trigger node keeps waiting.
        agent.SendMessage("OnTriggerEnter", Body("Rock", Vector3.one, "Untagged").GetComponent<Collider>(), SendMessageOptions.DontRequireReceiver);
        EngineHost.Frame();
        Assert.True(trigger.isRunning);
        agent.SendMessage("OnTriggerEnter", player.GetComponent<Collider>(), SendMessageOptions.DontRequireReceiver);
        EngineHost.Frame();
        // StartAgain went back to the node after Start: the timer counts down again.
        Assert.True(trigger.hasFinished);
        Assert.True(timer.isRunning);
        Assert.False(timer.hasFinished);
        // 1.2 seconds covers the restarted one-second timer, and the player is still in view, so
        // SendEvent fires a second time.
        EngineHost.Run(1.2f);
        Assert.Equal(2, events);
    }

    /// <summary>
    /// Wraps a delegate in the UnityEvent that the nodes' Actions fields expect.
    /// </summary>
    static UnityEngine.Events.UnityEvent Act(System.Action action)
    {
        var e = new UnityEngine.Events.UnityEvent();
        e.AddListener(() => action());
        return e;
    }

    [Fact]
    public void K4_NodesSetTheAnimatorWaitForSightSoundAndContactsThenHoldOrLoop()
    {
        var nodes = new List<Node>();
        FsmGameObject target = ScriptableObject.CreateInstance<FsmGameObject>(), heard = ScriptableObject.CreateInstance<FsmGameObject>();
        FsmBool done = ScriptableObject.CreateInstance<FsmBool>();
        var changes = new List<object>();
        // Both variables report into one list, so its order shows which node wrote first: the
        // heard player, then done = true.
        heard.m_OnVariableChange = done.m_OnVariableChange = changes.Add;
        var vars = new List<FsmVariable> { target, heard };
        int sent = 0, looped = 0, held = 0, tuned = 0;
        GameObject agent = null, player = null, watcher = null;
        AudioSource voice = null;
        CanSeeNode blind = null; CanHearNode ear = null, quiet = null; OnCollisionEnterNode bump = null; EmptyNode end = null;
        EngineHost.Build(() =>
        {
            agent = Body("Agent", Vector3.zero);
            // Gives the animator a Roar state for the trigger node to enter, which the IsName
            // check confirms.
            agent.AddComponent<Animator>().AddClip("Roar", 1f, "Roar");
            // Without gravity the agent's Rigidbody keeps it level while the test runs.
            agent.AddComponent<Rigidbody>().useGravity = false;
            var zone = agent.AddComponent<SphereCollider>();
            // A trigger sphere of radius 3: z = -2 is inside the zone and z = -4 is outside it.
            zone.isTrigger = true; zone.radius = 3;
            player = Body("Player", new Vector3(0, 0, 10), "Player");
            player.layer = LayerMask.NameToLayer("Player");
            // A trigger on the Ignore Raycast layer between them does not hide the player.
            var door = Body("Door", new Vector3(0, 0, 5));
            door.layer = LayerMask.NameToLayer("Ignore Raycast");
            door.GetComponent<Collider>().isTrigger = true;
            voice = player.AddComponent<AudioSource>();
            // 100 samples at 100 Hz make a one-second clip; looping keeps it playing for as long
            // as the test runs.
            voice.clip = AudioClip.Create("Moan", 100, 1, 100, false); voice.loop = true;
            target.SetValue(player);
            var f = Node<AnimatorSetFloatNode>(nodes, Node<StartAINode>(nodes)); f.Parameter = "Speed"; f.Value = 2.5f;
            var i = Node<AnimatorSetIntNode>(nodes, f); i.Parameter = "Mode"; i.Value = 3;
            var t = Node<AnimatorSetTriggerNode>(nodes, i); t.Parameter = "Roar";
            blind = Node<CanSeeNode>(nodes, t); blind.useInverted = true; blind.fsmVariables = vars;
            // Hearing searches the Player layer and writes what it hears to the second variable,
            // which the inverted node then listens to.
            ear = Node<CanHearNode>(nodes, blind); ear.fsmVariables = vars; ear.indexVarSelected = new[] { 1, 0 }; ear.useInternalVar = new[] { true, false };
            ear._objectLayerMask = LayerMask.NameToLayer("Player");
            bump = Node<OnCollisionEnterNode>(nodes, ear); bump.Tag = "Player";
            var off = Node<OnCollisionExitNode>(nodes, bump); off.Tag = "Player";
            var gone = Node<OnTriggerExitNode>(nodes, off); gone.Tag = "Player";
            var send = Node<SendEventNode>(nodes, gone); send.Actions = Act(() => sent++);
            // Inverted and reading slot 1, where the ear node wrote the player, this node waits as
            // long as the player can still be heard.
            quiet = Node<CanHearNode>(nodes, send); quiet.useInverted = true; quiet.targetTag = "Untagged";
            quiet.fsmVariables = vars; quiet.indexVarSelected = new[] { 1, 0 };
            // Sets done to true, so reaching the end shows up as the last entry in changes.
            end = Node<EmptyNode>(nodes, quiet); end.Actions = Act(() => done.Value = true);
            agent.AddComponent<EasyAIFSM>().nodes = nodes;

            // Start -> Send -> Timer -> WaitForFinish -> Send (which has finished): a loop.
            var loop = new List<Node>();
            var ping = Node<SendEventNode>(loop, Node<StartAINode>(loop)); ping.Actions = Act(() => looped++);
            var timer = Node<TimerNode>(loop, ping); timer.timer = 0.2f;
            // Links the wait node back to ping, closing the loop; with a 0.2 second timer the loop
            // repeats several times over the test.
            Node<WaitForFinishNode>(loop, timer).connectors[0].connections.Add(ping.connectors[0]);
            Body("Looper", new Vector3(50, 0, 0)).AddComponent<EasyAIFSM>().nodes = loop;
            // Start -> Running -> Send: never sent.  Start -> SmoothLookAt: keeps turning to the player.
            var hold = new List<Node>();
            // The Running node never lets the chain go on, so held must stay 0.
            Node<SendEventNode>(hold, Node<RunningNode>(hold, Node<StartAINode>(hold))).Actions = Act(() => held++);
            Body("Idle", new Vector3(-50, 0, 0)).AddComponent<EasyAIFSM>().nodes = hold;
            var look = new List<Node>();
            Node<SmoothLookAtNode>(look, Node<StartAINode>(look))._target = player;
            watcher = Body("Watcher", new Vector3(-60, 0, 0));
            watcher.AddComponent<EasyAIFSM>().nodes = look;
            // Start -> Can Hear with the tag "Finish" -> Send: the radio so tagged beside it is heard, not the far player in slot 0.
            var tune = new List<Node>();
            var dial = Node<CanHearNode>(tune, Node<StartAINode>(tune)); dial.targetTag = "Finish"; dial.fsmVariables = vars;
            Node<SendEventNode>(tune, dial).Actions = Act(() => tuned++);
            // The radio is one unit from the listener and playing, while the player is about 70
            // units away.
            var radio = Body("Radio", new Vector3(70, 0, 1), "Finish").AddComponent<AudioSource>();
            radio.clip = voice.clip; radio.loop = true; radio.Play();
            Body("Listener", new Vector3(70, 0, 0)).AddComponent<EasyAIFSM>().nodes = tune;
        });
        Animator animator = agent.GetComponent<Animator>();
        // Each step moves the player and runs 0.06 seconds, giving the trigger, collision and node
        // checks several frames to react.
        void Walk(float z) { player.transform.position = new Vector3(0, 0, z); EngineHost.Run(0.06f); }

        EngineHost.Run(0.2f);
        Assert.Equal(2.5f, animator.GetFloat("Speed"));
        Assert.Equal(3, animator.GetInteger("Mode"));
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Roar"));
        // The inverted sight waits while the player is in view, and passes once he is behind.
        Assert.True(blind.isRunning);
        // At z = -4 the player is behind the agent, out of view, and outside the radius 3 zone.
        Walk(-4);
        Assert.True(blind.hasFinished && ear.isRunning);
        EngineHost.Run(0.2f);
        // The player's source is not playing yet, so the ear node writes nothing.
        Assert.Empty(changes);
        voice.Play();
        EngineHost.Run(0.06f);
        Assert.Equal(new object[] { player }, changes);
        // Into the agent's trigger zone (nothing yet), against its body, off it, out of the zone.
        Walk(-2);
        Assert.True(bump.isRunning);
        // At z = -0.95 the player's front face at -0.45 overlaps the agent's back face at -0.5 by
        // 0.05, so the collision enters.
        Walk(-0.95f);
        Assert.True(bump.hasFinished);
        // Back at z = -2 the boxes separate and the exit node passes, but the player is still in
        // the zone, so nothing is sent.
        Walk(-2);
        Assert.Equal(0, sent);
        Walk(-4);
        Assert.Equal(1, sent);
        // Still heard (in range, playing): held; walked out of hearing range: passes to Empty.
        EngineHost.Run(0.2f);
        Assert.True(quiet.isRunning);
        Walk(-20);
        Assert.Equal(new object[] { player, true }, changes);
        Assert.True(end.isRunning);
        EngineHost.Run(0.5f);
        // At least three rather than an exact count, because the loop's passes depend on how
        // frames fall across the elapsed time.
        Assert.True(looped >= 3, "looped " + looped);
        // Held stays 0 behind the Running node; the listener heard the tagged radio exactly once.
        Assert.Equal((0, 1), (held, tuned));
        Assert.InRange(Vector3.Angle(watcher.transform.forward, player.transform.position - watcher.transform.position), 0f, 3f);
    }

    [Fact]
    public void SetDestination_WalksToTargetAndReportsArrival()
    {
        SetDestination walker = null;
        GameObject goal = null;
        EngineHost.Build(() =>
        {
            goal = new GameObject("Goal");
            goal.transform.position = new Vector3(10, 0, 0);
            var go = new GameObject("Walker");
            go.AddComponent<NavMeshAgent>();
            walker = go.AddComponent<SetDestination>();
            walker.AgentSpeed = 5f;
        });
        // Target and state are set after the build, so the scene and the walker's fsm already
        // exist when it is sent off.
        walker.target = goal;
        walker.fsm.ChangeState(SetDestination.States.goDestination);
        EngineHost.Run(1f);
        Assert.Equal(SetDestination.States.goDestination, walker.fsm.State);
        // At speed 5 for one second the walker is near x = 5, hence the 4 to 6 range.
        Assert.InRange(walker.transform.position.x, 4f, 6f);
        EngineHost.Run(1f);
        // It stops on arrival, 1.5 units short of the goal, and stays there.
        Assert.Equal(SetDestination.States.ArrivedEvent, walker.fsm.State);
        Assert.InRange(walker.transform.position.x, 8.4f, 8.6f);
        EngineHost.Run(1f);
        Assert.InRange(walker.transform.position.x, 8.4f, 8.6f);
        // Sent on again after the target moved, it follows.
        goal.transform.position = new Vector3(20, 0, 0);
        walker.fsm.ChangeState(SetDestination.States.goDestination);
        // From about x = 8.5 to a stop near 18.5 is about 10 units, two seconds at speed 5; three
        // seconds leaves margin.
        EngineHost.Run(3f);
        Assert.Equal(SetDestination.States.ArrivedEvent, walker.fsm.State);
        Assert.InRange(walker.transform.position.x, 18f, 20f);
    }

    /// <summary>
    /// The kinematic Rigidbody keeps physics from pushing actors around. Both blood arrays share
    /// one empty array, so no blood objects are available to spawn.
    /// </summary>
    static PUNHealth Actor(string name, Vector3 position, string layer = "Default")
    {
        GameObject go = new GameObject(name);
        go.transform.position = position;
        go.layer = LayerMask.NameToLayer(layer);
        go.AddComponent<CapsuleCollider>();
        go.AddComponent<Rigidbody>().isKinematic = true;
        go.AddComponent<Animator>();
        PUNHealth health = go.AddComponent<PUNHealth>();
        health.Bloods = health.SmallBloods = new GameObject[0];
        return health;
    }

    /// <summary>
    /// Snipers get no NavMeshAgent or SetDestination and so never move; every other role walks at
    /// speed 4.
    /// </summary>
    static ZombieWarTrailer Trailer(PUNHealth actor, ZombieWarTrailer.Takes take, ZombieWarTrailer.Actors role, params PUNHealth[] targets)
    {
        GameObject go = actor.gameObject;
        if (role != ZombieWarTrailer.Actors.Sniper)
        {
            go.AddComponent<NavMeshAgent>();
            go.AddComponent<SetDestination>().AgentSpeed = 4f;
        }
        ZombieWarTrailer trailer = go.AddComponent<ZombieWarTrailer>();
        trailer.Take = take;
        trailer.Actor = role;
        trailer.AttackInterval = 0.5f;
        trailer.Targets = System.Array.ConvertAll(targets, t => t.gameObject);
        // A mask holding only the Zombie layer's bit.
        trailer.TargetMask = 1 << LayerMask.NameToLayer("Zombie");
        trailer.ShootBase = new GameObject("ShootBase").transform;
        trailer.ShootBase.SetParent(go.transform, false);
        // The shoot base sits half a unit up and 0.6 in front of the actor, and moves with it as a
        // child.
        trailer.ShootBase.localPosition = new Vector3(0, 0.5f, 0.6f);
        trailer.MuzzleFlashes = new GameObject[3];
        for (int i = 0; i < 3; i++)
        {
            trailer.MuzzleFlashes[i] = new GameObject("Flash");
            trailer.MuzzleFlashes[i].SetActive(false);
        }
        return trailer;
    }

    [Fact]
    public void K5_TrailerActorsFindPursueAndHitTheirTargets()
    {
        PUNHealth survivor = null, zombie = null, far = null, near = null, survivor2 = null, eater = null, dead = null, bait = null, prey = null, turner = null;
        UnityEngine.UI.Slider bar = null;
        EngineHost.Build(() =>
        {
            bar = new GameObject("health bar").AddComponent<UnityEngine.UI.Slider>();
            survivor = Actor("Survivor", Vector3.zero);
            zombie = Actor("Zombie", new Vector3(0, 0, 12), "Zombie");
            far = Actor("FarZombie", new Vector3(40, 0, 40), "Zombie");
            near = Actor("NearZombie", new Vector3(30, 0, 0), "Zombie");
            // The zombie is 12 units away and the far zombie about 56.6, so the survivor should
            // choose the zombie.
            Trailer(survivor, ZombieWarTrailer.Takes.Take1, ZombieWarTrailer.Actors.SurvivorBeenAttacked, far, zombie);
            Trailer(zombie, ZombieWarTrailer.Takes.Take1, ZombieWarTrailer.Actors.Zombie, survivor).Damage = 5f;
            // A 0.4 second attack clip whose event at 0.2 seconds calls SendDamageToPlayer, so the
            // zombie's bite lands through the clip.
            zombie.GetComponent<Animator>().AddClip("Attack1", 0.4f, "Attack1", (0.2f, "SendDamageToPlayer"));
            // From x = 20 the near zombie is 10 away and the far one about 44.7, so the sniper
            // should choose the near one.
            Trailer(Actor("Sniper", new Vector3(20, 0, 0)), ZombieWarTrailer.Takes.Take1, ZombieWarTrailer.Actors.Sniper, far, near);
            eater = Actor("Eater", new Vector3(-20, 0, 0));
            Trailer(eater, ZombieWarTrailer.Takes.Take1, ZombieWarTrailer.Actors.ZombieEating);
            dead = Actor("Dead", new Vector3(-30, 0, 0));
            dead.GetComponent<Animator>().AddClip("Dead", 1f, "Dead");
            Trailer(dead, ZombieWarTrailer.Takes.Take1, ZombieWarTrailer.Actors.DeadAgent);
            survivor2 = Actor("Survivor2", new Vector3(-40, 0, 0));
            new GameObject("bar 2").AddComponent<UnityEngine.UI.Slider>();
            // The second survivor is linked to the slider by name; the first survivor's health is
            // checked against the slider named "health bar".
            Trailer(survivor2, ZombieWarTrailer.Takes.Take2, ZombieWarTrailer.Actors.SurvivorBeenAttacked, zombie).HealthBarName = "bar 2";
            (bait, prey, turner) = (Actor("Bait", new Vector3(60, 0, 1)), Actor("Prey", new Vector3(60, 0, -10)), Actor("Turner", new Vector3(60, 0, 0)));
            Trailer(turner, ZombieWarTrailer.Takes.Take1, ZombieWarTrailer.Actors.Zombie, bait, prey);
        });

        EngineHost.Run(0.5f);
        Assert.True(eater.GetComponent<Animator>().GetBool("Eat"));
        Assert.True(dead.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Dead"));
        // Survivor and zombie run at each other; the Take2 survivor stays put.
        Assert.True(survivor.GetComponent<Animator>().GetBool("Run"));
        Assert.True(survivor.transform.position.z > 1f && zombie.transform.position.z < 11f);
        Assert.Equal(new Vector3(-40, 0, 0), survivor2.transform.position);
        Assert.Equal(zombie.gameObject, survivor2.GetComponent<ZombieWarTrailer>().target);

        EngineHost.Run(4f);
        // The closer targets were chosen, reached, faced and hit: shots by the survivor and the
        // sniper, the zombie's bite through its attack clip's event.
        Assert.InRange(Vector3.Distance(survivor.transform.position, zombie.transform.position), 0f, 1.6f);
        Assert.True(zombie.currentHealth < 100f);
        Assert.True(near.currentHealth < 100f);
        // Every actor starts at 100 health, so an unchanged value shows the far zombie was never
        // shot.
        Assert.Equal(100f, far.currentHealth);
        Assert.True(survivor.currentHealth < 100f);
        // The survivor's 3D bar shows its health.
        Assert.InRange(bar.value, survivor.currentHealth / 100f - 0.001f, 0.99f);
        // A zombie that faced its first target runs to the next one, behind it, and arrives still facing it.
        bait.TakeDamage(1000, Vector3.zero, Vector3.zero, true, 0);
        EngineHost.Run(0.1f);
        while (turner.GetComponent<SetDestination>().fsm.State != SetDestination.States.ArrivedEvent) EngineHost.Frame();
        EngineHost.Run(0.06f);
        // Turner must face the prey within 5 degrees on arrival.
        Assert.InRange(Vector3.Angle(turner.transform.forward, prey.transform.position - turner.transform.position), 0f, 5f);
    }
}
