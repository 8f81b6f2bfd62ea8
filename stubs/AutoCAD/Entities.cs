// Заглушка AutoCAD: примитивы чертежа (вставка блока, полилиния, текст, отрезок) и их геометрия для выбора.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    // Отрезок геометрии примитива в мировых координатах и цепочка вставок, в которых он лежит (снаружи внутрь)
    internal delegate void SegmentVisitor(Entity primitive, Point3d start, Point3d end, ObjectId[] containers);

    public abstract class Entity : DBObject
    {
        internal BlockTableRecord Owner { get; set; }
        public string Layer { get; set; } = "0";
        public string BlockName => Owner?.Name ?? "";
        internal abstract string DxfName { get; }
        // Вставка стёртого блока не видна, как и стёртый примитив
        internal bool IsLive => !IsErased && !(this is BlockReference r && r.BlockTableRecord.IsErased);

        /// <summary>
        /// Highlight does nothing in this stub, while AutoCAD highlights the entity (or the given
        /// subentity path) on screen.
        /// </summary>
        public void Highlight(FullSubentityPath path, bool highlightAll) { }
        /// <summary>
        /// RecordGraphicsModified does nothing here, while AutoCAD flags the entity's graphics for
        /// redraw when the entity is closed.
        /// </summary>
        public void RecordGraphicsModified(bool setModified) { }
        /// <summary>
        /// In this stub only the current layer is copied, while AutoCAD's SetDatabaseDefaults also
        /// applies the database's current color, linetype, linetype scale, lineweight and other
        /// defaults.
        /// </summary>
        public void SetDatabaseDefaults(Database db) =>
            Layer = ((LayerTableRecord)db.Clayer.Object).Name;

        public abstract void TransformBy(Matrix3d transform);
        public virtual void Explode(DBObjectCollection entitySet) => throw new Runtime.Exception("eNotApplicable");

        // Копия вне базы, с теми же расширенными данными
        internal Entity Copy()
        {
            var c = (Entity)CopyOut();
            c.Owner = null;
            c.CopyFrom(this);
            return c;
        }
        internal virtual void CopyFrom(Entity source) { }

        internal abstract void Visit(Matrix3d toWorld, ObjectId[] containers, SegmentVisitor visitor);
        internal abstract string Describe();
    }

    public class Line : Entity
    {
        public Line(Point3d start, Point3d end) { StartPoint = start; EndPoint = end; }
        public Point3d StartPoint { get; set; }
        public Point3d EndPoint { get; set; }
        internal override string DxfName => "LINE";

        public override void TransformBy(Matrix3d m) { StartPoint = StartPoint.TransformBy(m); EndPoint = EndPoint.TransformBy(m); }
        internal override void Visit(Matrix3d m, ObjectId[] c, SegmentVisitor v) => v(this, StartPoint.TransformBy(m), EndPoint.TransformBy(m), c);
        internal override string Describe() => "from " + StartPoint + " to " + EndPoint;
    }

    public class Polyline : Entity
    {
        private List<Point3d> vertices = new List<Point3d>();
        public bool Closed { get; set; }
        public int NumberOfVertices => vertices.Count;
        internal override string DxfName => "LWPOLYLINE";

        /// <summary>
        /// bulge, startWidth and endWidth are ignored and each vertex gets Z = 0, so every segment
        /// stays straight with no width, while AutoCAD stores an arc bulge and start and end widths
        /// per vertex.
        /// </summary>
        public void AddVertexAt(int index, Point2d point, double bulge, double startWidth, double endWidth) =>
            Edit(() => vertices.Insert(index, new Point3d(point.X, point.Y, 0)));
        public void RemoveVertexAt(int index) => Edit(() => vertices.RemoveAt(index));
        public void SetPointAt(int index, Point2d point) => Edit(() => vertices[index] = new Point3d(point.X, point.Y, 0));
        public Point3d GetPoint3dAt(int index) => vertices[index];

        // Изменение вершины полилинии в чертеже сообщается подписчикам Modified
        private void Edit(Action change)
        {
            change();
            if (Database != null) RaiseModified();
        }

        internal override void CopyFrom(Entity source) => vertices = new List<Point3d>(((Polyline)source).vertices);
        public override void TransformBy(Matrix3d m) => vertices = vertices.Select(p => p.TransformBy(m)).ToList();

        internal override void Visit(Matrix3d m, ObjectId[] c, SegmentVisitor v)
        {
            int n = vertices.Count, last = Closed ? n : n - 1;
            if (n == 1) v(this, vertices[0].TransformBy(m), vertices[0].TransformBy(m), c);
            for (int i = 0; i < last; i++) v(this, vertices[i].TransformBy(m), vertices[(i + 1) % n].TransformBy(m), c);
        }
        internal override string Describe() => (Closed ? "closed, " : "") + "vertices " + string.Join(" ", vertices);
    }

    public class DBText : Entity
    {
        public double Height { get; set; } = 2.5;
        public string TextString { get; set; } = "";
        public Point3d Position { get; set; }
        internal override string DxfName => "TEXT";

        public override void TransformBy(Matrix3d m) => Position = Position.TransformBy(m);

        // Рамка текста: ширина знака принята равной 0,7 высоты
        internal override void Visit(Matrix3d m, ObjectId[] c, SegmentVisitor v)
        {
            double w = 0.7 * Height * Math.Max(1, TextString.Length);
            var p = new[] { Position, Position + new Vector3d(w, 0, 0), Position + new Vector3d(w, Height, 0), Position + new Vector3d(0, Height, 0) };
            for (int i = 0; i < 4; i++) v(this, p[i].TransformBy(m), p[(i + 1) % 4].TransformBy(m), c);
        }
        internal override string Describe() => "\"" + TextString + "\" at " + Position + ", height " + Height;
    }

    public class BlockReference : Entity
    {
        private Matrix3d transform;

        public BlockReference(Point3d position, ObjectId blockTableRecord)
        {
            BlockTableRecord = blockTableRecord;
            transform = Matrix3d.Displacement(Point3d.Origin.GetVectorTo(position));
        }

        public ObjectId BlockTableRecord { get; internal set; }
        public string Name => ((BlockTableRecord)BlockTableRecord.Object).Name;
        public Matrix3d BlockTransform => transform;
        internal override string DxfName => "INSERT";

        public Point3d Position
        {
            get => Point3d.Origin.TransformBy(transform);
            set => Compose(value, Rotation, ScaleFactors);
        }

        public double Rotation
        {
            get { double a = Math.Atan2(transform[1, 0], transform[0, 0]); return a < 0 ? a + 2 * Math.PI : a; }
            set => Compose(Position, value, ScaleFactors);
        }

        public Scale3d ScaleFactors
        {
            get
            {
                Vector3d x = Vector3d.XAxis.TransformBy(transform), y = Vector3d.YAxis.TransformBy(transform), z = Vector3d.ZAxis.TransformBy(transform);
                double sign = x.CrossProduct(y).DotProduct(z) < 0 ? -1 : 1;
                return new Scale3d(sign * x.Length, y.Length, z.Length);
            }
            set => Compose(Position, Rotation, value);
        }

        private void Compose(Point3d position, double rotation, Scale3d scale) =>
            transform = Matrix3d.Displacement(Point3d.Origin.GetVectorTo(position))
                * Matrix3d.Rotation(rotation, Vector3d.ZAxis, Point3d.Origin)
                * Matrix3d.Scaling(scale.X, scale.Y, scale.Z);

        public override void TransformBy(Matrix3d m) => transform = m * transform;

        // Преобразование координат блока в координаты владельца
        private Matrix3d Placement =>
            transform * Matrix3d.Displacement(((BlockTableRecord)BlockTableRecord.Object).Origin.GetVectorTo(Point3d.Origin));

        public override void Explode(DBObjectCollection entitySet)
        {
            foreach (Entity e in ((BlockTableRecord)BlockTableRecord.Object).Live)
            {
                Entity c = e.Copy();
                c.TransformBy(Placement);
                entitySet.Add(c);
            }
        }

        internal override void Visit(Matrix3d m, ObjectId[] c, SegmentVisitor v)
        {
            ObjectId[] inner = c.Concat(new[] { ObjectId }).ToArray();
            foreach (Entity e in ((BlockTableRecord)BlockTableRecord.Object).Live) e.Visit(m * Placement, inner, v);
        }

        internal override string Describe() =>
            "block \"" + Name + "\" at " + Position + ", rotation " + Math.Round(Rotation * 180 / Math.PI, 2) + "°, scale " + ScaleFactors;
    }
}
