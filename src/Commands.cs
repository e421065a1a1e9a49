/*
 * Adds two AutoCAD commands. testParcel gives a picked parcel the drawing's first parcel style.
 * importIW360Alignment signs in with OAuth, lists InfraWorks 360 models and their roads, and turns
 * the chosen roads into Civil 3D alignments. Static fields keep the sign-in, service, model list,
 * chosen model id and loaded roads between runs in the session, and the road list is dropped when
 * a different model is picked. CreateCivil3DAlignment converts each road's coordinates to drawing
 * coordinates through PointConverter, builds a polyline in the current space and creates an
 * alignment from it.
 */
using System.Collections.Generic;
using Autodesk.Adn.InfraworksService.Models;
using Autodesk.Adn.InfraworksService.Service;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;

namespace Civil3DSample
{
    public class Commands
    {
        /// <summary>
        /// Simple command to test that ObjectDBX assemblies load correctly by setting a parcel
        /// style
        /// </summary>
        [CommandMethod("testParcel")]
        public static void CmdTestParcel()
        {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            // Set up the Database object
            Database db = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
            CivilDocument cdoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;
            // Open the Transaction Manager
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // Select parcel
                PromptEntityResult selection = ed.GetEntity("Select parcel: ");
                if (selection.Status != PromptStatus.OK)
                    return;
                // The as cast gives null for an entity that is not a parcel. Returning then
                // disposes the transaction without a commit, so nothing changes.
                Parcel parcel = tr.GetObject(selection.ObjectId, OpenMode.ForWrite) as Parcel;
                if (parcel == null)
                    return;
                parcel.StyleId = cdoc.Styles.ParcelStyles[0];
                tr.Commit();
            }
        }

        /// <summary>
        /// These caches are kept once loaded and are not cleared afterwards, so changes
        /// made on the service after they load are not seen until the session restarts.
        /// </summary>
        static Autodesk.Adn.OAuthentication.OAuthService _oauth = null;
        static Autodesk.Adn.InfraworksService.Service.InfraworksRestService _iw360 = null;
        static List<ModelInfo> _models = null;
        /// <summary>
        /// Holds the id of the model whose roads are in _roads, so a later run can tell whether
        /// that cache still applies.
        /// </summary>
        static int _modelId = 0;
        static List<Road> _roads = null;

        [CommandMethod("importIW360Alignment")]
        public static void CmdImportIW360Alignment()
        {
            // Authentication runs until it succeeds; a failed sign-in is asked again on the next call.
            if (_oauth == null)
            {
                _oauth = new Autodesk.Adn.OAuthentication.OAuthService(IW360Constants.CONSUMER_KEY, IW360Constants.CONSUMER_SECRET, IW360Constants.BASE_OAUTH_URL);
                bool isAuthenticated = _oauth.StartOAuth();
                if (!isAuthenticated)
                {
                    // Clearing the field makes the next run build a new service and ask for
                    // sign-in again, instead of reusing a failed one.
                    _oauth = null;
                    return;
                }
            }
            // The REST service is built on _oauth, so it can only be created after sign-in
            // succeeds.
            if (_iw360 == null)
                _iw360 = new InfraworksRestService(_oauth);

            if (_models == null)
                _models = _iw360.GetModels();

            // After the loop, i equals the number of models and becomes the prompt's upper limit.
            // With 3 models only 1 to 3 is accepted, and the 1-based answer maps to index
            // result.Value - 1.
            int i = 0;
            foreach (ModelInfo model in _models)
            {
                ++i;
                ed.WriteMessage("\n{0} - {1}", i, model.name);
            }

            PromptIntegerOptions options = new PromptIntegerOptions("\nEnter model number: ");
            options.AllowZero = false;
            options.AllowNegative = false;
            options.UpperLimit = i;
            var result = ed.GetInteger(options);
            if (result.Status != PromptStatus.OK)
                return;

            // get the model
            var model_info = _models[result.Value - 1];
            // The id arrives as a string, and int.Parse throws if it is not numeric.
            int model_id = int.Parse(model_info.id);

            // Picking a different model drops the cached roads, while picking the same model again
            // reuses them.
            if (model_id != _modelId)
                _roads = null;

            _modelId = model_id;

            if (_roads == null)
            {
                // get roads in model
                var roads_collection = _iw360.GetItemsByClass(_modelId, "roads");
                // _roads stays null on this path, so the next run tries the load again.
                if (roads_collection == null)
                {
                    ed.WriteMessage("\nCould not load roads. Please try again.");
                    return;
                }

                _roads = new List<Road>();

                foreach (var item in roads_collection.items)
                {
                    int itemId = int.Parse(item.id);
                    Road r = _iw360.GetModelItem<Road>(_modelId, "roads", "roads", itemId);

                    // Unnamed roads are skipped because the road name becomes the alignment name.
                    if (string.IsNullOrWhiteSpace(r.name))
                        continue;

                    _roads.Add(r);
                    // Count > 2 becomes true right after the third named road is added, so at most
                    // three roads are kept.
                    if (_roads.Count > 2)
                        break;
                }
            }

            i = 0;
            foreach (var r in _roads)
            {
                ++i;
                ed.WriteMessage("\n{0} - {1} (ID: {2})", i, r.name, r.id);
            }

            options = new PromptIntegerOptions("\nEnter road number: ");
            // Zero is allowed here and means every listed road. With 3 roads, 0 creates three
            // alignments and 2 creates one from _roads[1].
            options.AllowZero = true;
            options.AllowNegative = false;
            options.UpperLimit = i;
            result = ed.GetInteger(options);
            if (result.Status != PromptStatus.OK)
                return;

            // create alignment
            if (result.Value == 0)
            {
                foreach (var r in _roads)
                    CreateCivil3DAlignment(r);
            }
            else
            {
                CreateCivil3DAlignment(_roads[result.Value - 1]);
            }
        }

        private static void CreateCivil3DAlignment(Road road)
        {
            // Roads whose geometry is not a LineString are skipped without a message.
            if (road.geometry.Type != Autodesk.Adn.InfraworksService.Models.Geometries.AiwGeometryType.LineString)
                return;

            var road_geom = road.geometry as Autodesk.Adn.InfraworksService.Models.Geometries.AiwLineString;

            // Set up the Database object
            Database db = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;

            // Open the Transaction Manager
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // Create polyline
                Polyline pline = new Polyline();
                int i = 0;
                foreach (var c in road_geom.Coordinates)
                {
                    // Each vertex goes in at index i, which appends the points in order. A bulge
                    // of 0 and widths of 0 give straight segments.
                    pline.AddVertexAt(i, PointConverter.ConvertPointCoordinate(new Point2d(c.X, c.Y)), 0, 0, 0);
                    ++i;
                }

                // Add to current space
                BlockTableRecord btr = tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;
                btr.AppendEntity(pline);
                // AppendEntity gives the polyline its ObjectId, which PlineId needs, and
                // registering it keeps it tracked by this transaction.
                tr.AddNewlyCreatedDBObject(pline, true);

                // Create Civil 3D alignment
                var options = new PolylineOptions();
                options.EraseExistingEntities = true;
                options.PlineId = pline.Id;

                CivilDocument civil_doc = CivilDocument.GetCivilDocument(db);

                try
                {
                    // Takes the road name, an empty site name, layer "0", and the style and label
                    // set named in the last two arguments.
                    Alignment.Create(civil_doc, options, road.name, string.Empty, "0",
                        "Basic", "Major and Minor only");
                }
                catch (System.Exception ex)
                {
                    // A failure is only reported, and the commit below still runs, so the polyline
                    // is kept.
                    ed.WriteMessage("\nCould not create {0}: {1}", road.name, ex.Message);
                }

                tr.Commit();
            }

        }

        private static Editor ed
        {
            get
            {
                // Read on every access, so it always uses the document that is active at that
                // moment.
                return Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            }
        }
    }
}
