// Консольный хост заглушки AutoCAD: загружает плагин, регистрирует его команды и играет роль командной строки.
// Ответы на запросы читаются из того же ввода: точка "x,y" или "x,y,z", число, ключевое слово,
// пустая строка (Enter) и слово esc (клавиша Esc).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using CoreApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace AcadHost
{
    public static class Host
    {
        public const string EscapeWord = "esc";
        public static TextReader In { get; set; } = Console.In;
        private static LineWriter output = new LineWriter(Console.Out);
        public static TextWriter Out { get => output; set => output = new LineWriter(value); }

        private static readonly Dictionary<string, MethodInfo> commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();
        private static readonly Queue<string> pending = new Queue<string>();
        private static readonly List<string> deferred = new List<string>();
        private static bool ended;

        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length < 1) { Out.WriteLine("usage: mono acad.exe <MiteDor.dll> [<drawing.dwg>]"); return 2; }
            Load(Assembly.LoadFrom(Path.GetFullPath(args[0])));
            NewDrawing(args.Length > 1 ? args[1] : null);
            Out.WriteLine(commands.Count + " commands loaded from " + Path.GetFileName(args[0]) + "; type QUIT to end, " + EscapeWord + " for Esc.");
            Run();
            return 0;
        }

        // Регистрирует [CommandMethod] открытых классов; при совпадении имён побеждает класс из [assembly: CommandClass]
        public static void Load(Assembly plugin)
        {
            var preferred = plugin.GetCustomAttributes<CommandClassAttribute>().Select(a => a.Type).ToList();
            Type[] types;
            try { types = plugin.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            foreach (Type t in types.Where(t => t.IsPublic && t.IsClass))
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    var a = m.GetCustomAttribute<CommandMethodAttribute>();
                    if (a != null && (!commands.ContainsKey(a.GlobalName) || preferred.Contains(t)))
                        commands[a.GlobalName] = m;
                }
        }

        // Новый пустой чертёж; имя файла чертежа делает его сохранённым (DWGTITLED, DWGPREFIX)
        public static Document NewDrawing(string fileName)
        {
            instances.Clear();
            pending.Clear();
            ended = false;
            var doc = new Document(fileName ?? "Drawing1.dwg");
            CoreApp.DocumentManager.MdiActiveDocument = doc;
            string dir = fileName == null ? "" : Path.GetDirectoryName(Path.GetFullPath(fileName)) + Path.DirectorySeparatorChar;
            CoreApp.SetSystemVariable("DWGTITLED", fileName == null ? 0 : 1);
            CoreApp.SetSystemVariable("DWGPREFIX", dir);
            return doc;
        }

        public static void Queue(string text)
        {
            string[] parts = text.Replace('\n', ' ').Split(' ');
            deferred.AddRange(parts.Take(parts.Length - 1));
        }

        // Ответ на запрос: сначала отложенный ввод, затем входной поток; null — Esc или конец ввода
        public static string Read(string prompt)
        {
            if (!output.AtLineStart) Out.WriteLine();
            Out.Write((prompt ?? "").TrimStart('\n'));
            string a;
            if (pending.Count > 0) { a = pending.Dequeue(); Out.WriteLine(a); }
            else
            {
                a = In.ReadLine();
                if (a == null) { ended = true; Out.WriteLine(); return null; }
                if (Console.IsInputRedirected || In != Console.In) Out.WriteLine(a);
            }
            a = a.Trim();
            return a.Equals(EscapeWord, StringComparison.OrdinalIgnoreCase) ? null : a;
        }

        public static Point3d? ParsePoint(string text)
        {
            var v = text.Split(',').Select(s => double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : double.NaN).ToArray();
            if (v.Length < 2 || v.Length > 3 || v.Any(double.IsNaN)) return null;
            return new Point3d(v[0], v[1], v.Length == 3 ? v[2] : 0);
        }

        // Командная строка до QUIT или конца ввода
        public static void Run()
        {
            ended = false;
            while (!ended)
            {
                string line = Read("\nCommand: ");
                if (line == null || line.Length == 0) continue;
                if (!Execute(line)) break;
            }
        }

        // Выполняет одну команду; false — после QUIT
        public static bool Execute(string line)
        {
            string name = line.TrimStart('_', '.', '-', '\'');
            try
            {
                if (commands.TryGetValue(name, out MethodInfo m)) Invoke(m);
                else if (!BuiltIn(name.ToUpperInvariant())) return false;
            }
            catch (TargetInvocationException e) { Out.WriteLine("\nUnhandled exception: " + e.InnerException); }
            pending.Clear();
            foreach (string s in deferred) pending.Enqueue(s);
            deferred.Clear();
            return true;
        }

        private static void Invoke(MethodInfo m)
        {
            object target = null;
            if (!m.IsStatic && !instances.TryGetValue(m.DeclaringType, out target))
                instances[m.DeclaringType] = target = Activator.CreateInstance(m.DeclaringType);
            m.Invoke(target, null);
        }

        private static Document Doc => CoreApp.DocumentManager.MdiActiveDocument;

        private static bool BuiltIn(string name)
        {
            switch (name)
            {
                case "QUIT": case "EXIT": CoreApp.Quit(); ended = true; return false;
                // Does nothing in this stub; AutoCAD's REGEN recomputes the drawing's display.
                case "REGEN": break;
                // Only the All and Extents keywords are accepted here, and both fit the view to
                // the model space extents; a window corner, a scale factor, Enter or the other
                // listed options leave the view unchanged, unlike AutoCAD, which handles them all.
                case "ZOOM": Zoom(); break;
                case "LIST": foreach (Entity e in Doc.Database.ModelSpace.Live) List(e, ""); break;
                case "GRIP": Grip(); break;
                default:
                    if (CoreApp.IsVariable(name)) Variable(name);
                    else Out.WriteLine("Unknown command \"" + name + "\".  Press F1 for help.");
                    break;
            }
            return true;
        }

        private static void Variable(string name)
        {
            object value = CoreApp.GetSystemVariable(name);
            if (name == "VIEWCTR" || name == "VIEWSIZE") { Out.WriteLine(name + " = " + value + " (read only)"); return; }
            string a = Read("Enter new value for " + name + " <" + value + ">: ");
            if (!string.IsNullOrEmpty(a)) CoreApp.SetSystemVariable(name, a);
        }

        private static void Zoom()
        {
            var o = new PromptPointOptions("Specify corner of window, enter a scale factor (nX or nXP), or\n[All/Center/Dynamic/Extents/Previous/Scale/Window/Object] <real time>: ");
            o.Keywords.Add("All"); o.Keywords.Add("Extents");
            if (Doc.Editor.GetPoint(o).Status != PromptStatus.Keyword) return;
            double x0 = double.MaxValue, y0 = double.MaxValue, x1 = double.MinValue, y1 = double.MinValue;
            foreach (Entity e in Doc.Database.ModelSpace.Live)
                e.Visit(Matrix3d.Identity, new ObjectId[0], (p, a, b, c) =>
                {
                    x0 = Math.Min(x0, Math.Min(a.X, b.X)); y0 = Math.Min(y0, Math.Min(a.Y, b.Y));
                    x1 = Math.Max(x1, Math.Max(a.X, b.X)); y1 = Math.Max(y1, Math.Max(a.Y, b.Y));
                });
            if (x0 > x1) return;
            Doc.Editor.SetCurrentView(new ViewTableRecord { CenterPoint = new Point2d((x0 + x1) / 2, (y0 + y1) / 2), Width = Math.Max(x1 - x0, 1), Height = Math.Max(y1 - y0, 1) });
        }

        // Ручки вершины полилинии: перенести, добавить после неё, удалить
        private static void Grip()
        {
            Point3d? p = ParsePoint(Read("Select polyline vertex grip: ") ?? "");
            Polyline pl = null;
            int index = -1;
            foreach (var candidate in Doc.Database.ModelSpace.Live.OfType<Polyline>())
                for (int i = 0; p.HasValue && i < candidate.NumberOfVertices; i++)
                    if (candidate.GetPoint3dAt(i).DistanceTo(p.Value) < 1e-6) { pl = candidate; index = i; }
            if (pl == null) { Out.WriteLine("No polyline vertex there."); return; }
            var o = new PromptPointOptions("Vertex grip [Stretch/Add vertex/Remove vertex] <Stretch>: ");
            o.Keywords.Add("Stretch"); o.Keywords.Add("Add"); o.Keywords.Add("Remove"); o.Keywords.Default = "Stretch";
            var r = Doc.Editor.GetPoint(o);
            if (r.Status == PromptStatus.Keyword && r.StringResult == "Remove") { pl.RemoveVertexAt(index); return; }
            if (r.Status != PromptStatus.Keyword) return;
            var to = Doc.Editor.GetPoint(new PromptPointOptions(r.StringResult == "Add" ? "Specify new vertex point: " : "Specify stretch point: "));
            if (to.Status != PromptStatus.OK) return;
            var v = new Point2d(to.Value.X, to.Value.Y);
            if (r.StringResult == "Add") pl.AddVertexAt(index + 1, v, 0, 0, 0); else pl.SetPointAt(index, v);
        }

        // Вывод, который помнит, начата ли новая строка: запрос всегда начинается с новой строки
        private sealed class LineWriter : TextWriter
        {
            private readonly TextWriter inner;
            public LineWriter(TextWriter inner) { this.inner = inner; }
            public bool AtLineStart { get; private set; } = true;
            public override System.Text.Encoding Encoding => inner.Encoding;
            public override void Write(char value) { inner.Write(value); AtLineStart = value == '\n'; }
            public override void Write(string value)
            {
                if (string.IsNullOrEmpty(value)) return;
                inner.Write(value);
                AtLineStart = value[value.Length - 1] == '\n';
            }
            public override void Flush() => inner.Flush();
            public override string ToString() => inner.ToString();
        }

        private static void List(Entity e, string indent)
        {
            string type = e is BlockReference ? "BLOCK REFERENCE" : e.DxfName;
            Out.WriteLine(indent + type + "  handle " + e.Handle + "  layer \"" + e.Layer + "\"  " + e.Describe());
            if (e is BlockReference r)
                foreach (Entity inner in ((BlockTableRecord)r.BlockTableRecord.Object).Live.OfType<BlockReference>()) List(inner, indent + "    ");
        }
    }
}
