// Stand-in for the CAD host (Autodesk.AutoCAD.*): an in-memory drawing kept as a list of objects by
// handle and saved as JSON, transactions that change it in place (no undo), and an editor that reads
// the user's answers from a TextReader and writes to a TextWriter. Only the members that src/ calls.
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Newtonsoft.Json;

namespace Autodesk.AutoCAD.Runtime
{
    [AttributeUsage(AttributeTargets.Method)]
    public class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName) { GlobalName = globalName; }
        public string GlobalName { get; }
    }
}

namespace Autodesk.AutoCAD.Geometry
{
    public readonly record struct Point2d(double X, double Y);
}

namespace Autodesk.AutoCAD.DatabaseServices
{
    public record struct ObjectId(long Handle);

    public enum OpenMode { ForRead, ForWrite }

    public abstract class DBObject
    {
        public ObjectId Id { get; set; }
    }

    public abstract class Entity : DBObject { }

    public class Polyline : Entity
    {
        public List<Point2d> Vertices { get; set; } = new();

        /// <summary>
        /// Only the point is stored, and the bulge and the start and end widths are dropped,
        /// whereas an AutoCAD polyline keeps them for each vertex.
        /// </summary>
        public void AddVertexAt(int index, Point2d point, double bulge, double startWidth, double endWidth)
            => Vertices.Insert(index, point);
    }

    // Model space: every entity of the drawing stands in it, so it is not stored itself.
    public class BlockTableRecord : DBObject
    {
        readonly Database _database;
        internal BlockTableRecord(Database database) { _database = database; }
        public ObjectId AppendEntity(Entity entity) => _database.Add(entity);
    }

    public class Database
    {
        static readonly JsonSerializerSettings Format = new() { TypeNameHandling = TypeNameHandling.Auto, Formatting = Formatting.Indented };

        public string CoordinateSystemCode { get; set; }
        public List<DBObject> Objects { get; set; } = new();
        /// <summary>
        /// This is always handle 0, whatever space is current, whereas AutoCAD returns the id of
        /// the current model or paper space record.
        /// </summary>
        [JsonIgnore] public ObjectId CurrentSpaceId => new(0);
        [JsonIgnore] public TransactionManager TransactionManager => new(this);

        public static Database Load(string path) => JsonConvert.DeserializeObject<Database>(File.ReadAllText(path), Format);
        public void Save(string path) => File.WriteAllText(path, JsonConvert.SerializeObject(this, Format));

        internal DBObject GetObject(ObjectId id) => id == CurrentSpaceId ? new BlockTableRecord(this)
            : Objects.Find(o => o.Id == id) ?? throw new KeyNotFoundException($"No object with handle {id.Handle}.");

        internal ObjectId Add(DBObject obj)
        {
            obj.Id = new ObjectId(Objects.Select(o => o.Id.Handle).DefaultIfEmpty().Max() + 1);
            Objects.Add(obj);
            return obj.Id;
        }

        internal void Erase(ObjectId id) => Objects.RemoveAll(o => o.Id == id);
    }

    public record TransactionManager(Database Database)
    {
        public Transaction StartTransaction() => new(Database);
    }

    public class Transaction : IDisposable
    {
        readonly Database _database;
        internal Transaction(Database database) { _database = database; }
        /// <summary>
        /// The OpenMode argument is ignored here, so any object can be changed, whereas AutoCAD
        /// throws when an object opened ForRead is modified.
        /// </summary>
        public DBObject GetObject(ObjectId id, OpenMode mode) => _database.GetObject(id);
        public void AddNewlyCreatedDBObject(DBObject obj, bool add) { }
        public void Commit() { }
        /// <summary>
        /// Commit and Dispose do nothing, so changes stay in the drawing even if Commit is never
        /// called, whereas AutoCAD aborts and rolls back a transaction that is disposed without a
        /// commit.
        /// </summary>
        public void Dispose() { }
    }
}

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus { OK, Cancel }

    public record PromptEntityResult(PromptStatus Status, ObjectId ObjectId);

    public record PromptIntegerResult(PromptStatus Status, int Value);

    public class PromptIntegerOptions
    {
        public PromptIntegerOptions(string message) { Message = message; }
        public string Message { get; }
        public bool AllowZero { get; set; }
        public bool AllowNegative { get; set; }
        public int UpperLimit { get; set; }
    }

    public class Editor
    {
        readonly TextReader _input;
        readonly TextWriter _output;

        public Editor(TextReader input, TextWriter output) { _input = input; _output = output; }

        public void WriteMessage(string message, params object[] parameter) => _output.Write(message, parameter);

        /// <summary>
        /// The user types a handle number instead of picking an object, and the number is not
        /// checked against the drawing, unlike AutoCAD's pick, which only returns an existing
        /// entity.
        /// </summary>
        public PromptEntityResult GetEntity(string message)
        {
            long handle = 0;
            PromptStatus status = Ask(message, line => long.TryParse(line, out handle));
            return new PromptEntityResult(status, new ObjectId(handle));
        }

        public PromptIntegerResult GetInteger(PromptIntegerOptions options)
        {
            int value = 0;
            PromptStatus status = Ask(options.Message, line => int.TryParse(line, out value)
                && (value != 0 || options.AllowZero) && (value >= 0 || options.AllowNegative) && value <= options.UpperLimit);
            return new PromptIntegerResult(status, value);
        }

        // Prompts until a line is valid; an empty line or the end of input cancels.
        PromptStatus Ask(string message, Func<string, bool> valid)
        {
            while (true)
            {
                _output.Write(message);
                string line = _input.ReadLine()?.Trim();
                if (string.IsNullOrEmpty(line))
                    return PromptStatus.Cancel;
                if (valid(line))
                    return PromptStatus.OK;
                _output.Write("\nInvalid value.");
            }
        }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices
{
    public record Document(Editor Editor, Database Database);

    public class DocumentCollection
    {
        public Document MdiActiveDocument { get; set; }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new();
    }
}
