using OSGeo.MapGuide;

namespace Civil3DSample
{
    /// <summary>
    /// Helper class to do point conversions between projected coords to lat long
    /// </summary>
    class PointConverter
    {
        /// <summary>
        /// Converts a point from lat long to projected coordinates
        /// </summary>
        /// <param name="point_LL84">Point in LL84 format</param>
        /// <returns>Converted Point from Lat Long to projected coordinates</returns>
        public static Autodesk.AutoCAD.Geometry.Point2d ConvertPointCoordinate(Autodesk.AutoCAD.Geometry.Point2d point_LL84)
        {
            // transform CS
            MgCoordinate point_zone = CSTransform.Transform(point_LL84.X, point_LL84.Y);

            return new Autodesk.AutoCAD.Geometry.Point2d(point_zone.X, point_zone.Y);
        }

        /// <summary>
        /// Built from the active drawing's coordinate system and reused while that code stays the same.
        /// </summary>
        private static MgCoordinateSystemTransform _cstransform = null;
        private static string _cstransformCode = null;
        
        /// <summary>
        /// Gets the Transform to use for coordinate conversions
        /// </summary>
        private static MgCoordinateSystemTransform CSTransform
        {
            get
            {
                // Get drawing coordinate info
                Autodesk.Civil.ApplicationServices.CivilDocument civ3Ddoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;

                // Get Drawing CS
                string drawingCSCode = civ3Ddoc.Settings.DrawingSettings.UnitZoneSettings.CoordinateSystemCode;

                if (_cstransform != null && _cstransformCode == drawingCSCode)
                    return _cstransform;

                // Set transform
                MgCoordinateSystemFactory cs_factory = new MgCoordinateSystemFactory();
                // Fails when the drawing has no coordinate system code set, so the drawing must be
                // assigned one before import.
                MgCoordinateSystem drawing_cs = cs_factory.CreateFromCode(drawingCSCode);
                MgCoordinateSystem LL84_cs = cs_factory.CreateFromCode("LL84");
                // Maps LL84 longitude/latitude into the drawing's coordinate system, the direction
                // ConvertPointCoordinate relies on.
                _cstransform = cs_factory.GetTransform(LL84_cs, drawing_cs);
                _cstransformCode = drawingCSCode;

                return _cstransform;
            }
        }
    }
}
