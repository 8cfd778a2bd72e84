// Tests of the project's own classes (issue 4): the AI node graph (K4), the trailer actors (K5),
// SetDestination and the crafting selection rule, each run through the engine stand-in's frames.
using System.Collections.Generic;
using System.IO;
using DordeVo;
using UnityEngine;
using Xunit;

public class OwnClassesTests
{
    public OwnClassesTests()
    {
        EngineHost.Reset();
        PlayerPrefs.FilePath = Path.Combine(Path.GetTempPath(), "own-" + System.Guid.NewGuid() + ".json");
        GameData.Networked = false;
    }

    static T Node<T>(List<Node> nodes, Node from = null) where T : Node
    {
        T node = ScriptableObject.CreateInstance<T>();
        nodes.Add(node);
        if (from != null)
            from.connectors[0].connections.Add(node.connectors[0]);
        return node;
    }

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
            see.fsmVariables = vars; see.indexVarSelected = new[] { 0, 1 }; see.useInternalVar = new[] { false, true };
            var send = Node<SendEventNode>(nodes, see);
            send.Actions = new UnityEngine.Events.UnityEvent();
            send.Actions.AddListener(() => events++);
            trigger = Node<OnTriggerEnterNode>(nodes, send);
            trigger.Tag = "Player";
            Node<StartAgainNode>(nodes, trigger);
            agent.AddComponent<EasyAIFSM>().nodes = nodes;
        });
        Animator animator = agent.GetComponent<Animator>();

        EngineHost.Run(0.5f);
        Assert.True(timer.isRunning);
        Assert.False(animator.GetBool("Run"));
        EngineHost.Run(1f);
        Assert.True(animator.GetBool("Run"));
        Assert.True(timer.hasFinished);
        // The player stands behind the agent: out of its 90 degree view, so nothing is sent yet.
        Assert.Equal(0, events);
        player.transform.position = new Vector3(0, 0, 10);
        EngineHost.Run(0.1f);
        Assert.Equal(1, events);
        Assert.Equal(new object[] { player }, changes);
        Assert.True(trigger.isRunning);

        agent.SendMessage("OnTriggerEnter", Body("Rock", Vector3.one, "Untagged").GetComponent<Collider>(), SendMessageOptions.DontRequireReceiver);
        EngineHost.Frame();
        Assert.True(trigger.isRunning);
        agent.SendMessage("OnTriggerEnter", player.GetComponent<Collider>(), SendMessageOptions.DontRequireReceiver);
        EngineHost.Frame();
        // StartAgain went back to the node after Start: the timer counts down again.
        Assert.True(trigger.hasFinished);
        Assert.True(timer.isRunning);
        Assert.False(timer.hasFinished);
        EngineHost.Run(1.2f);
        Assert.Equal(2, events);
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
        walker.target = goal;
        walker.fsm.ChangeState(SetDestination.States.goDestination);
        EngineHost.Run(1f);
        Assert.Equal(SetDestination.States.goDestination, walker.fsm.State);
        Assert.InRange(walker.transform.position.x, 4f, 6f);
        EngineHost.Run(1.5f);
        Assert.Equal(SetDestination.States.ArrivedEvent, walker.fsm.State);
        float x = walker.transform.position.x;
        Assert.InRange(x, 10f - walker.arrivedDistance - 0.2f, 10f);
        EngineHost.Run(1f);
        Assert.Equal(x, walker.transform.position.x);
        // Sent on again after the target moved, it follows.
        goal.transform.position = new Vector3(20, 0, 0);
        walker.fsm.ChangeState(SetDestination.States.goDestination);
        EngineHost.Run(3f);
        Assert.Equal(SetDestination.States.ArrivedEvent, walker.fsm.State);
        Assert.InRange(walker.transform.position.x, 18f, 20f);
    }
}
