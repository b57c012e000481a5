using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using FENBEVO.IDBAlgorithm.Tools.TNode;
using Xunit;

namespace FENBEVO.IDBAlgorithm.Tests
{
    public class InternalTests
    {
        private enum Sample
        {
            [Description("疏散门")]
            Described,
            Plain,
        }

        [Fact]
        public void ToDescriptionGivesTheDescriptionTextElseTheName()
        {
            Assert.Equal("疏散门", Sample.Described.ToDescription());
            Assert.Equal("Plain", Sample.Plain.ToDescription());
        }

        [Fact]
        public void AllNodesOfAnElementsTreeComeParentFirst()
        {
            var root = new ElementsTreeNode { Current = new List<long> { 1, 2 } };
            var left = new ElementsTreeNode { Current = new List<long> { 3 }, Parent = root };
            var right = new ElementsTreeNode { Current = new List<long> { 4, 5 }, Parent = root };
            var leaf = new ElementsTreeNode { Current = new List<long> { 6 }, Parent = left };
            root.AddChild(left);
            root.AddChild(right);
            left.AddChild(leaf);

            Assert.Equal(new long[] { 1, 2, 3, 6, 4, 5 }, root.GetAllNodes().SelectMany(x => x.Current));
        }
    }
}
