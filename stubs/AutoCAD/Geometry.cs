// Заглушка AutoCAD: Autodesk.AutoCAD.Geometry — точки, векторы и матрицы с настоящей математикой.
using System;
using System.Globalization;

namespace Autodesk.AutoCAD.Geometry
{
    public struct Point2d
    {
        public Point2d(double x, double y) { X = x; Y = y; }
        public double X { get; }
        public double Y { get; }
        public override string ToString() => Point3d.Format(X, Y);
    }

    public struct Point3d : IEquatable<Point3d>
    {
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public static Point3d Origin => new Point3d(0, 0, 0);

        public double DistanceTo(Point3d p) => GetVectorTo(p).Length;
        public Vector3d GetVectorTo(Point3d p) => new Vector3d(p.X - X, p.Y - Y, p.Z - Z);
        public Point3d TransformBy(Matrix3d m) => m.Apply(X, Y, Z, 1);
        public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z);

        /// <summary>
        /// In this stub, equality compares coordinates exactly, and so do == and !=, while AutoCAD
        /// compares points within the global tolerance, so points that differ only by rounding
        /// error are equal there but not here.
        /// </summary>
        public bool Equals(Point3d p) => X == p.X && Y == p.Y && Z == p.Z;
        public override bool Equals(object o) => o is Point3d p && Equals(p);
        public override int GetHashCode() => X.GetHashCode() ^ Y.GetHashCode() * 7 ^ Z.GetHashCode() * 13;
        public static bool operator ==(Point3d a, Point3d b) => a.Equals(b);
        public static bool operator !=(Point3d a, Point3d b) => !a.Equals(b);
        public override string ToString() => Format(X, Y, Z);

        internal static string Format(params double[] v) =>
            "(" + string.Join(",", Array.ConvertAll(v, d => Math.Round(d, 4).ToString(CultureInfo.InvariantCulture))) + ")";
    }

    public struct Vector3d
    {
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);
        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
        public Vector3d GetNormal() { double l = Length; return new Vector3d(X / l, Y / l, Z / l); }
        public double DotProduct(Vector3d v) => X * v.X + Y * v.Y + Z * v.Z;
        public Vector3d CrossProduct(Vector3d v) => new Vector3d(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);
        public Vector3d TransformBy(Matrix3d m) { Point3d p = m.Apply(X, Y, Z, 0); return new Vector3d(p.X, p.Y, p.Z); }
        public static Vector3d operator *(Vector3d v, double k) => new Vector3d(v.X * k, v.Y * k, v.Z * k);

        // Угол от этого вектора до v (0..2π), против часовой стрелки, если смотреть с конца оси referenceVector
        public double GetAngleTo(Vector3d v, Vector3d referenceVector)
        {
            Vector3d c = CrossProduct(v);
            double angle = Math.Atan2(c.Length, DotProduct(v));
            double side = c.DotProduct(referenceVector);
            return side < -1e-12 * c.Length * referenceVector.Length ? 2 * Math.PI - angle : angle;
        }
        public override string ToString() => Point3d.Format(X, Y, Z);
    }

    public struct Scale3d
    {
        public Scale3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public override string ToString() => Point3d.Format(X, Y, Z);
    }

    public class Line3d
    {
        public Line3d(Point3d p1, Point3d p2) { StartPoint = p1; EndPoint = p2; }
        public Point3d StartPoint { get; }
        public Point3d EndPoint { get; }
    }

    public struct CoordinateSystem3d
    {
        public CoordinateSystem3d(Point3d origin, Vector3d xAxis, Vector3d yAxis)
        {
            Origin = origin; Xaxis = xAxis; Yaxis = yAxis; Zaxis = xAxis.CrossProduct(yAxis);
        }
        public Point3d Origin { get; }
        public Vector3d Xaxis { get; }
        public Vector3d Yaxis { get; }
        public Vector3d Zaxis { get; }
    }

    // Матрица 4x4 по строкам; точка — столбец справа
    public struct Matrix3d
    {
        private readonly double[] m;
        private Matrix3d(double[] values) { m = values; }
        private double[] M => m ?? Identity.m;

        public static Matrix3d Identity => new Matrix3d(new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 });
        public double this[int row, int column] => M[row * 4 + column];

        internal Point3d Apply(double x, double y, double z, double w)
        {
            double[] a = M;
            return new Point3d(a[0] * x + a[1] * y + a[2] * z + a[3] * w,
                               a[4] * x + a[5] * y + a[6] * z + a[7] * w,
                               a[8] * x + a[9] * y + a[10] * z + a[11] * w);
        }

        public static Matrix3d operator *(Matrix3d a, Matrix3d b)
        {
            var r = new double[16];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        r[i * 4 + j] += a.M[i * 4 + k] * b.M[k * 4 + j];
            return new Matrix3d(r);
        }

        public static Matrix3d Displacement(Vector3d v) =>
            new Matrix3d(new double[] { 1, 0, 0, v.X, 0, 1, 0, v.Y, 0, 0, 1, v.Z, 0, 0, 0, 1 });

        internal static Matrix3d Scaling(double x, double y, double z) =>
            new Matrix3d(new double[] { x, 0, 0, 0, 0, y, 0, 0, 0, 0, z, 0, 0, 0, 0, 1 });

        internal static Matrix3d FromAxes(Point3d origin, Vector3d x, Vector3d y, Vector3d z) =>
            new Matrix3d(new double[] { x.X, y.X, z.X, origin.X, x.Y, y.Y, z.Y, origin.Y, x.Z, y.Z, z.Z, origin.Z, 0, 0, 0, 1 });

        // Поворот на angle вокруг оси axis, проходящей через center
        public static Matrix3d Rotation(double angle, Vector3d axis, Point3d center)
        {
            Vector3d n = axis.GetNormal();
            double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
            var r = new Matrix3d(new double[] {
                t * n.X * n.X + c, t * n.X * n.Y - s * n.Z, t * n.X * n.Z + s * n.Y, 0,
                t * n.X * n.Y + s * n.Z, t * n.Y * n.Y + c, t * n.Y * n.Z - s * n.X, 0,
                t * n.X * n.Z - s * n.Y, t * n.Y * n.Z + s * n.X, t * n.Z * n.Z + c, 0,
                0, 0, 0, 1 });
            return Displacement(Point3d.Origin.GetVectorTo(center)) * r * Displacement(center.GetVectorTo(Point3d.Origin));
        }

        // Отражение относительно прямой: поворот на 180° вокруг неё
        public static Matrix3d Mirroring(Line3d line) =>
            Rotation(Math.PI, line.StartPoint.GetVectorTo(line.EndPoint), line.StartPoint);

        public CoordinateSystem3d CoordinateSystem3d =>
            new CoordinateSystem3d(Apply(0, 0, 0, 1), Vector3d.XAxis.TransformBy(this), Vector3d.YAxis.TransformBy(this));

        public Matrix3d Inverse()
        {
            // Обращение методом Гаусса — Жордана
            double[] a = (double[])M.Clone();
            double[] r = (double[])Identity.m.Clone();
            for (int col = 0; col < 4; col++)
            {
                int pivot = col;
                for (int i = col + 1; i < 4; i++)
                    if (Math.Abs(a[i * 4 + col]) > Math.Abs(a[pivot * 4 + col])) pivot = i;
                for (int j = 0; j < 4; j++)
                {
                    double t = a[col * 4 + j]; a[col * 4 + j] = a[pivot * 4 + j]; a[pivot * 4 + j] = t;
                    t = r[col * 4 + j]; r[col * 4 + j] = r[pivot * 4 + j]; r[pivot * 4 + j] = t;
                }
                double d = a[col * 4 + col];
                for (int j = 0; j < 4; j++) { a[col * 4 + j] /= d; r[col * 4 + j] /= d; }
                for (int i = 0; i < 4; i++)
                {
                    if (i == col) continue;
                    double f = a[i * 4 + col];
                    for (int j = 0; j < 4; j++) { a[i * 4 + j] -= f * a[col * 4 + j]; r[i * 4 + j] -= f * r[col * 4 + j]; }
                }
            }
            return new Matrix3d(r);
        }
    }
}
