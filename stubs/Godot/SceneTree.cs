// Stand-in for the Godot engine's C# API: the SceneTree and its frame loop, with a single-thread
// SynchronizationContext as Godot's (every await resumes on the main thread), and the console that
// stands in for the mouse and keyboard: one command a line on stdin.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;

namespace Godot
{
    public class SceneTree
    {
        public static SceneTree Current { get; private set; }

        public Node Root { get; } = new Node { Name = "root" };
        public MultiplayerApi Multiplayer { get; } = new MultiplayerApi();

        private readonly MainThreadContext context = new MainThreadContext();
        private readonly List<Node> queuedForFree = new List<Node>();
        private readonly ConcurrentQueue<string> commands = new ConcurrentQueue<string>();
        private DateTime waitUntil = DateTime.MinValue;
        private bool quit;

        public SceneTree(string[] cmdlineArgs)
        {
            Current = this;
            OS.cmdlineArgs = cmdlineArgs;
            Root.insideTree = true;
            Multiplayer.root = Root;
            SynchronizationContext.SetSynchronizationContext(context);
        }

        internal void QueueFree(Node node) => queuedForFree.Add(node);

        /// <summary>
        /// delta is 1/60 whatever time has passed, where Godot passes the real time since the last
        /// frame.
        /// </summary>
        public void Frame(double delta = 1 / 60.0)
        {
            SynchronizationContext.SetSynchronizationContext(context);
            context.RunPending();
            Guard(Multiplayer.Poll);
            if (!quit && DateTime.Now >= waitUntil && commands.TryDequeue(out var command))   // one typed line a frame
            {
                try { Execute(command); }
                catch (Exception e) { GD.PrintErr(command + ": " + e.Message); }
            }
            foreach (var node in Root.Walk().Where(n => n.processing)) Guard(() => node._Process(delta));
            // A freed node is only detached and stays usable, while Godot frees it after the
            // frame.
            foreach (var node in queuedForFree.ToArray()) node.GetParent()?.RemoveChild(node);
            queuedForFree.Clear();
        }

        // Runs frames until the condition holds or the time runs out; tells which.
        public bool RunUntil(Func<bool> condition, double seconds)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end) return false;
                Frame();
                Thread.Sleep(5);
            }
            return true;
        }

        // The main loop: reads console commands from stdin until the end of input, frames until quit.
        public void Run()
        {
            new Thread(() =>
            {
                for (string line; (line = Console.In.ReadLine()) != null;) commands.Enqueue(line);
            }) { IsBackground = true }.Start();
            while (!quit)
            {
                Frame();
                Thread.Sleep(10);
            }
        }

        public void Command(string line) => commands.Enqueue(line);

        private static void Guard(Action action)
        {
            try { action(); }
            catch (Exception e) { GD.PrintErr(e.ToString()); }
        }

        private void Execute(string line)
        {
            // Quoted text stays one argument: set A.b "x y" gives ["set", "A.b", "x y"].
            var args = Regex.Matches(line, "\"([^\"]*)\"|(\\S+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Value).ToList();
            if (args.Count == 0) return;
            switch (args[0])
            {
                case "quit": quit = true; break;
                case "wait": waitUntil = DateTime.Now.AddSeconds(double.Parse(args[1], CultureInfo.InvariantCulture)); break;
                case "click":
                    var click = new InputEventMouseButton
                    {
                        Pressed = true,
                        Position = new Vector2(float.Parse(args[1], CultureInfo.InvariantCulture), float.Parse(args[2], CultureInfo.InvariantCulture)),
                        ButtonIndex = args.Count > 3 && args[3] == "right" ? MouseButton.Right : MouseButton.Left,
                    };
                    // Every node gets the click, last in tree order first, with nothing to mark it
                    // handled and stop it as Godot's Viewport.SetInputAsHandled does.
                    foreach (var node in Root.Walk().Reverse().ToArray()) node._UnhandledInput(click);
                    break;
                case "get":
                    var (owner, member) = Resolve(args[1]);
                    Console.Out.WriteLine(args[1] + " = " + Show(Value(owner, member)));
                    break;
                case "set":
                    (owner, member) = Resolve(args[1]);
                    if (member is PropertyInfo property) property.SetValue(owner, ConvertTo(args[2], property.PropertyType));
                    else ((FieldInfo)member).SetValue(owner, ConvertTo(args[2], ((FieldInfo)member).FieldType));
                    break;
                case "press":
                    (owner, member) = Resolve(args[1]);
                    ((Button)Value(owner, member)).EmitPressed();
                    break;
                case "call":
                    int dot = args[1].LastIndexOf('.');
                    object target = dot < 0 ? null : Target(args[1].Substring(0, dot));
                    string name = args[1].Substring(dot + 1);
                    // Takes the first method of that name whose required parameters fit the given
                    // count: call Foo.Bar 1 picks Bar(int a, int b = 0), with b from its default.
                    var method = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        .First(m => m.Name == name && m.GetParameters().Count(p => !p.IsOptional) <= args.Count - 2 && m.GetParameters().Length >= args.Count - 2);
                    var parameters = method.GetParameters();
                    var values = parameters.Select((p, i) => i + 2 < args.Count ? ConvertTo(args[i + 2], p.ParameterType) : p.DefaultValue).ToArray();
                    object result = null;
                    try { result = method.Invoke(target, values); }
                    catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
                    if (method.ReturnType != typeof(void) && result is not System.Threading.Tasks.Task)
                        Console.Out.WriteLine(args[1] + " -> " + Show(result));
                    break;
                default: GD.PrintErr("Unknown command: " + line); break;
            }
        }

        private static string Show(object value) => value switch
        {
            null => "null",
            System.Collections.IEnumerable list and not string => "[" + string.Join(", ", list.Cast<object>().Select(Show)) + "]",
            _ => value.ToString(),
        };

        // "Class" or "Class[i]": the (i-th) node of that class in tree order, then members on it.
        private object Target(string path)
        {
            var parts = path.Split('.');
            var m = Regex.Match(parts[0], @"^(\w+)(?:\[(\d+)\])?$");
            // "ScrollItem[1].Name" picks the second ScrollItem node in tree order, then reads its
            // Name; with no index the first is used.
            object current = Root.Walk().Where(n => n.GetType().Name == m.Groups[1].Value)
                .ElementAtOrDefault(m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : 0)
                ?? throw new ArgumentException("No node " + parts[0]);
            foreach (var part in parts.Skip(1)) current = Value(current, Member(current, part));
            return current;
        }

        private (object, MemberInfo) Resolve(string path)
        {
            int dot = path.LastIndexOf('.');
            var owner = Target(path.Substring(0, dot));
            return (owner, Member(owner, path.Substring(dot + 1)));
        }

        private static MemberInfo Member(object owner, string name)
        {
            for (var type = owner.GetType(); type != null; type = type.BaseType)
            {
                var member = type.GetMember(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(mi => mi is FieldInfo || mi is PropertyInfo);
                if (member != null) return member;
            }
            throw new ArgumentException("No member " + name + " on " + owner.GetType().Name);
        }

        private static object Value(object owner, MemberInfo member) =>
            member is PropertyInfo p ? p.GetValue(owner) : ((FieldInfo)member).GetValue(owner);

        private static object ConvertTo(string text, Type type)
        {
            if (type == typeof(string)) return text;
            if (type == typeof(Vector2I) || type == typeof(Vector2))
            {
                var xy = text.Split(',').Select(t => float.Parse(t, CultureInfo.InvariantCulture)).ToArray();
                return type == typeof(Vector2I) ? new Vector2I((int)xy[0], (int)xy[1]) : new Vector2(xy[0], xy[1]);
            }
            if (type.IsEnum) return Enum.Parse(type, text, true);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        private class MainThreadContext : SynchronizationContext
        {
            private readonly ConcurrentQueue<(SendOrPostCallback, object)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));

            public void RunPending()
            {
                // Only callbacks already queued when the loop starts run; ones posted meanwhile
                // wait for the next frame.
                for (int n = queue.Count; n > 0 && queue.TryDequeue(out var item); n--)
                    Guard(() => item.Item1(item.Item2));
            }
        }
    }
}
