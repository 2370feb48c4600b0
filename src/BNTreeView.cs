/*
 * Copies the tree view into plain arrays that XmlSerializer can write, and rebuilds a tree from
 * them. TreeViewData holds the top-level groups, while TreeNodeData recurses through children and
 * keeps each node's text and Tag.
 */
using System.Windows.Forms;

namespace BNClassify
{
    // // TreeView node data for serialisation
    public class TreeNodeData
    {
        public string text;
        /// <summary>
        /// Tag is typed object, so it serialises only when its runtime type is among the extra
        /// types BNStore declares.
        /// </summary>
        public object tag;
        public TreeNodeData[] nodes;

        public TreeNodeData() {}

        public TreeNodeData(TreeNode node)
        {
            text = node.Text;
            tag = node.Tag;
            // Leaf nodes keep nodes null rather than an empty array, and ToTreeNode accepts
            // either.
            if (node.Nodes.Count == 0) return;
            nodes = new TreeNodeData[node.Nodes.Count];
            for (int i=0; i<node.Nodes.Count; i++)
                nodes[i] = new TreeNodeData(node.Nodes[i]);
        }

        public TreeNode ToTreeNode(string parent)
        {
            // The image index comes from the parent's text: children of Background, Classification
            // or Observation get 1, children of Mediator get 2, and top-level nodes, built with an
            // empty parent, get 0.
            int img = 0;
            if (parent == "Background" || parent == "Classification" || parent == "Observation") img = 1;
            else if (parent == "Mediator") img = 2;
            TreeNode node = new TreeNode(text, img, img);
            node.Tag = tag;
            if (nodes == null || nodes.Length == 0) return node;
            for (int i=0; i<nodes.Length; i++)
                node.Nodes.Add(nodes[i].ToTreeNode(text));
            return node;
        }
    }

    public class TreeViewData
    {
        public TreeNodeData[] nodes;

        public TreeViewData() { }

        public TreeViewData( TreeView treeview )
        {
            if( treeview.Nodes.Count == 0 ) return;
            nodes = new TreeNodeData[treeview.Nodes.Count];
            for (int i = 0; i < treeview.Nodes.Count; i++)
                nodes[i] = new TreeNodeData( treeview.Nodes[i] );
        }

        public void PopulateTree( TreeView treeview )
        {
            // An empty or missing saved tree leaves the view unchanged rather than clearing it.
            if( nodes == null || nodes.Length == 0 ) return;
            treeview.Nodes.Clear();
            for (int i = 0; i < nodes.Length; i++)
                treeview.Nodes.Add(nodes[i].ToTreeNode(""));
        }
    }
}
