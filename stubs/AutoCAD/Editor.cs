// Заглушка AutoCAD: редактор (запросы, ответы на которые читает консольный хост), выбор объектов по геометрии,
// динамический показ (jig) и временная графика.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using AcadHost;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus { None = 5000, OK = 5100, Keyword = -5005, Error = -5001, Cancel = -5002 }
    public enum SamplerStatus { OK, NoChange, Cancel }

    [Flags]
    public enum UserInputControls { NullResponseAccepted = 32, Accept3dCoordinates = 128 }

    public class KeywordCollection
    {
        private readonly List<string> keywords = new List<string>();
        public string Default { get; set; }
        public void Add(string keyword) => keywords.Add(keyword);
        internal bool Any => keywords.Count > 0;

        // Ключевое слово набирают целиком или его заглавными буквами, в любом регистре
        internal string Match(string answer)
        {
            string a = answer.TrimStart('_');
            return keywords.FirstOrDefault(k => a.Equals(k, StringComparison.OrdinalIgnoreCase))
                ?? keywords.FirstOrDefault(k => a.Equals(new string(k.Where(char.IsUpper).ToArray()), StringComparison.OrdinalIgnoreCase));
        }
    }

    public abstract class PromptOptions
    {
        protected PromptOptions(string message) { Message = message; }
        public string Message { get; set; }
        public KeywordCollection Keywords { get; } = new KeywordCollection();

        public void SetMessageAndKeywords(string messageAndKeywords, string globalKeywords)
        {
            Message = messageAndKeywords;
            foreach (string k in globalKeywords.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)) Keywords.Add(k);
        }
    }

    public class PromptPointOptions : PromptOptions { public PromptPointOptions(string message) : base(message) { } }
    public class PromptDoubleOptions : PromptOptions { public PromptDoubleOptions(string message) : base(message) { } }
    public class PromptIntegerOptions : PromptOptions
    {
        public PromptIntegerOptions(string message) : base(message) { }
        public int DefaultValue { get; set; }
    }
    public class PromptSelectionOptions { public string MessageForAdding { get; set; } = "\nSelect objects: "; }

    public class JigPromptPointOptions : PromptOptions
    {
        public JigPromptPointOptions() : base("") { }
        public UserInputControls UserInputControls { get; set; }
        public Point3d BasePoint { get; set; }
        public bool UseBasePoint { get; set; }
    }

    public class PromptResult
    {
        internal PromptResult(PromptStatus status, string stringResult = "") { Status = status; StringResult = stringResult; }
        public PromptStatus Status { get; }
        public string StringResult { get; }
    }

    public class PromptPointResult : PromptResult
    {
        internal PromptPointResult(PromptStatus status, Point3d value, string keyword = "") : base(status, keyword) { Value = value; }
        public Point3d Value { get; }
    }

    public class PromptIntegerResult : PromptResult
    {
        internal PromptIntegerResult(PromptStatus status, int value) : base(status) { Value = value; }
        public int Value { get; }
    }

    public class PromptDoubleResult : PromptResult
    {
        internal PromptDoubleResult(PromptStatus status, double value) : base(status) { Value = value; }
        public double Value { get; }
    }

    public class PromptNestedEntityResult : PromptResult
    {
        private readonly ObjectId[] containers;
        internal PromptNestedEntityResult(PromptStatus status, ObjectId id, ObjectId[] containers, Point3d picked) : base(status)
        {
            ObjectId = id; this.containers = containers; PickedPoint = picked;
        }
        public ObjectId ObjectId { get; }
        public Point3d PickedPoint { get; }
        // Вставки, содержащие примитив, начиная с самой внутренней
        public ObjectId[] GetContainers() => containers.Reverse().ToArray();
    }

    public class SelectedObject
    {
        internal SelectedObject(ObjectId id) { ObjectId = id; }
        public ObjectId ObjectId { get; }
    }

    public class SelectionSet : IEnumerable<SelectedObject>
    {
        private readonly List<ObjectId> ids;
        internal SelectionSet(IEnumerable<ObjectId> ids) { this.ids = ids.ToList(); }
        public int Count => ids.Count;
        public ObjectId[] GetObjectIds() => ids.ToArray();
        public IEnumerator<SelectedObject> GetEnumerator() => ids.Select(id => new SelectedObject(id)).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class PromptSelectionResult : PromptResult
    {
        internal PromptSelectionResult(List<ObjectId> ids, PromptStatus cancel = PromptStatus.Error)
            : base(ids.Count > 0 ? PromptStatus.OK : cancel) { Value = ids.Count > 0 ? new SelectionSet(ids) : null; }
        public SelectionSet Value { get; }
    }

    public class SelectionFilter
    {
        public SelectionFilter(TypedValue[] values) { Values = values; }
        internal TypedValue[] Values { get; }
    }

    public abstract class Jig { }

    public abstract class DrawJig : Jig
    {
        protected abstract SamplerStatus Sampler(JigPrompts prompts);
        protected abstract bool WorldDraw(WorldDraw draw);
        internal SamplerStatus Sample(JigPrompts prompts) => Sampler(prompts);
        internal bool Draw(WorldDraw draw) => WorldDraw(draw);
    }

    public class JigPrompts
    {
        private readonly Editor editor;
        internal JigPrompts(Editor editor) { this.editor = editor; }
        internal PromptResult Last { get; private set; }

        public PromptPointResult AcquirePoint(JigPromptPointOptions options)
        {
            var r = editor.AskPoint(options);
            Last = r;
            return r;
        }
    }

    public class Editor
    {
        internal Editor(Document document) { Document = document; }
        public Document Document { get; }
        private Database Db => Document.Database;
        private ViewportTableRecord Viewport => (ViewportTableRecord)Db.ActiveViewportId.Object;
        public ObjectId ActiveViewportId => Db.ActiveViewportId;

        public Matrix3d CurrentUserCoordinateSystem
        {
            get => Viewport.Ucs;
            set => Viewport.Ucs = value;
        }

        public void WriteMessage(string message, params object[] parameter) =>
            Host.Out.Write(parameter.Length > 0 ? string.Format(message, parameter) : message);
        /// <summary>
        /// Regen and UpdateTiledViewportsFromDatabase do nothing in this stub.
        /// </summary>
        public void Regen() { }
        public void UpdateTiledViewportsFromDatabase() { }

        public ViewTableRecord GetCurrentView() =>
            new ViewTableRecord { CenterPoint = Viewport.CenterPoint, Height = Viewport.Height, Width = Viewport.Width };

        public void SetCurrentView(ViewTableRecord view)
        {
            Viewport.CenterPoint = view.CenterPoint; Viewport.Height = view.Height; Viewport.Width = view.Width;
        }

        //---------------- Запросы: ответ читает хост ----------------

        internal PromptPointResult AskPoint(PromptOptions options)
        {
            while (true)
            {
                // Answers are text lines from the host instead of screen input: null cancels, an
                // empty line gives None or the default keyword, and any other text is tried first
                // as a keyword, then as a point.
                string a = Host.Read(options.Message);
                if (a == null) return new PromptPointResult(PromptStatus.Cancel, new Point3d());
                if (a.Length == 0)
                    return options.Keywords.Default != null
                        ? new PromptPointResult(PromptStatus.Keyword, new Point3d(), options.Keywords.Default)
                        : new PromptPointResult(PromptStatus.None, new Point3d());
                string k = options.Keywords.Match(a);
                if (k != null) return new PromptPointResult(PromptStatus.Keyword, new Point3d(), k);
                Point3d? p = Host.ParsePoint(a);
                if (p.HasValue) return new PromptPointResult(PromptStatus.OK, p.Value);
                Host.Out.WriteLine(options.Keywords.Any ? "Point or option keyword required." : "Invalid point.");
            }
        }

        public PromptPointResult GetPoint(PromptPointOptions options) => AskPoint(options);

        /// <summary>
        /// DefaultValue is never consulted: an empty answer gives None, and keywords set on the
        /// options are not matched.
        /// </summary>
        public PromptIntegerResult GetInteger(PromptIntegerOptions options)
        {
            while (true)
            {
                string a = Host.Read(options.Message);
                if (a == null) return new PromptIntegerResult(PromptStatus.Cancel, 0);
                if (a.Length == 0) return new PromptIntegerResult(PromptStatus.None, 0);
                if (int.TryParse(a, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v)) return new PromptIntegerResult(PromptStatus.OK, v);
                Host.Out.WriteLine("Requires an integer value.");
            }
        }

        public PromptDoubleResult GetDouble(PromptDoubleOptions options)
        {
            while (true)
            {
                string a = Host.Read(options.Message);
                if (a == null) return new PromptDoubleResult(PromptStatus.Cancel, 0);
                if (a.Length == 0) return new PromptDoubleResult(PromptStatus.None, 0);
                if (double.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out double v)) return new PromptDoubleResult(PromptStatus.OK, v);
                Host.Out.WriteLine("Requires numeric distance or two points.");
            }
        }

        // Рамка jig: один ответ на запрос Sampler, затем WorldDraw
        public PromptResult Drag(Jig jig)
        {
            // Only DrawJig is supported; the sampler runs once on a single answer and the
            // WorldDraw result is ignored, whereas AutoCAD keeps sampling as the cursor moves
            // until input is given.
            var draw = (DrawJig)jig;
            var prompts = new JigPrompts(this);
            SamplerStatus s = draw.Sample(prompts);
            if (s != SamplerStatus.Cancel) draw.Draw(new WorldDraw());
            return new PromptResult(prompts.Last.Status, prompts.Last.StringResult);
        }

        //---------------- Выбор объектов ----------------

        // Каждый отрезок геометрии пространства модели в координатах ПСК
        private void VisitModel(SegmentVisitor visitor)
        {
            Matrix3d toUcs = CurrentUserCoordinateSystem.Inverse();
            foreach (Entity e in Db.ModelSpace.Live.ToList()) e.Visit(toUcs, new ObjectId[0], visitor);
        }

        private static double Distance(Point3d p, Point3d a, Point3d b)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y, len = dx * dx + dy * dy;
            double t = len == 0 ? 0 : Math.Max(0, Math.Min(1, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / len));
            return Math.Sqrt(Math.Pow(p.X - a.X - t * dx, 2) + Math.Pow(p.Y - a.Y - t * dy, 2));
        }

        // Ближайший к точке примитив в пределах прицела (сотая часть высоты вида)
        private Tuple<Entity, ObjectId[]> Pick(Point3d point)
        {
            double best = Viewport.Height / 100;
            Tuple<Entity, ObjectId[]> found = null;
            VisitModel((e, a, b, c) =>
            {
                double d = Distance(point, a, b);
                if (d < best || found == null && d <= best) { best = d; found = Tuple.Create(e, c); }
            });
            return found;
        }

        public PromptNestedEntityResult GetNestedEntity(string message)
        {
            string a = Host.Read(message);
            Point3d? p = a == null ? null : Host.ParsePoint(a);
            if (!p.HasValue) return new PromptNestedEntityResult(a == null ? PromptStatus.Cancel : PromptStatus.Error, ObjectId.Null, new ObjectId[0], new Point3d());
            var hit = Pick(p.Value);
            if (hit == null) Host.Out.WriteLine("Nothing selected.");
            return hit == null ? new PromptNestedEntityResult(PromptStatus.Error, ObjectId.Null, new ObjectId[0], p.Value)
                : new PromptNestedEntityResult(PromptStatus.OK, hit.Item1.ObjectId, hit.Item2, p.Value);
        }

        public PromptSelectionResult GetSelection(PromptSelectionOptions options)
        {
            var ids = new List<ObjectId>();
            while (true)
            {
                // Each answer is one point pick; the window, crossing and keyword selection modes
                // AutoCAD offers are not recognised, and a pick inside a block reference selects
                // the outermost reference.
                string a = Host.Read(options.MessageForAdding);
                if (a == null) return new PromptSelectionResult(new List<ObjectId>(), PromptStatus.Cancel);
                if (a.Length == 0) return new PromptSelectionResult(ids);
                Point3d? p = Host.ParsePoint(a);
                var hit = p.HasValue ? Pick(p.Value) : null;
                ObjectId top = hit == null ? ObjectId.Null : hit.Item2.Length > 0 ? hit.Item2[0] : hit.Item1.ObjectId;
                if (!top.IsNull && !ids.Contains(top)) ids.Add(top);
                Host.Out.WriteLine(top.IsNull ? "0 found" : "1 found, " + ids.Count + " total");
            }
        }

        // Объекты, геометрия которых пересекает рамку или лежит в ней
        public PromptSelectionResult SelectCrossingWindow(Point3d pt1, Point3d pt2)
        {
            // Searches all model-space geometry whether or not it lies in the current view, while
            // AutoCAD finds only objects visible on screen.
            double x0 = Math.Min(pt1.X, pt2.X), x1 = Math.Max(pt1.X, pt2.X), y0 = Math.Min(pt1.Y, pt2.Y), y1 = Math.Max(pt1.Y, pt2.Y);
            var ids = new List<ObjectId>();
            VisitModel((e, a, b, c) =>
            {
                ObjectId top = c.Length > 0 ? c[0] : e.ObjectId;
                if (!ids.Contains(top) && Crosses(a, b, x0, y0, x1, y1)) ids.Add(top);
            });
            return new PromptSelectionResult(ids);
        }

        // Отсечение отрезка прямоугольником (Лян — Барски)
        private static bool Crosses(Point3d a, Point3d b, double x0, double y0, double x1, double y1)
        {
            double t0 = 0, t1 = 1, dx = b.X - a.X, dy = b.Y - a.Y;
            double[] p = { -dx, dx, -dy, dy }, q = { a.X - x0, x1 - a.X, a.Y - y0, y1 - a.Y };
            for (int i = 0; i < 4; i++)
            {
                if (p[i] == 0) { if (q[i] < 0) return false; continue; }
                double r = q[i] / p[i];
                if (p[i] < 0) { if (r > t1) return false; t0 = Math.Max(t0, r); }
                else { if (r < t0) return false; t1 = Math.Min(t1, r); }
            }
            return true;
        }

        public PromptSelectionResult SelectAll(SelectionFilter filter)
        {
            // Only group code 0 entries are honoured and an entity must match every one of them;
            // other filter codes are ignored, and only model space is searched, where AutoCAD
            // scans the whole drawing.
            var names = filter.Values.Where(v => v.TypeCode == 0).Select(v => Convert.ToString(v.Value)).ToList();
            return new PromptSelectionResult(Db.ModelSpace.Live
                .Where(e => names.All(n => n.Equals(e.DxfName, StringComparison.OrdinalIgnoreCase)))
                .Select(e => e.ObjectId).ToList());
        }
    }
}

namespace Autodesk.AutoCAD.GraphicsInterface
{
    // Временная графика jig: на экран заглушки ничего не выводится
    public class WorldGeometry
    {
        /// <summary>
        /// Draws nothing and always reports true.
        /// </summary>
        public bool Draw(Entity entity) => true;
    }

    public class SubEntityTraits
    {
        public short Color { get; set; }
    }

    public class WorldDraw
    {
        public WorldGeometry Geometry { get; } = new WorldGeometry();
        public SubEntityTraits SubEntityTraits { get; } = new SubEntityTraits();
    }
}
