// Stand-in for the civil design layer (Autodesk.Civil.*): the civil view of a drawing of the CAD host
// stand-in, its parcel styles and coordinate system code, parcels, and alignments built from polylines.
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices.Styles;

namespace Autodesk.Civil.ApplicationServices
{
    public static class CivilApplication
    {
        public static CivilDocument ActiveDocument
            => CivilDocument.GetCivilDocument(AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database);
    }

    public class CivilDocument
    {
        CivilDocument(Database database) { Database = database; }
        internal Database Database { get; }
        public static CivilDocument GetCivilDocument(Database database) => new(database);
        public StylesRoot Styles => new(Database);
        public SettingsRoot Settings => new(Database);
    }

    public record StylesRoot(Database Database)
    {
        public ParcelStyleCollection ParcelStyles => new(Database);
    }

    public record ParcelStyleCollection(Database Database)
    {
        public ObjectId this[int index] => Database.Objects.OfType<ParcelStyle>().ElementAt(index).Id;
    }

    public record SettingsRoot(Database Database)
    {
        public SettingsDrawing DrawingSettings => new(Database);
    }

    public record SettingsDrawing(Database Database)
    {
        public SettingsUnitZone UnitZoneSettings => new(Database);
    }

    public record SettingsUnitZone(Database Database)
    {
        public string CoordinateSystemCode => Database.CoordinateSystemCode;
    }
}

namespace Autodesk.Civil.DatabaseServices.Styles
{
    public class ParcelStyle : DBObject
    {
        public string Name { get; set; }
    }
}

namespace Autodesk.Civil.DatabaseServices
{
    public class Parcel : Entity
    {
        public string Name { get; set; }
        public ObjectId StyleId { get; set; }
    }

    public class PolylineOptions
    {
        public bool EraseExistingEntities { get; set; }
        public ObjectId PlineId { get; set; }
    }

    public class Alignment : Entity
    {
        public string Name { get; set; }
        public string Layer { get; set; }
        public string StyleName { get; set; }
        public string LabelSetName { get; set; }
        public List<Point2d> Vertices { get; set; }

        /// <summary>
        /// siteName is ignored here, whereas Civil 3D places the new alignment in the named site.
        /// </summary>
        public static ObjectId Create(CivilDocument document, PolylineOptions options, string name, string siteName,
            string layer, string style, string labelSet)
        {
            Database database = document.Database;
            if (database.Objects.OfType<Alignment>().Any(a => a.Name == name))
                throw new ArgumentException($"The drawing already has an alignment named {name}.");
            var polyline = (Polyline)database.GetObject(options.PlineId);
            var alignment = new Alignment { Name = name, Layer = layer, StyleName = style, LabelSetName = labelSet, Vertices = polyline.Vertices.ToList() };
            ObjectId id = database.Add(alignment);
            if (options.EraseExistingEntities)
                database.Erase(options.PlineId);
            return id;
        }
    }
}
