// Replacement for the coordinate-system library (OSGeo.MapGuide): codes LL84 and UTM84-<zone><N|S>,
// the maths handed on to ProjNET.
using System.Text.RegularExpressions;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;

namespace OSGeo.MapGuide
{
    public class MgCoordinateSystem
    {
        internal MgCoordinateSystem(CoordinateSystem system) { System = system; }
        internal CoordinateSystem System { get; }
    }

    public record MgCoordinate(double X, double Y);

    public class MgCoordinateSystemTransform
    {
        readonly MathTransform _transform;
        internal MgCoordinateSystemTransform(MathTransform transform) { _transform = transform; }

        public MgCoordinate Transform(double x, double y)
        {
            var (tx, ty) = _transform.Transform(x, y);
            return new MgCoordinate(tx, ty);
        }
    }

    public class MgCoordinateSystemFactory
    {
        /// <summary>
        /// Any other code throws here, whereas MapGuide's factory resolves any code in its
        /// coordinate system dictionary.
        /// </summary>
        public MgCoordinateSystem CreateFromCode(string code)
        {
            if (code == "LL84")
                return new MgCoordinateSystem(GeographicCoordinateSystem.WGS84);
            Match utm = Regex.Match(code ?? "", @"^UTM84-(\d+)([NS])$");
            int zone = utm.Success ? int.Parse(utm.Groups[1].Value) : 0;
            if (zone < 1 || zone > 60)
                throw new ArgumentException($"Unknown coordinate system code '{code}'.");
            return new MgCoordinateSystem(ProjectedCoordinateSystem.WGS84_UTM(zone, utm.Groups[2].Value == "N"));
        }

        public MgCoordinateSystemTransform GetTransform(MgCoordinateSystem source, MgCoordinateSystem target)
            => new(new CoordinateTransformationFactory().CreateFromCoordinateSystems(source.System, target.System).MathTransform);
    }
}
