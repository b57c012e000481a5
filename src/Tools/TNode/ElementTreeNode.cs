/*
 * Holds trees of connected model elements by id: ElementTreeNode keeps one element per node,
 * ElementsTreeNode keeps an unbranched run of ids per node, with each branch at a fork as a child.
 * Both keep a parent link and a list of children.
 */
using System.Collections.Generic;

namespace FENBEVO.IDBAlgorithm.Tools.TNode
{
    /// <summary>
    /// 元素树节点：一个元素（Id）及其相连的子元素
    /// </summary>
    public class ElementTreeNode
    {
        public long Current { get; set; }

        public ElementTreeNode Parent { get; set; }

        public List<ElementTreeNode> Nodes { get; } = new List<ElementTreeNode>();
    }

    /// <summary>
    /// 元素串树节点：一串首尾相连、不分叉的元素，分叉处的各支为子节点
    /// </summary>
    public class ElementsTreeNode
    {
        public List<long> Current { get; set; }

        public ElementsTreeNode Parent { get; set; }

        public List<ElementsTreeNode> Nodes { get; } = new List<ElementsTreeNode>();

        /// <summary>
        /// 调用方附加的数据
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        /// Only appends to Nodes and leaves child.Parent untouched, so a caller that needs the
        /// upward link sets Parent itself.
        /// </summary>
        public void AddChild(ElementsTreeNode child)
        {
            Nodes.Add(child);
        }

        /// <summary>
        /// This node and all nodes below it, each parent before its children.
        /// </summary>
        public IEnumerable<ElementsTreeNode> GetAllNodes()
        {
            // Walks depth first in pre-order through nested iterators. A node reachable from its
            // own children would recurse without end.
            yield return this;
            foreach (var node in Nodes)
            {
                foreach (var child in node.GetAllNodes())
                {
                    yield return child;
                }
            }
        }
    }
}
