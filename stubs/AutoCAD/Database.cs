// Заглушка AutoCAD: Autodesk.AutoCAD.DatabaseServices — база чертежа: таблицы, словарь, Xrecord,
// типизированные расширенные данные, транзакции и клонирование блоков. Только то, что вызывает плагин.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode { ForRead, ForWrite, ForNotify }
    public enum DuplicateRecordCloning { Ignore = 1, Replace = 2 }
    public enum SubentityType { Null = 0 }

    public enum DxfCode
    {
        Start = 0, Text = 1, XCoordinate = 10, ExtendedDataAsciiString = 1000, ExtendedDataRegAppName = 1001,
        ExtendedDataXCoordinate = 1010, ExtendedDataReal = 1040, ExtendedDataInteger16 = 1070
    }

    public struct SubentityId
    {
        public SubentityId(SubentityType type, IntPtr index) { Type = type; }
        public SubentityType Type { get; }
    }

    public class FullSubentityPath
    {
        public FullSubentityPath(ObjectId[] objectIds, SubentityId subentId) { ObjectIds = objectIds; }
        public ObjectId[] ObjectIds { get; }
    }

    public class IdMapping { }
    public class ObjectIdCollection : List<ObjectId> { }
    public class DBObjectCollection : List<DBObject> { }

    public struct Handle : IEquatable<Handle>
    {
        public Handle(long value) { Value = value; }
        public long Value { get; }
        public bool Equals(Handle h) => Value == h.Value;
        public override bool Equals(object o) => o is Handle h && Equals(h);
        public override int GetHashCode() => Value.GetHashCode();
        public static bool operator ==(Handle a, Handle b) => a.Value == b.Value;
        public static bool operator !=(Handle a, Handle b) => a.Value != b.Value;
        public override string ToString() => Value.ToString("X");
    }

    public struct ObjectId : IEquatable<ObjectId>
    {
        internal ObjectId(DBObject obj) { Object = obj; }
        internal DBObject Object { get; }
        public static ObjectId Null => new ObjectId();
        public bool IsNull => Object == null;
        public bool IsErased => Object != null && Object.IsErased;
        public Handle Handle => Object?.Handle ?? new Handle();
        public bool Equals(ObjectId id) => ReferenceEquals(Object, id.Object);
        public override bool Equals(object o) => o is ObjectId id && Equals(id);
        public override int GetHashCode() => Object?.GetHashCode() ?? 0;
        public static bool operator ==(ObjectId a, ObjectId b) => a.Equals(b);
        public static bool operator !=(ObjectId a, ObjectId b) => !a.Equals(b);
        public override string ToString() => "(" + Handle + ")";
    }

    public struct TypedValue
    {
        public TypedValue(int typeCode, object value) { TypeCode = (short)typeCode; Value = value; }
        public short TypeCode { get; }
        public object Value { get; }
        public override string ToString() => "(" + TypeCode + "," + Value + ")";

        // Значение в том типе, который хранит база для этого кода группы
        internal TypedValue Stored()
        {
            switch (TypeCode)
            {
                case 1: case 1000: case 1001: return new TypedValue(TypeCode, Convert.ToString(Value));
                case 10: case 1010: return new TypedValue(TypeCode, (Point3d)Value);
                case 1040: return new TypedValue(TypeCode, Convert.ToDouble(Value));
                case 1070: return new TypedValue(TypeCode, Convert.ToInt16(Value));
                default: return this;
            }
        }
    }

    public class ResultBuffer : IDisposable, IEnumerable<TypedValue>
    {
        private readonly List<TypedValue> values = new List<TypedValue>();
        public ResultBuffer() { }
        public ResultBuffer(params TypedValue[] values) { this.values.AddRange(values); }
        public void Add(TypedValue value) => values.Add(value);
        public TypedValue[] AsArray() => values.ToArray();
        /// <summary>
        /// Does nothing here, unlike AutoCAD, where disposing a ResultBuffer releases its native
        /// memory.
        /// </summary>
        public void Dispose() { }
        public IEnumerator<TypedValue> GetEnumerator() => values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class DBObject : IDisposable
    {
        // Расширенные данные: группы, каждая начинается с кода 1001 (имя приложения)
        private List<List<TypedValue>> xdata = new List<List<TypedValue>>();

        public Database Database { get; internal set; }
        public Handle Handle { get; internal set; }
        public ObjectId OwnerId { get; internal set; }
        public bool IsErased { get; private set; }
        public ObjectId ObjectId => Database == null ? ObjectId.Null : new ObjectId(this);
        public ObjectId Id => ObjectId;
        public event EventHandler Modified;

        public virtual void Erase(bool erasing) => IsErased = erasing;
        /// <summary>
        /// Empty here: objects are not really opened for read or write in this stub, so UpgradeOpen
        /// changes nothing and no later open-mode check depends on it.
        /// </summary>
        public void UpgradeOpen() { }
        public void Dispose() { }
        /// <summary>
        /// Modified fires only when RaiseModified is called, not when a property of the object
        /// changes as in AutoCAD.
        /// </summary>
        internal void RaiseModified() => Modified?.Invoke(this, EventArgs.Empty);

        public ResultBuffer XData
        {
            get => xdata.Count == 0 ? null : new ResultBuffer(xdata.SelectMany(g => g).ToArray());
            // The setter does not check that each application name is registered in the
            // RegAppTable, whereas AutoCAD rejects extended data for an unregistered application.
            set
            {
                List<TypedValue> group = null;
                foreach (TypedValue tv in value)
                {
                    if (tv.TypeCode == 1001) { group = new List<TypedValue>(); SetGroup(Convert.ToString(tv.Value), group); }
                    group?.Add(tv.Stored());
                }
            }
        }

        private void SetGroup(string application, List<TypedValue> group)
        {
            int i = xdata.FindIndex(g => string.Equals((string)g[0].Value, application, StringComparison.OrdinalIgnoreCase));
            if (i >= 0) xdata[i] = group; else xdata.Add(group);
        }

        public ResultBuffer GetXDataForApplication(string application)
        {
            var group = xdata.FirstOrDefault(g => g.Count > 1 && string.Equals((string)g[0].Value, application, StringComparison.OrdinalIgnoreCase));
            return group == null ? null : new ResultBuffer(group.ToArray());
        }

        internal void CopyXDataFrom(DBObject source) { foreach (var g in source.xdata) xdata.Add(new List<TypedValue>(g)); }

        // Копия вне базы: свои расширенные данные, без подписчиков
        internal DBObject CopyOut()
        {
            var c = (DBObject)MemberwiseClone();
            c.xdata = new List<List<TypedValue>>();
            c.CopyXDataFrom(this);
            c.Modified = null; c.Database = null; c.Handle = new Handle(); c.OwnerId = ObjectId.Null; c.IsErased = false;
            return c;
        }
    }

    public class Xrecord : DBObject
    {
        private TypedValue[] data;
        public ResultBuffer Data
        {
            get => data == null ? null : new ResultBuffer(data);
            set => data = value?.Select(v => v.Stored()).ToArray();
        }
    }

    public class DBDictionary : DBObject
    {
        private readonly Dictionary<string, ObjectId> entries = new Dictionary<string, ObjectId>(StringComparer.OrdinalIgnoreCase);
        public bool Contains(string key) => entries.TryGetValue(key, out ObjectId id) && !id.IsErased;
        public ObjectId GetAt(string key) => Contains(key) ? entries[key] : throw new Runtime.Exception("eKeyNotFound");
        public ObjectId SetAt(string key, DBObject value)
        {
            if (entries.TryGetValue(key, out ObjectId old)) old.Object.Erase(true);
            return entries[key] = Database.Add(value, ObjectId);
        }
    }

    public abstract class SymbolTableRecord : DBObject
    {
        public string Name { get; set; } = "";
    }

    public abstract class SymbolTable : DBObject, IEnumerable<ObjectId>
    {
        private readonly List<SymbolTableRecord> records = new List<SymbolTableRecord>();

        private SymbolTableRecord Find(string name) =>
            string.IsNullOrEmpty(name) ? null : records.FirstOrDefault(r => !r.IsErased && string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase));

        public bool Has(string name) => Find(name) != null;
        public ObjectId this[string name] => Find(name)?.ObjectId ?? throw new Runtime.Exception("eKeyNotFound: " + name);

        public ObjectId Add(SymbolTableRecord record)
        {
            if (Has(record.Name)) throw new Runtime.Exception("eDuplicateRecordName: " + record.Name);
            records.Add(record);
            return Database.Add(record, ObjectId);
        }

        public IEnumerator<ObjectId> GetEnumerator() => records.Where(r => !r.IsErased).Select(r => r.ObjectId).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class BlockTable : SymbolTable { }
    public class LayerTable : SymbolTable { }
    public class RegAppTable : SymbolTable { }
    public class UcsTable : SymbolTable { }
    public class ViewportTable : SymbolTable { }
    public class RegAppTableRecord : SymbolTableRecord { }

    public class LayerTableRecord : SymbolTableRecord
    {
        public Colors.Color Color { get; set; } = Colors.Color.FromColorIndex(Colors.ColorMethod.ByAci, 7);
        public bool IsFrozen { get; set; }
        /// <summary>
        /// Computed live from every non-erased entity in the database; in AutoCAD IsUsed is only
        /// meaningful after LayerTable.GenerateUsageData has been called, a step this stub does not
        /// need.
        /// </summary>
        public bool IsUsed => Database != null && Database.Uses(this);
    }

    public class UcsTableRecord : SymbolTableRecord
    {
        public Point3d Origin { get; set; }
        public Vector3d XAxis { get; set; } = Vector3d.XAxis;
        public Vector3d YAxis { get; set; } = Vector3d.YAxis;
    }

    // Вид: центр и размеры окна на экране
    public abstract class AbstractViewTableRecord : SymbolTableRecord
    {
        public Point2d CenterPoint { get; set; }
        public double Height { get; set; } = 10;
        public double Width { get; set; } = 10 * 16 / 9.0;
    }

    public class ViewTableRecord : AbstractViewTableRecord { }

    public class ViewportTableRecord : AbstractViewTableRecord
    {
        public bool IconAtOrigin { get; set; }
        public bool IconEnabled { get; set; }
        internal Matrix3d Ucs { get; set; } = Matrix3d.Identity;

        public void SetUcs(ObjectId ucsId)
        {
            var ucs = (UcsTableRecord)ucsId.Object;
            Vector3d x = ucs.XAxis.GetNormal(), y = ucs.YAxis.GetNormal();
            Ucs = Matrix3d.FromAxes(ucs.Origin, x, y, x.CrossProduct(y));
        }
        public void SetUcsToWorld() => Ucs = Matrix3d.Identity;
    }

    public class BlockTableRecord : SymbolTableRecord, IEnumerable<ObjectId>
    {
        public const string ModelSpace = "*Model_Space";
        internal readonly List<Entity> Entities = new List<Entity>();
        public Point3d Origin { get; set; }

        public ObjectId AppendEntity(Entity entity)
        {
            Entities.Add(entity);
            entity.Owner = this;
            return Database == null ? ObjectId.Null : Database.Add(entity, ObjectId);
        }

        public override void Erase(bool erasing)
        {
            base.Erase(erasing);
            foreach (var e in Entities) e.Erase(erasing);
        }

        internal IEnumerable<Entity> Live => Entities.Where(e => e.IsLive);

        public ObjectIdCollection GetBlockReferenceIds(bool directOnly, bool forceValidity)
        {
            var ids = new ObjectIdCollection();
            ids.AddRange(Database.Objects.OfType<BlockReference>().Where(r => !r.IsErased && r.BlockTableRecord == ObjectId).Select(r => r.ObjectId));
            return ids;
        }

        public IEnumerator<ObjectId> GetEnumerator() => Live.Select(e => e.ObjectId).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Transaction : IDisposable
    {
        /// <summary>
        /// The open mode is ignored and the object itself is returned, so writing to an object
        /// opened for read succeeds here, where AutoCAD throws eNotOpenForWrite.
        /// </summary>
        public DBObject GetObject(ObjectId id, OpenMode mode) =>
            id.Object ?? throw new Runtime.Exception("eNullObjectId");
        /// <summary>
        /// AddNewlyCreatedDBObject, Commit and Dispose do nothing: every change lands in the
        /// database at once, so disposing a transaction without Commit does not roll anything back
        /// as it does in AutoCAD.
        /// </summary>
        public void AddNewlyCreatedDBObject(DBObject obj, bool add) { }
        public void Commit() { }
        public void Dispose() { }
    }

    public class TransactionManager
    {
        public Transaction StartTransaction() => new Transaction();
        /// <summary>
        /// Same as StartTransaction in this stub.
        /// </summary>
        public Transaction StartOpenCloseTransaction() => new Transaction();
    }

    public sealed class Database : IDisposable
    {
        private long nextHandle = 0x20;
        internal readonly List<DBObject> Objects = new List<DBObject>();
        private readonly BlockTable blocks;
        private readonly LayerTable layers;

        /// <summary>
        /// Both arguments are ignored: the tables, model space, layer "0" and the active viewport
        /// are always built, even when buildDefaultDrawing is false, and no paper space is created.
        /// </summary>
        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            blocks = (BlockTable)Add(new BlockTable(), ObjectId.Null).Object;
            layers = (LayerTable)Add(new LayerTable(), ObjectId.Null).Object;
            RegAppTableId = Add(new RegAppTable(), ObjectId.Null);
            UcsTableId = Add(new UcsTable(), ObjectId.Null);
            ViewportTableId = Add(new ViewportTable(), ObjectId.Null);
            NamedObjectsDictionaryId = Add(new DBDictionary(), ObjectId.Null);
            CurrentSpaceId = blocks.Add(new BlockTableRecord { Name = BlockTableRecord.ModelSpace });
            Clayer = layers.Add(new LayerTableRecord { Name = "0" });
            ActiveViewportId = ((ViewportTable)ViewportTableId.Object).Add(new ViewportTableRecord { Name = "*Active" });
        }

        public ObjectId BlockTableId => blocks.ObjectId;
        public ObjectId LayerTableId => layers.ObjectId;
        public ObjectId RegAppTableId { get; }
        public ObjectId UcsTableId { get; }
        public ObjectId ViewportTableId { get; }
        public ObjectId NamedObjectsDictionaryId { get; }
        public ObjectId CurrentSpaceId { get; }
        public ObjectId Clayer { get; set; }
        internal ObjectId ActiveViewportId { get; }
        public TransactionManager TransactionManager { get; } = new TransactionManager();
        internal BlockTableRecord ModelSpace => (BlockTableRecord)CurrentSpaceId.Object;

        internal ObjectId Add(DBObject obj, ObjectId owner)
        {
            if (obj.Database == null)
            {
                obj.Database = this;
                obj.Handle = new Handle(nextHandle++);
                obj.OwnerId = owner;
                Objects.Add(obj);
                if (obj is BlockTableRecord btr)
                    foreach (var e in btr.Entities) Add(e, obj.ObjectId);
            }
            return obj.ObjectId;
        }

        internal bool Uses(LayerTableRecord layer) =>
            Objects.OfType<Entity>().Any(e => !e.IsErased && string.Equals(e.Layer, layer.Name, StringComparison.OrdinalIgnoreCase));

        // Чертёж в простом текстовом формате заглушки (см. README): блоки из отрезков, полилиний и вставок
        public void ReadDwgFile(string fileName, FileShare share, bool allowCPConversion, string password)
        {
            // Only fileName is used; share, code-page conversion and password are ignored, and the
            // blocks read are added to those already in this database instead of replacing its
            // contents as AutoCAD's ReadDwgFile does.
            BlockTableRecord block = null;
            foreach (string raw in File.ReadAllLines(fileName.Replace('\\', '/')))
            {
                string[] w = raw.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (w.Length == 0 || w[0].StartsWith("#")) continue;
                switch (w[0].ToUpperInvariant())
                {
                    case "BLOCK": blocks.Add(block = new BlockTableRecord { Name = w[1] }); break;
                    case "END": block = null; break;
                    case "LINE": block.AppendEntity(new Line(AcadHost.Host.ParsePoint(w[1]).Value, AcadHost.Host.ParsePoint(w[2]).Value)); break;
                    case "PLINE":
                        var pl = new Polyline { Closed = w[1] == "closed" };
                        foreach (string p in w.Skip(2)) { Point3d v = AcadHost.Host.ParsePoint(p).Value; pl.AddVertexAt(pl.NumberOfVertices, new Point2d(v.X, v.Y), 0, 0, 0); }
                        block.AppendEntity(pl);
                        break;
                    case "INSERT": block.AppendEntity(new BlockReference(AcadHost.Host.ParsePoint(w[2]).Value, blocks[w[1]])); break;
                }
            }
        }

        // Копирует определения блоков (и вложенных в них блоков) из чужой базы в эту
        public void WblockCloneObjects(ObjectIdCollection ids, ObjectId ownerId, IdMapping mapping, DuplicateRecordCloning cloning, bool deferTranslation)
        {
            // Every id must name a block definition; ownerId, mapping and deferTranslation are
            // ignored, so the IdMapping is never filled as AutoCAD fills it.
            foreach (ObjectId id in ids) CloneBlock((BlockTableRecord)id.Object, cloning);
        }

        private ObjectId CloneBlock(BlockTableRecord source, DuplicateRecordCloning cloning)
        {
            if (blocks.Has(source.Name) && cloning == DuplicateRecordCloning.Ignore) return blocks[source.Name];
            var copy = new BlockTableRecord { Name = source.Name, Origin = source.Origin };
            copy.CopyXDataFrom(source);
            foreach (Entity e in source.Live)
            {
                Entity c = e.Copy();
                if (c is BlockReference r) r.BlockTableRecord = CloneBlock((BlockTableRecord)r.BlockTableRecord.Object, cloning);
                copy.AppendEntity(c);
            }
            return blocks.Add(copy);
        }

        // Копирует объекты этой базы в блок ownerId
        public void DeepCloneObjects(ObjectIdCollection ids, ObjectId ownerId, IdMapping mapping, bool deferTranslation)
        {
            var owner = (BlockTableRecord)ownerId.Object;
            // The mapping and deferTranslation arguments are ignored, so the IdMapping stays empty
            // here, unlike in AutoCAD.
            foreach (ObjectId id in ids) owner.AppendEntity(((Entity)id.Object).Copy());
        }

        // Оставляет в наборе только то, чем ничто не пользуется
        public void Purge(ObjectIdCollection ids)
        {
            // Only layers and block definitions are checked; any other object stays in the set as
            // purgeable, and an unused layer "0" or current layer is also left in, whereas AutoCAD
            // never reports those layers as purgeable.
            ids.RemoveAll(id => id.Object is LayerTableRecord l ? l.IsUsed
                : id.Object is BlockTableRecord b && b.GetBlockReferenceIds(true, true).Count > 0);
        }

        public void Dispose() { }
    }
}
