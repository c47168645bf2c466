// Stand-in for the Godot engine's C# API (namespace Godot): the node tree. Only what the game's
// scripts and host/ use, behaving as Godot does for them.
using System.Collections.Generic;

namespace Godot
{
    public class GodotObject
    {
    }

    public class Node : GodotObject
    {
        private Node parent;
        private readonly List<Node> children = new List<Node>();
        private bool readyDone;
        internal bool insideTree;
        internal bool processing = true;
        internal bool processingInput = true;

        public string Name { get; set; }

        public Node()
        {
            Name = GetType().Name;
        }

        public virtual void _Ready() { }
        public virtual void _Process(double delta) { }
        public virtual void _UnhandledInput(InputEvent @event) { }

        public bool IsInsideTree() => insideTree;
        public Node GetParent() => parent;
        public MultiplayerApi Multiplayer => SceneTree.Current.Multiplayer;

        public void AddChild(Node node)
        {
            // Unlike Godot, a node that already has a parent is not refused and a duplicate name
            // is not made unique, so GetNode finds the first child with that name.
            node.parent = this;
            children.Add(node);
            if (insideTree) node.EnterTree();
        }

        public void RemoveChild(Node node)
        {
            children.Remove(node);
            node.parent = null;
            node.ExitTree();
        }

        // Children get _Ready before their parent, and each node only once.
        private void EnterTree()
        {
            insideTree = true;
            foreach (var child in children.ToArray()) child.EnterTree();
            if (!readyDone)
            {
                readyDone = true;
                _Ready();
            }
        }

        private void ExitTree()
        {
            insideTree = false;
            foreach (var child in children) child.ExitTree();
        }

        public Collections.Array<Node> GetChildren() => new Collections.Array<Node>(children);
        public int GetChildCount() => children.Count;
        public int GetIndex() => parent == null ? -1 : parent.children.IndexOf(this);

        public void MoveChild(Node childNode, int toIndex)
        {
            children.Remove(childNode);
            // A negative index is not counted from the end as in Godot; here it throws.
            children.Insert(System.Math.Min(toIndex, children.Count), childNode);
        }

        public Node GetNode(string path)
        {
            Node node = this;
            if (path.StartsWith("/"))
            {
                node = SceneTree.Current.Root;
                path = path.Substring(("/" + node.Name).Length);
            }
            foreach (var part in path.Split('/', System.StringSplitOptions.RemoveEmptyEntries))
            {
                node = part == ".." ? node?.parent : part == "." ? node : node?.children.Find(c => c.Name == part);
            }
            if (node == null) GD.PrintErr("Node not found: \"" + path + "\" (relative to \"" + GetPath() + "\").");
            return node;
        }

        public T GetNode<T>(string path) where T : class => (T)(object)GetNode(path);

        public string GetPath() => parent == null ? "/" + Name : parent.GetPath() + "/" + Name;

        public void QueueFree() => SceneTree.Current.QueueFree(this);

        public void SetProcess(bool enable) => processing = enable;
        public void SetProcessInput(bool enable) => processingInput = enable;

        public Error RpcId(long peerId, string method, params object[] args) =>
            Multiplayer.Rpc(this, peerId, method, args ?? new object[] { null });

        // This node and its descendants in tree order.
        internal IEnumerable<Node> Walk()
        {
            yield return this;
            foreach (var child in children.ToArray())
                foreach (var node in child.Walk()) yield return node;
        }
    }
}
