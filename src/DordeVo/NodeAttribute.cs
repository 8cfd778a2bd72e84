using System;

namespace DordeVo
{
    /// <summary>
    /// Marks a node class for the graph editor: its menu path, and whether other nodes can lead
    /// into it. Running a graph does not read it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class NodeAttribute : Attribute
    {
        public readonly string path;
        public readonly bool hasInput;

        public NodeAttribute(string path, bool hasInput)
        {
            this.path = path;
            this.hasInput = hasInput;
        }
    }
}
