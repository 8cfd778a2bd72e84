using System;

namespace DordeVo
{
    /// <summary>
    /// Marks a node class for the graph editor with its menu path and the editor's flag for it.
    /// Running a graph reads neither.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class NodeAttribute : Attribute
    {
        public NodeAttribute(string path, bool editorFlag)
        {
        }
    }
}
