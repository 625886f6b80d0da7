// Stand-in for the CAD host's API (Autodesk.AutoCAD.*), written from the plug-in's own calls only.
// The database keeps its objects in memory; what a transaction adds is taken back unless it commits.
using System;
using System.Collections;
using System.Collections.Generic;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public delegate void ObjectEventHandler(object sender, ObjectEventArgs e);
    public delegate void WblockNoticeEventHandler(object sender, WblockNoticeEventArgs e);

    public enum OpenMode { ForRead, ForWrite }

    public enum AttachmentPoint { BottomLeft = 7, BaseLeft = 10 }

    public class ObjectEventArgs : EventArgs
    {
        public ObjectEventArgs(DBObject dbObject) { DBObject = dbObject; }
        public DBObject DBObject { get; }
    }

    public class WblockNoticeEventArgs : EventArgs { }

    public struct ObjectId
    {
        internal ObjectId(long handle) { Handle = handle; }
        internal long Handle { get; }
        public static ObjectId Null { get { return new ObjectId(0); } }
        public bool IsNull { get { return Handle == 0; } }
        public override string ToString() { return "(" + Handle + ")"; }
    }

    public class LayoutManager { }

    public class DBObject
    {
        public ObjectId ObjectId { get; internal set; }
        public ObjectId OwnerId { get; internal set; }
        public Database Database { get; internal set; }
    }

    public class Entity : DBObject
    {
        public string Layer { get; set; } = "0";
    }

    public class DBText : Entity
    {
        public string TextString { get; set; } = "";
        public double Height { get; set; }
        public AttachmentPoint Justify { get; set; } = AttachmentPoint.BaseLeft;
        public double Rotation { get; set; }
        public double Oblique { get; set; }
        public Point3d Position { get; set; }
        public Point3d AlignmentPoint { get; set; }
        public ObjectId TextStyleId { get; set; }
        public double WidthFactor { get; set; } = 1.0;
    }

    public class SymbolTable : DBObject
    {
        private readonly Dictionary<string, ObjectId> records = new Dictionary<string, ObjectId>(StringComparer.OrdinalIgnoreCase);
        public bool Has(string name) { return records.ContainsKey(name); }
        public ObjectId this[string name] { get { return records[name]; } }
        internal void Add(string name, ObjectId id) { records.Add(name, id); }
    }

    public class BlockTable : SymbolTable { }

    public class TextStyleTable : SymbolTable { }

    public class TextStyleTableRecord : DBObject { }

    public class BlockTableRecord : DBObject, IEnumerable<ObjectId>
    {
        public const string ModelSpace = "*Model_Space";
        private readonly List<ObjectId> entities = new List<ObjectId>();

        public ObjectId AppendEntity(Entity entity)
        {
            ObjectId id = Database.Add(entity);
            entity.OwnerId = ObjectId;
            entities.Add(id);
            return id;
        }

        internal void Remove(ObjectId id) { entities.Remove(id); }
        public IEnumerator<ObjectId> GetEnumerator() { return entities.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Database
    {
        private readonly Dictionary<long, DBObject> objects = new Dictionary<long, DBObject>();
        private long nextHandle = 1;

        public Database()
        {
            TransactionManager = new TransactionManager(this);
            BlockTable blocks = new BlockTable();
            BlockTableId = Add(blocks);
            blocks.Add(BlockTableRecord.ModelSpace, Add(new BlockTableRecord()));
            TextStyleTable styles = new TextStyleTable();
            TextStyleTableId = Add(styles);
            styles.Add("Standard", Add(new TextStyleTableRecord()));
        }

        public TransactionManager TransactionManager { get; }
        public ObjectId BlockTableId { get; }
        public ObjectId TextStyleTableId { get; }
        public event ObjectEventHandler ObjectOpenedForModify;
        public event WblockNoticeEventHandler WblockNotice;

        /// <summary>Raised by the host as it begins to write a block out of this drawing.</summary>
        public void OnWblockNotice() { WblockNotice?.Invoke(this, new WblockNoticeEventArgs()); }

        internal ObjectId Add(DBObject dbObject)
        {
            dbObject.ObjectId = new ObjectId(nextHandle++);
            dbObject.Database = this;
            objects.Add(dbObject.ObjectId.Handle, dbObject);
            return dbObject.ObjectId;
        }

        internal void Erase(DBObject dbObject)
        {
            objects.Remove(dbObject.ObjectId.Handle);
            if (!dbObject.OwnerId.IsNull) ((BlockTableRecord)objects[dbObject.OwnerId.Handle]).Remove(dbObject.ObjectId);
        }

        /// <summary>Opening an object for write raises ObjectOpenedForModify.</summary>
        internal DBObject Open(ObjectId id, OpenMode mode)
        {
            DBObject dbObject = objects[id.Handle];
            if (mode == OpenMode.ForWrite) ObjectOpenedForModify?.Invoke(this, new ObjectEventArgs(dbObject));
            return dbObject;
        }
    }

    public class TransactionManager
    {
        private readonly Database database;
        internal TransactionManager(Database database) { this.database = database; }
        public Transaction StartTransaction() { return new Transaction(database); }
    }

    public class Transaction : IDisposable
    {
        private readonly Database database;
        private readonly List<DBObject> added = new List<DBObject>();
        private bool committed;

        internal Transaction(Database database) { this.database = database; }

        public DBObject GetObject(ObjectId id, OpenMode mode) { return database.Open(id, mode); }

        public void AddNewlyCreatedDBObject(DBObject dbObject, bool add)
        {
            if (add) added.Add(dbObject);
        }

        public void Commit() { committed = true; }

        /// <summary>Without a commit, the objects this transaction added leave the database again.</summary>
        public void Dispose()
        {
            if (!committed) added.ForEach(database.Erase);
            added.Clear();
        }
    }
}
