/*
 * Has no members; StartAgainNode finds it and restarts from its first connection.
 */
using UnityEngine;

namespace DordeVo
{
    [Node("Start", false)]
    public class StartAINode : Node
    {

    }
}
