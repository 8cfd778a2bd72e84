namespace DordeVo
{
    /// <summary>
    /// What a node reports on update: Success moves the graph on, Running keeps it on the node.
    /// </summary>
    public enum Task { Success, Running }
}
