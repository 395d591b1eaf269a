/*
 * Builds terrain cross-section outputs in ArcMap from one selected polyline and a raster elevation
 * layer, segment by segment. CreateTopoProfileBresenham walks each segment cell by cell and writes
 * a profile polyline whose X is distance along the line and whose Y is the scaled raster value,
 * plus points from a second layer that lie on the line, with their attributes copied.
 * NCreateProfile samples each segment into the static lists of CSFunctions, smooths the result and
 * writes it as a profile line. Intersections writes only the on-line points with one ID field. The
 * CSFunctions lists, the txtYes flag and the step fields are shared state, so ClearLists is called
 * before and after a run.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.DataSourcesRaster;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.Framework;

namespace OAToolsLib
{
    /// <summary>
    /// Static helpers and tool entry points; no instance state is kept here, only the static
    /// members of CSFunctions.
    /// </summary>
    public class CSToolsClass
    {
        /// <summary>
        /// Creates the shapefile "&lt;name&gt;_CS_profile_points" in the focus map's spatial
        /// reference, but adds it to the map as "&lt;name&gt;_CS_points". It then stores one point
        /// feature for each entry of coordsList, using only the entries' elements 0 and 1.
        /// </summary>
        private static void CreatePointShpFromList(IMxDocument mxdoc, IFeatureWorkspace fws, string outLineLayerName, List<double[]> coordsList)
        {
            IFeatureClass outFC = CSBasicClass.CreatePointShapefile(fws, outLineLayerName + "_CS_profile_points", mxdoc.FocusMap.SpatialReference);
            if (outFC != null)
            {
                CSBasicClass.AddSHPToArcMap(outFC, outLineLayerName + "_CS_points", mxdoc);

                for (int i = 0; i < coordsList.Count; i++)
                {
                    IPoint pnt = new PointClass();
                    pnt.X = coordsList[i][0];
                    pnt.Y = coordsList[i][1];

                    IFeature fc = outFC.CreateFeature();
                    fc.Shape = pnt as IGeometry;
                    fc.Store();
                }
            }
            else
                MessageBox.Show("new point feature class couldn't be created.");
        }

        /// <summary>
        /// Same as CreatePointShpFromList, but writes into a feature class that already exists. A
        /// null class only shows a message, and each entry needs at least two elements.
        /// </summary>
        private static void CreatePointsFromList(IFeatureClass outTopoPointFC, List<double[]> coordsList)
        {
            if (outTopoPointFC != null)
            {
                for (int i = 0; i < coordsList.Count; i++)
                {
                    IPoint pnt = new PointClass();
                    pnt.X = coordsList[i][0];
                    pnt.Y = coordsList[i][1];

                    IFeature fc = outTopoPointFC.CreateFeature();
                    fc.Shape = pnt as IGeometry;
                    fc.Store();
                }
            }
            else
                MessageBox.Show("new point feature class couldn't be created.");
        }

        /// <summary>
        /// Like CreatePointsFromList, and also writes attsList[i] into field idx of the i-th point.
        /// attsList must have at least as many entries as coordsList, or indexing fails.
        /// Intersections calls this only when both counts are equal.
        /// </summary>
        private static void CreatePointsFromList2(IFeatureClass outTopoPointFC, List<double[]> coordsList, List<object> attsList, int idx)
        {
            
            if (outTopoPointFC != null)
            {
                for (int i = 0; i < coordsList.Count; i++)
                {
                    IPoint pnt = new PointClass();
                    pnt.X = coordsList[i][0];
                    pnt.Y = coordsList[i][1];

                    IFeature fc = outTopoPointFC.CreateFeature();
                    fc.Shape = pnt as IGeometry;
                    fc.set_Value(idx, attsList[i]);
                    fc.Store();
                }
            }
            else
                MessageBox.Show("new point feature class couldn't be created.");
            
        }

        /// <summary>
        /// Each coordinate entry needs four elements: [0] and [1] give the point, and [2] and [3]
        /// are written to fields idx1 and idx2.
        /// </summary>
        public static void CreatePointsFromList3(IFeatureClass outTopoPointFC, List<double[]> coordsList, int idx1, int idx2)
        {
            if (outTopoPointFC != null)
            {
                for (int i = 0; i < coordsList.Count; i++)
                {
                    IPoint pnt = new PointClass();
                    pnt.X = coordsList[i][0];
                    pnt.Y = coordsList[i][1];

                    IFeature fc = outTopoPointFC.CreateFeature();
                    fc.Shape = pnt as IGeometry;
                    fc.set_Value(idx1, coordsList[i][2]);
                    fc.set_Value(idx2, coordsList[i][3]);
                    fc.Store();
                }
            }
            else
                MessageBox.Show("new point feature class couldn't be created.");
        }

        /// <summary>
        /// Stores the whole collection as a single multipoint feature, so pcol must have been built
        /// as a multipoint, as CreatePointColMultiPoint does. The file name ends in
        /// "_CS_profile_mpoints" and the layer name in "_CS_mPoints".
        /// </summary>
        private static void CreateMultiPointFromList(IMxDocument mxdoc, IFeatureWorkspace fws, string outLineLayerName, IPointCollection pcol)
        {
            IMultipoint mpnt = pcol as IMultipoint;

            IFeatureClass outFC = CSBasicClass.CreateMultiPointShapefile(fws, outLineLayerName + "_CS_profile_mpoints", mxdoc.FocusMap.SpatialReference);
            if (outFC != null)
            {
                CSBasicClass.AddSHPToArcMap(outFC, outLineLayerName + "_CS_mPoints", mxdoc);

                IFeature fc = outFC.CreateFeature();
                fc.Shape = mpnt as IGeometry;
                fc.Store();
            }
            else
                MessageBox.Show("new multipoint feature class couldn't be created.");
        }

        /// <summary>
        /// Writes the point collection as one polyline feature into "&lt;name&gt;_CS_profile" and
        /// shows it as "&lt;name&gt;_CS_line". If the class can't be created it returns without a
        /// message, unlike the point helpers.
        /// </summary>
        private static void CreateProfileLine(IMxDocument mxdoc, IFeatureWorkspace fws, string outLineLayerName, IPointCollection outTopoLinePointCol)
        {
            IFeatureClass outFC = CSBasicClass.CreatePolylineShapefile(fws, outLineLayerName + "_CS_profile", mxdoc.FocusMap.SpatialReference);
            
            if (outFC == null)
                return;

            CSBasicClass.AddSHPToArcMap(outFC, outLineLayerName + "_CS_line", mxdoc);

            IFeature fc = outFC.CreateFeature();
            fc.Shape = outTopoLinePointCol as IGeometry;
            fc.Store();
        }

        /// <summary>
        /// Copies each field definition of the intersect layer into the output class, except
        /// geometry, OID and a field named exactly "Id". Any failure only shows a message, and the
        /// tool then goes on with whatever fields were added.
        /// </summary>
        private static void AddFieldsToCSPoints(IFeatureLayer flayerIntMap, IFeatureClass outIntPointsFC)
        {
            try
            {
                IFields intFlds = flayerIntMap.FeatureClass.Fields;

                for (int f = 0; f < intFlds.FieldCount; f++)
                {
                    if (intFlds.get_Field(f).Type != esriFieldType.esriFieldTypeGeometry && intFlds.get_Field(f).Type != esriFieldType.esriFieldTypeOID && intFlds.get_Field(f).Name != "Id")
                    {
                        CSBasicClass.AddField(outIntPointsFC, intFlds.get_Field(f));
                    }
                }

            }
            catch
            {
                System.Windows.Forms.MessageBox.Show("fields couldn't be added.");
            }
        }

        /// <summary>
        /// outIntPointsList and outIntFIDList are parallel: idx advances once per point, so the
        /// i-th point takes its attributes from the source feature whose OID is outIntFIDList[i].
        /// Each point is stored once with its shape, and again after each copied value. Any error
        /// is rethrown with a message that names CreateTopoProfile.
        /// </summary>
        private static void CreateCSPointsAttributes(IFeatureLayer flayerIntMap, List<Point> outIntPointsList, List<int> outIntFIDList, IFeatureClass outIntPointsFC)
        {
            IFeature fc = null;
            int idx = 0;
            try
            {
                foreach (IPoint pnt in outIntPointsList)
                {
                    fc = outIntPointsFC.CreateFeature();
                    fc.Shape = pnt as IGeometry;
                    fc.Store();


                    for (int f = 0; f < outIntPointsFC.Fields.FieldCount;f++)
                    {
                        // Uses the same exclusions as AddFieldsToCSPoints, so only the copied
                        // fields are filled.
                        if (outIntPointsFC.Fields.get_Field(f).Type != esriFieldType.esriFieldTypeGeometry && outIntPointsFC.Fields.get_Field(f).Type != esriFieldType.esriFieldTypeOID && outIntPointsFC.Fields.get_Field(f).Name != "Id")
                        {

                            string name = outIntPointsFC.Fields.get_Field(f).Name;
                            // The output and source field indexes can differ because geometry and
                            // OID fields are skipped, so the source index is found by name. A name
                            // missing from the source gives -1, the read then fails, and the catch
                            // below rethrows.
                            int fld = Convert.ToInt32(flayerIntMap.FeatureClass.FindField(name));
                            // The source feature is fetched again for every copied field.
                            object val = flayerIntMap.FeatureClass.GetFeature(outIntFIDList[idx]).get_Value(fld);
                            fc.set_Value(f, val);
                            fc.Store();
                        }
                    }
                    idx++;
                }
            }
            catch(Exception exc)
            {
                throw new Exception(exc.Message + "\r\nError in CSToolsClass class.CreateTopoProfile. Points couldn't be added to the feature class from the point list and attributtes weren't filled.");
            }
        }

        /// <summary>
        /// Checks in order that the line layer exists, is a polyline layer and has exactly one
        /// selected feature, that the raster layer exists, and that the intersect layer exists. Any
        /// failure shows a message and stops. Output shapefiles go to the folder of the intersect
        /// layer. hStep carries the profile distance from one segment to the next, so the
        /// per-segment profiles join into one continuous line.
        /// </summary>
        public static void CreateTopoProfileBresenham(IMxDocument mxdoc,
                                                   string csLineLayerName,
                                                   string dmrLayerName,
                                                   double exag,
                                                   string outLineLayerName,
                                                   string intersectLayerName)
        {

            IMap map = CSBasicClass.GetMap(mxdoc);
            IFeatureLayer flayerCSLineMap = CSBasicClass.GetLayerByName2(csLineLayerName, map) as IFeatureLayer;

            if (flayerCSLineMap == null)
            {
                MessageBox.Show("Layer with specified name wasn't found: " + csLineLayerName);
                return;
            }

            if (flayerCSLineMap.FeatureClass.ShapeType != esriGeometryType.esriGeometryPolyline)
            {

                MessageBox.Show("it is not polyline geometry, select polyline!");
                return;
            }

            ISelectionSet mySelSet = CSBasicClass.GetSelSet(flayerCSLineMap);
            int featCount = CSBasicClass.SelFeatCount(mySelSet);
            if (featCount != 1)
            {
                MessageBox.Show("number of selected features must be 1!");
                return;
            }

            IFeature myFeat = CSBasicClass.GetSelectedFeature(mySelSet);

            IPolyline outputPolyline = myFeat.Shape as IPolyline;
            double outputPolylineLengthM = outputPolyline.Length;
            ISegmentCollection Segcol = outputPolyline as ISegmentCollection;

            ISegment Seg;
            int SegCount = Segcol.SegmentCount;

            ///dmr
            ILayer dmrLayerMap = CSBasicClass.GetLayerByName2(dmrLayerName, map);
            if (dmrLayerMap == null)
            {
                MessageBox.Show("Layer with specified name wasn't found: " + dmrLayerName);
                return;
            }
            IRasterLayer raslayer0 = dmrLayerMap as IRasterLayer;
            IRaster2 raster2 = raslayer0.Raster as IRaster2;
            IRasterProps rasterprops = raster2 as IRasterProps;

            // Mean cell width (X) and height (Y) in map units; one cell is the step length of the
            // walk below.
            IPnt cellSize2 = rasterprops.MeanCellSize();

            ILayer intersectLayerMap = CSBasicClass.GetLayerByName2(intersectLayerName, map);
            if (intersectLayerMap == null)
            {
                MessageBox.Show("Layer with specified name wasn't found: " + intersectLayerName);
                return;
            }

            IWorkspaceFactory SHPWorkspaceFactory = CSBasicClass.SHPWorkspaceFactory();
            IFeatureWorkspace pFWS = CSBasicClass.FeatureWorkspace(SHPWorkspaceFactory, CSBasicClass.GetPathForALayer(intersectLayerMap));

            IFeatureLayer flayerIntMap = intersectLayerMap as IFeatureLayer;


            // hStep is the profile distance already covered by earlier segments. outIntPointsList
            // and outIntFIDList grow together, one entry per accepted intersection point.
            double azimuth = 0;
            double bearing = 0;
            double outfPX = 0;
            double hStep = 0;
            IPointCollection topoLinePointCol = new PolylineClass();
            IPoint topoLinePoint = new PointClass();
            List<Point> outIntPointsList = new List<Point>();
            List<int> outIntFIDList = new List<int>();
            object heightObj = null;
            IFeatureCursor pCursor = null;
            IFeature pFeature = null;
            IPoint pPoint = null;
            double disX = 0;
            double disLine = 0;

            for (int i = 0; i < SegCount; i++)
            {
                Seg = Segcol.get_Segment(i);
                ILine line1 = Seg as ILine;

                // The azimuth is turned into degrees using 3.1415 for pi. GetBearing signals
                // failure with -1, which ends the whole tool.
                azimuth = CSBasicClass.Get_Azimuth(line1) * 180/3.1415;
                bearing = CSBasicClass.GetBearing(azimuth);
                if (bearing == -1)
                {

                    System.Windows.Forms.MessageBox.Show("Error in CSBasicClass.GetBearing.");
                    return;
                }

                int w = 0;
                double fPX = Seg.FromPoint.X;
                double fPY = Seg.FromPoint.Y;
                // Moves the start along the segment to the first cell with a nonzero value; w is
                // the number of unit steps taken, and 0 if the start cell already has data.
                MoveFromPoint(Seg, raster2, bearing, ref fPX, ref fPY, out w);
                MoveFromPoint(Seg, raster2, bearing, ref fPX, ref fPY, out w);

                // MoveFromPoint stops once w passes the segment length, so a larger w means no
                // nonzero cell was found. For example, on a 10.5 long segment without data the
                // loop ends at w = 11, and the tool stops.
                if (w > Seg.Length)
                {
                    System.Windows.Forms.MessageBox.Show("Line is outside the selected DMR.");
                    return;
                }

                // Keeps the moved start before the steep swap below can exchange fPX and fPY.
                // Intersection distances are measured from it.
                outfPX = fPX; //from point raster x
                double outfPY = fPY;
                double outtPX = Seg.ToPoint.X; //to point raster x
                double outtPY = Seg.ToPoint.Y; //to point raster y

                // steep means the segment spans more in Y than in X; then the coordinates are
                // swapped so that X is always the axis stepped every cell. For example, (0,0) to
                // (3,10) gives dx 3 and dy 10, so it is steep.
                double dx = Math.Abs(outtPX - fPX);
                double dy = Math.Abs(outtPY - fPY);
                bool steep = dy > dx;

                if (steep)
                {
                    double temp = dx;
                    dx = dy;
                    dy = temp;
                    temp = fPX;
                    fPX = fPY;
                    fPY = temp;
                    temp = outtPX;
                    outtPX = outtPY;
                    outtPY = temp;
                  }

                // Bresenham decision term: its sign picks whether the minor axis moves on this
                // step.
                double error = 2 * dy - dx;
                double X = fPX; //must be a raster coordinate!!!
                double Y = fPY; //must be a raster coordinate!!!

                // The names are crossed: stepX moves Y (the minor axis) and stepY moves X (the
                // major axis). Each is ±1 times a cell size. For example, a non-steep walk from X
                // 100 to X 90 with cell 5 gives Step(100, 90) = -1, so stepY = -5.
                double stepX = Step(fPY, outtPY) * cellSize2.Y;
                double stepY = Step(fPX, outtPX) * cellSize2.X;
                double kk = 0;
                // Runs while X lies between the start and end in either direction, ends included.
                // With start 100, end 90 and step -5, X takes the values 100, 95 and 90, giving
                // three samples.
                while ((X <= outtPX && X >= fPX) || (X >= outtPX && X <= fPX))
                {
                    if (steep)
                    {
                        // In a steep walk X and Y hold swapped coordinates, so they are passed
                        // back as (Y, X) to sample at the real map position.
                        heightObj = CSBasicClass.GetPixelValue(raster2, Y, X);
                        // A value of 0 is treated as no data and adds no profile vertex.
                        if (Convert.ToDouble(heightObj) != 0)
                        {
                            // Profile distance is hStep plus kk cells divided by the cosine of the
                            // bearing. For example, with cell 5, kk = 2 and bearing 60, it is
                            // about hStep + 10 / 0.5 = hStep + 20.
                            topoLinePoint.X = hStep + kk * cellSize2.Y / Math.Cos(bearing * 3.1415 / 180);
                            // Heights are scaled by exag + 1: exag 0 keeps raw heights and exag 1
                            // doubles them. NCreateProfile and the intersection readers multiply
                            // by exag alone.
                            topoLinePoint.Y = (Convert.ToDouble(heightObj)) * (exag + 1); //exag = exaggeration, not zero

                            object before = Type.Missing;
                            object after = Type.Missing;

                            topoLinePointCol.AddPoint(topoLinePoint, ref before, ref after);
                        }
                    }
                    else
                    {
                        heightObj = CSBasicClass.GetPixelValue(raster2, X, Y);
                        if (Convert.ToDouble(heightObj) != 0)
                        {
                            // Non-steep walks divide by the sine instead. At bearing 90 the sine
                            // is about 1, so the distance is hStep + kk × cell.
                            topoLinePoint.X = hStep + kk * cellSize2.X / Math.Sin(bearing * 3.1415 / 180);
                            topoLinePoint.Y = Convert.ToDouble(heightObj) * (exag + 1); //exag = exaggeration

                            object before = Type.Missing;
                            object after = Type.Missing;

                            topoLinePointCol.AddPoint(topoLinePoint, ref before, ref after);

                        }

                    }

                    // kk counts every cell passed, so cells with value 0 still add their distance.
                    kk = kk + 1;
                    X = X + stepY;

                    // A negative error keeps the minor coordinate. Otherwise it moves one cell and
                    // the error drops by 2dx. With dx 10 and dy 4, the error starts at -2, goes to
                    // 6 with no move, and then to -6 with a move.
                    if (error < 0)
                    {
                        error = error + 2 * dy;
                      }
                    else
                    {
                        error = error + 2 * (dy - dx);
                        Y = Y + stepX;
                    }
                }

                try
                {
                    // A cursor with no filter reads every feature of the intersect layer again for
                    // each segment.
                    pCursor = CSBasicClass.FeatureCursor(flayerIntMap.FeatureClass, null, false);
                    while ((pFeature = pCursor.NextFeature()) != null)
                    {
                        pPoint = pFeature.Shape as IPoint;

                        bool onLine = CSBasicClass.PointOnLine(Seg.FromPoint, Seg.ToPoint, pPoint, 1);

                        if (onLine)
                        {
                            // A point at the segment's end, compared to 3 decimals, is not counted
                            // for this segment.
                            if (Math.Round(pPoint.X, 3) != Math.Round(Seg.ToPoint.X, 3) || Math.Round(pPoint.Y, 3) != Math.Round(Seg.ToPoint.Y, 3))
                            {
                                // outfPX and outfPY hold the start after MoveFromPoint and before
                                // the steep swap, so the distance is measured from where the
                                // profile itself begins.
                                disX = Math.Abs(pPoint.X - outfPX);
                                // Distance along the line from the moved start point; an X offset
                                // alone gives 0 on a north-south segment.
                                disLine = OAFunctions.Pythagoras(disX, pPoint.Y - outfPY);

                                Point p = new PointClass();
                                p.X = hStep + disLine;
                                // The height is sampled at the intersection point itself, with the
                                // same exag + 1 scaling as the profile line.
                                p.Y = Convert.ToDouble(CSBasicClass.GetPixelValue(raster2, pPoint.X, pPoint.Y)) * (exag + 1);
                                outIntPointsList.Add(p);
                                // The OID goes at the same index as its point;
                                // CreateCSPointsAttributes reads the two lists back in step.
                                outIntFIDList.Add(Convert.ToInt32(pFeature.OID));
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    throw new Exception(exc.Message + "\r\nError in 'Loop through Intersections in  the map'.");
                }

                // Adds this segment's length less the w units skipped at its start. For example,
                // segments of 100 and 50 with w = 3 on the first make the second start at distance
                // 97.
                hStep = hStep + Seg.Length - w;
            }
            // The profile line is written after all segments, from the vertices collected across
            // every segment.
            CreateProfileLine(mxdoc, pFWS, outLineLayerName, topoLinePointCol);

            IFeatureClass outIntPointsFC = CSBasicClass.CreatePointShapefile(pFWS, outLineLayerName + "_CS_points", map.SpatialReference);
            if (outIntPointsFC != null)
            {
                CSBasicClass.AddSHPToArcMap(outIntPointsFC, outLineLayerName + "_CS_points", mxdoc);

                // Fields must exist before CreateCSPointsAttributes runs, since it walks the
                // output class's field list to decide what to copy.
                AddFieldsToCSPoints(flayerIntMap, outIntPointsFC);
                CreateCSPointsAttributes(flayerIntMap, outIntPointsList, outIntFIDList, outIntPointsFC);
            }
            else
                MessageBox.Show("new point feature class couldn't be created.");

            MessageBox.Show("Finished.");
        }

        /// <summary>
        /// Always starts from segment.FromPoint, ignoring the incoming fPX and fPY. It steps w
        /// units, with the X offset w·sin(alfa) and the Y offset w·cos(alfa), each signed by the
        /// segment's direction. It stops at the first nonzero cell, or once w passes the segment
        /// length. If the start cell is nonzero, w is 0 and fPX and fPY are left unchanged. For
        /// example, with alfa 90 heading east, fPX becomes FromPoint.X + w.
        /// </summary>
        private static void MoveFromPoint(ISegment segment, IRaster2 raster2, double alfa, ref double fPX, ref double fPY, out int w)
        {
            try
            {
                object heightObj = CSBasicClass.GetPixelValue(raster2, segment.FromPoint.X, segment.FromPoint.Y);
                w = 0;

                while (Convert.ToDouble(heightObj) == 0)
                {
                    w = w + 1;
                    fPX = segment.FromPoint.X + w * Math.Sign(segment.ToPoint.X - segment.FromPoint.X) * Math.Sin(alfa * 3.1415 / 180);
                    fPY = segment.FromPoint.Y + w * Math.Sign(segment.ToPoint.Y - segment.FromPoint.Y) * Math.Cos(alfa * 3.1415 / 180);

                    heightObj = CSBasicClass.GetPixelValue(raster2, fPX, fPY);

                    // Bounds the search so that a segment entirely over cells with value 0 still
                    // ends.
                    if (w > segment.Length)
                        break;
                }
            }
            catch (Exception exc)
            {
                throw new Exception(exc.Message + "\r\nError in CSToolsClass.GetFromPoint.");
            }
        }

        /// <summary>
        /// Returns -1 when the value moves down from fP to tP, otherwise 1, including when the two
        /// are equal: Step(5, 5) is 1.
        /// </summary>
        private static double Step(double fP, double tP)
        {
            double step = 0;

            try
            {
                if (fP > tP)
                {
                    step = -1;
                }
                else
                {
                    step = 1;
                }
            }
            catch(Exception exc)
            {
                throw new Exception(exc.Message + "\r\nError in CSToolsClass.Step.");
            }

            return step;
        }

        /// <summary>
        /// Checks the line layer, its single selected feature and the raster layer. Each segment is
        /// then sampled into CSFunctions.mapPoints, passed with the segment start to
        /// CreateProfilePoints, optionally written to text, and cleared. The collected
        /// profilePoints are smoothed into bezierPoints, which become the profile line in the line
        /// layer's folder.
        /// </summary>
        public static void NCreateProfile(IMxDocument mxdoc,
                                                   string csLineLayerName,
                                                   string dmrLayerName,
                                                   double exag,
                                                   string outLineLayerName)
        {
            IMap map = CSBasicClass.GetMap(mxdoc);
            IFeatureLayer flayerCS= CSBasicClass.GetLayerByName2(csLineLayerName, map) as IFeatureLayer;

            if (flayerCS == null)
            {
                MessageBox.Show("Layer with specified name wasn't found: " + csLineLayerName);
                return;
            }

            if (flayerCS.FeatureClass.ShapeType != esriGeometryType.esriGeometryPolyline)
            {

                MessageBox.Show("it is not polyline geometry, select polyline!");
                return;
            }

            ISelectionSet mySelSet = CSBasicClass.GetSelSet(flayerCS);
            int featCount = CSBasicClass.SelFeatCount(mySelSet);
            if (featCount != 1)
            {
                MessageBox.Show("number of selected features must be 1!");
                return;
            }

            IFeature myFeat = CSBasicClass.GetSelectedFeature(mySelSet);

            IPolyline outputPolyline = myFeat.Shape as IPolyline;
            double outputPolylineLengthM = outputPolyline.Length;
            ISegmentCollection Segcol = outputPolyline as ISegmentCollection;

            ISegment Seg;
            int SegCount = Segcol.SegmentCount;

            ///dmr
            ILayer dmrLayerMap = CSBasicClass.GetLayerByName2(dmrLayerName, map);
            if (dmrLayerMap == null)
            {
                MessageBox.Show("Layer with specified name wasn't found: " + dmrLayerName);
                return;
            }
            IRasterLayer raslayer0 = dmrLayerMap as IRasterLayer;
            IRaster2 raster2 = raslayer0.Raster as IRaster2;
            IRasterProps rasterprops = raster2 as IRasterProps;

            IPnt cellSize2 = rasterprops.MeanCellSize();

            bool cont = true;
            // Resets the shared CSFunctions lists so that points from an earlier run are not mixed
            // in.
            CSFunctions.ClearLists();
            // The map points are written segment by segment, into a file started empty here.
            if (CSFunctions.txtYes)
                CSFunctions.WriteTxt3(CSFunctions.mapPoints, CSBasicClass.GetPathForALayer(flayerCS), outLineLayerName + "_mapPoints", null, true, false);

            for (int i = 0; i < SegCount; i++)
            {
                // cont is set false here and passed on to CreateMapPointsFromRaster for each
                // segment.
                if (i == 0)
                    cont = false;

                Seg = Segcol.get_Segment(i);

                double fX = Seg.FromPoint.X;
                double fY = Seg.FromPoint.Y;
                double tX = Seg.ToPoint.X;
                double tY = Seg.ToPoint.Y;

                CSFunctions.CSLength(Math.Abs(fX - tX), Math.Abs(fY - tY));
                // Appends this segment's nonzero raster samples to the shared mapPoints list.
                CreateMapPointsFromRaster(fX, fY, tX, tY, cellSize2.X, cont, raster2, exag);

                CSFunctions.CreateProfilePoints(fX, fY, CSFunctions.mapPoints);
                if (CSFunctions.txtYes)
                    CSFunctions.WriteTxt3(CSFunctions.mapPoints, CSBasicClass.GetPathForALayer(flayerCS), outLineLayerName + "_mapPoints", null, false, true);
                // Clearing after use keeps each segment's samples apart, since
                // CreateMapPointsFromRaster only appends.
                CSFunctions.mapPoints.Clear();
            
            
            }

            // Smoothing is run in two passes. After the first pass only its first three points are
            // kept in bezierPoints, and the rest are smoothed again. A short line that gives fewer
            // than three points keeps the first pass alone.
            CSFunctions.CreateBezierPoints6(CSFunctions.profilePoints, 6);
            // ppp is a separate list holding the same first-pass point arrays, so trimming
            // bezierPoints leaves it whole.
            List<double[]> ppp = new List<double[]>();
            foreach (double[] pnt in CSFunctions.bezierPoints)
                ppp.Add(pnt);

            if (CSFunctions.bezierPoints.Count >= 3)
            {
                // For example, if the first pass gives 10 points, bezierPoints keeps indexes 0 to
                // 2 and ppp keeps the 7 points from index 3 for the second pass.
                CSFunctions.bezierPoints.RemoveRange(3, CSFunctions.bezierPoints.Count - 3);
                ppp.RemoveRange(0, 3);
                CSFunctions.CreateBezierPoints6(ppp, 6);
            }


            if (CSFunctions.txtYes)
            {
                // Written with the same flag pair as the empty start of the map points file above.
                CSFunctions.WriteTxt3(CSFunctions.profilePoints, CSBasicClass.GetPathForALayer(flayerCS), outLineLayerName + "_profilePoints", null, true, false);
                CSFunctions.WriteTxt3(CSFunctions.bezierPoints, CSBasicClass.GetPathForALayer(flayerCS), outLineLayerName + "_bezierPoints", null, true, false);
            }


            IWorkspaceFactory SHPWorkspaceFactory = CSBasicClass.SHPWorkspaceFactory();
            // Unlike CreateTopoProfileBresenham, outputs go to the folder of the cross-section
            // line layer.
            IFeatureWorkspace pFWS = CSBasicClass.FeatureWorkspace(SHPWorkspaceFactory, CSBasicClass.GetPathForALayer(flayerCS));

            // Only elements 0 and 1 of each smoothed point become polyline vertices.
            CreateProfileLine(mxdoc, pFWS, outLineLayerName, CreatePointColLine(CSFunctions.bezierPoints));

            CSFunctions.ClearLists();
        }

        /// <summary>
        /// Samples the raster from (fX, fY) toward (tX, tY), one cell per step along the major
        /// axis. Each nonzero value is appended to CSFunctions.mapPoints as {x, y, value × exag}.
        /// The step sizes are kept in the shared fields CSFunctions.step, stepX and stepY, and the
        /// end point is sampled separately after the loop.
        /// </summary>
        public static void CreateMapPointsFromRaster(double fX, double fY, double tX, double tY, double cellsize, bool cont, IRaster2 raster2, double exag)
        {
            double dX = tX - fX; double dY = tY - fY;
            double azimuth = OAFunctions.GetAzimuthFrom2Points(dX, dY);
            double tang = OAFunctions.GetPositiveTan(dX, dY);
            bool steep = Math.Abs(dY) > Math.Abs(dX);
            object h = null;

            if (steep)
            {
                // step is the length along the line for one cell in Y. For example, with cell 5
                // and tang 60, step is about 10, stepY is ±5 and stepX is about ±8.66.
                CSFunctions.step = cellsize / Math.Cos(tang * 3.1415 / 180);
                
                CSFunctions.stepY = cellsize * OAFunctions.Step(fY, tY);
                CSFunctions.stepX = Math.Sin(tang * 3.1415 / 180) * CSFunctions.step * OAFunctions.Step(fX, tX);
            }
            else 
            {
                // In the mostly-horizontal case X moves one full cell per step, and the Y step is
                // cos(tang) times the along-line step.
                CSFunctions.step = cellsize / Math.Sin(tang * 3.1415 / 180);
                
                CSFunctions.stepX = cellsize * OAFunctions.Step(fX, tX);
                CSFunctions.stepY = Math.Cos(tang * 3.1415 / 180) * CSFunctions.step * OAFunctions.Step(fY, tY);
            }

            // Convert.ToInt32(cont) is 0 or 1. When cont is true, the start moves one step along
            // each axis; when it is false, sampling starts at the segment's own start point.
            double atX = fX + Convert.ToInt32(cont) * OAFunctions.Step(fX, tX) * CSFunctions.step;
            double atY = fY + Convert.ToInt32(cont) * OAFunctions.Step(fY, tY) * CSFunctions.step;

            double z = 0;
            int j = 0;

            if (steep)
            {
                // Multiplying both sides by the direction sign makes one test work both ways. For
                // example, with fY 100 and tY 80 the sign is -1, so -atY <= -80 means atY >= 80.
                while (atY * OAFunctions.Step(fY, tY) <= tY * OAFunctions.Step(fY, tY))
                {
                    h = CSBasicClass.GetPixelValue(raster2, atX, atY);
                    if (Convert.ToDouble(h) != 0)
                    {
                        z = Convert.ToDouble(h) * exag;
                        CSFunctions.mapPoints.Add(new double[3] { atX, atY, z });
                    }

                    // Each coordinate is rounded to 3 decimals after every step, so the loop test
                    // compares rounded positions with the end coordinate.
                    atY = Math.Round(atY + CSFunctions.stepY, 3);
                    atX = Math.Round(atX + CSFunctions.stepX, 3);
                    j++;
                }
            }
            else
            {
                while (atX * OAFunctions.Step(fX, tX) <= tX * OAFunctions.Step(fX, tX))
                {
                    h = CSBasicClass.GetPixelValue(raster2, atX, atY);
                    if (Convert.ToDouble(h) != 0)
                    {
                        z = Convert.ToDouble(h) * exag;
                        CSFunctions.mapPoints.Add(new double[3] { atX, atY, z });
                    }

                    atY = Math.Round(atY + CSFunctions.stepY, 3);
                    atX = Math.Round(atX + CSFunctions.stepX, 3);
                    j++;
                }

            }
            
            // The end point is sampled on its own, so the segment end is added whenever its cell
            // is nonzero, even if the steps pass it.
            h = CSBasicClass.GetPixelValue(raster2, tX, tY);
            if (Convert.ToDouble(h) != 0)
            {
                z = Convert.ToDouble(h) * exag;
                CSFunctions.mapPoints.Add(new double[3] { tX, tY, z });
            }
            
        }
        /// <summary>
        /// Turns coordinate entries into polyline vertices using elements 0 and 1; one point object
        /// is refilled and added for each entry. An empty list gives an empty polyline.
        /// </summary>
        public static IPointCollection CreatePointColLine(List<double[]> coordsList)
        {
            IPointCollection col = new PolylineClass();
            IPoint pnt = new PointClass();

            for (int i = 0; i < coordsList.Count; i++)
            {
                pnt.X = coordsList[i][0];
                pnt.Y = coordsList[i][1];

                object before = Type.Missing;
                object after = Type.Missing;

                col.AddPoint(pnt, ref before, ref after);
            }
            return col;
        }
        /// <summary>
        /// Same as CreatePointColLine, but builds a multipoint and creates a new point object for
        /// each entry.
        /// </summary>
        public static IPointCollection CreatePointColMultiPoint(List<double[]> coordsList)
        {
            IPointCollection col = new MultipointClass();

            for (int i = 0; i < coordsList.Count; i++)
            {
                IPoint pnt = new PointClass();
                pnt.X = coordsList[i][0];
                pnt.Y = coordsList[i][1];

                object before = Type.Missing;
                object after = Type.Missing;

                col.AddPoint(pnt, ref before, ref after);
            }
            return col;
        }

        /// <summary>
        /// Checks the layers and the single selection as the profile tools do, and also requires
        /// intIdField to exist in the intersect layer. It creates "&lt;name&gt;_CS_points" in the
        /// line layer's folder with that field copied. For each segment it reads the intersect
        /// points lying on it, converts them with CreateProfilePoints, and writes them with their
        /// IDs. Any exception is rethrown with this method's name added.
        /// </summary>
        public static void Intersections(IMxDocument mxdoc,
                                        string csLineLayerName,
                                        string dmrLayerName,
                                        double exag,
                                        string outLineLayerName,
                                        string intersectLayerName,
                                        string intIdField)
        {
            try
            {



                IMap map = CSBasicClass.GetMap(mxdoc);
                IFeatureLayer flayerCS = CSBasicClass.GetLayerByName2(csLineLayerName, map) as IFeatureLayer;

                if (flayerCS == null)
                {
                    MessageBox.Show("Layer with specified name wasn't found: " + csLineLayerName);
                    return;
                }

                if (flayerCS.FeatureClass.ShapeType != esriGeometryType.esriGeometryPolyline)
                {

                    MessageBox.Show("it is not polyline geometry, select polyline!");
                    return;
                }

                ISelectionSet mySelSet = CSBasicClass.GetSelSet(flayerCS);
                int featCount = CSBasicClass.SelFeatCount(mySelSet);
                if (featCount != 1)
                {
                    MessageBox.Show("number of selected features must be 1!");
                    return;
                }

                IFeature myFeat = CSBasicClass.GetSelectedFeature(mySelSet);

                IPolyline outputPolyline = myFeat.Shape as IPolyline;
                double outputPolylineLengthM = outputPolyline.Length;
                ISegmentCollection Segcol = outputPolyline as ISegmentCollection;

                ISegment Seg;
                int SegCount = Segcol.SegmentCount;

                ///dmr
                ILayer dmrLayerMap = CSBasicClass.GetLayerByName2(dmrLayerName, map);
                if (dmrLayerMap == null)
                {
                    MessageBox.Show("Layer with specified name wasn't found: " + dmrLayerName);
                    return;
                }
                IRasterLayer raslayer0 = dmrLayerMap as IRasterLayer;
                IRaster2 raster2 = raslayer0.Raster as IRaster2;
                IRasterProps rasterprops = raster2 as IRasterProps;

                rasterprops.MeanCellSize();

                ILayer intersectLayerMap = CSBasicClass.GetLayerByName2(intersectLayerName, map);
                if (intersectLayerMap == null)
                {
                    MessageBox.Show("Layer with specified name wasn't found: " + intersectLayerName);
                    return;
                }


                IFeatureLayer flayerIntMap = intersectLayerMap as IFeatureLayer;

                CSFunctions.ClearLists();

                IWorkspaceFactory SHPWorkspaceFactory = CSBasicClass.SHPWorkspaceFactory();
                IFeatureWorkspace pFWS = CSBasicClass.FeatureWorkspace(SHPWorkspaceFactory, CSBasicClass.GetPathForALayer(flayerCS));


                // FindField gives -1 for an unknown name, so the field is fetched only for a valid
                // index.
                int idFieldIndex = flayerIntMap.FeatureClass.Fields.FindField(intIdField);
                IField tmpField = idFieldIndex < 0 ? null : flayerIntMap.FeatureClass.Fields.get_Field(idFieldIndex);

                if (tmpField == null)
                {
                    MessageBox.Show("Intersections ID field was not found in the table.");
                    return;
                }

                IFeatureClass outIntPointsFC = CSBasicClass.CreatePointShapefile(pFWS, outLineLayerName + "_CS_points", mxdoc.FocusMap.SpatialReference);
                if (outIntPointsFC == null)
                {
                    MessageBox.Show("Newshp was not created.");
                    return;
                }

                CSBasicClass.AddField(outIntPointsFC, tmpField);

                // The copied field's index in the new class is found by name; it differs from its
                // index in the source.
                int fieldIndex = outIntPointsFC.Fields.FindField(intIdField);

                CSBasicClass.AddSHPToArcMap(outIntPointsFC, outLineLayerName + "_CS_points", mxdoc);

                List<double[]> mapIntPointsList = new List<double[]>();
                List<object> intAttsList = new List<object>();

                for (int i = 0; i < SegCount; i++)
                {
                    Seg = Segcol.get_Segment(i);

                    double fX = Seg.FromPoint.X;
                    double fY = Seg.FromPoint.Y;
                    double tX = Seg.ToPoint.X;
                    double tY = Seg.ToPoint.Y;

                    CSFunctions.CSLength(Math.Abs(fX - tX), Math.Abs(fY - tY));
                    // Both out lists are replaced with new lists on every call, so nothing carries
                    // over between segments.
                    ReadIntersectionsToLists(flayerIntMap, Seg, raster2, exag, intIdField, out mapIntPointsList, out intAttsList);
                    

                    // Segments with no accepted intersection points are skipped.
                    if (mapIntPointsList.Count != 0 || intAttsList.Count != 0)
                    {
                        CSFunctions.CreateProfilePoints(fX, fY, mapIntPointsList);
                        mapIntPointsList.Clear();

                        // Points are written only when the counts match, so each ID pairs with the
                        // profile point at the same index; otherwise this segment writes nothing.
                        if (CSFunctions.profilePoints.Count == intAttsList.Count)
                        {
                            CreatePointsFromList2(outIntPointsFC, CSFunctions.profilePoints, intAttsList, fieldIndex);
                            intAttsList.Clear();
                            CSFunctions.profilePoints.Clear();
                        }
                    }
                }
                CSFunctions.ClearLists();
            }
            catch (Exception exc)
            {
                throw new Exception(exc.Message + "\r\nError in CSToolsClass.Intersections.");

            }
        }


        /// <summary>
        /// Returns {x, y, value × exag} for each point of the layer lying on the segment. A point
        /// at the segment's end, or over a cell with value 0, is left out. Unlike
        /// ReadIntersectionsToLists it reads no attributes. With txtYes set, the list is also
        /// written to "intPoints".
        /// </summary>
        private static List<double[]> ReadIntCoords(IFeatureLayer flayerIntMap, ISegment segment, IRaster2 raster2, double exag)
        {
            IFeatureCursor pCursor = null;
            IFeature pFeature;
            IPoint pPoint = null;

            pCursor = CSBasicClass.FeatureCursor(flayerIntMap.FeatureClass, null, false);
            object heightObj = null;
            List<double[]> cs = new List<double[]>();
            int i = 0;

            while ((pFeature = pCursor.NextFeature()) != null)
            {
                pPoint = pFeature.Shape as IPoint;

                bool onLine = CSBasicClass.PointOnLine(segment.FromPoint, segment.ToPoint, pPoint, 1);

                if (onLine)
                {
                    if (Math.Round(pPoint.X, 3) != Math.Round(segment.ToPoint.X, 3) || Math.Round(pPoint.Y, 3) != Math.Round(segment.ToPoint.Y, 3))
                    {
                        heightObj = CSBasicClass.GetPixelValue(raster2, pPoint.X, pPoint.Y);

                        if (Convert.ToDouble(heightObj) != 0)
                        {
                            cs.Add(new double[3] { pPoint.X, pPoint.Y, Convert.ToDouble(heightObj) * exag });
                        }
                    }
                }
                i = i + 1;
            }

            if (CSFunctions.txtYes)
            {
                CSFunctions.WriteTxt2(cs, "intPoints");
            }

            return cs;
        }

        /// <summary>
        /// Fills two parallel lists in cursor order. Each accepted point adds its {x, y, value ×
        /// exag} and its intIdField value together, so both lists always have the same length. The
        /// filters match ReadIntCoords: on the segment, not at its end point, and a nonzero raster
        /// value.
        /// </summary>
        private static void ReadIntersectionsToLists(IFeatureLayer flayerIntMap, ISegment segment, IRaster2 raster2, double exag, string intIdField, out List<double[]> mapIntPointsList, out List<object> intAttsList)
        {
            try
            {
                mapIntPointsList = new List<double[]>();
                intAttsList = new List<object>();

                IFeatureCursor pCursor = null;
                IFeature pFeature;
                IPoint pPoint = null;

                pCursor = CSBasicClass.FeatureCursor(flayerIntMap.FeatureClass, null, false);
                object heightObj = null;

                int ii = 0;
                while ((pFeature = pCursor.NextFeature()) != null)
                {
                    pPoint = pFeature.Shape as IPoint;
                    bool onLine = CSBasicClass.PointOnLine(segment.FromPoint, segment.ToPoint, pPoint, 1);

                    if (onLine)
                    {
                        if (Math.Round(pPoint.X, 3) != Math.Round(segment.ToPoint.X, 3) || Math.Round(pPoint.Y, 3) != Math.Round(segment.ToPoint.Y, 3))
                        {
                            heightObj = CSBasicClass.GetPixelValue(raster2, pPoint.X, pPoint.Y);
                            if (Convert.ToDouble(heightObj) != 0)
                            {
                                mapIntPointsList.Add(new double[3] { pPoint.X, pPoint.Y, Convert.ToDouble(heightObj) * exag });
                                // The ID field index is looked up by name for each accepted point;
                                // Intersections has already checked that the field exists.
                                intAttsList.Add(pFeature.get_Value(flayerIntMap.FeatureClass.FindField(intIdField)));
                            }
                        }
                    }
                    ii = ii + 1;
                }

                if (CSFunctions.txtYes)
                {
                    CSFunctions.WriteTxt2(mapIntPointsList, "intPoints");
                }
            }
            catch (Exception exc)
            {
                // Rethrows with this method's name appended, so Intersections' own catch adds a
                // second layer of context.
                throw new Exception(exc.Message + "\r\nError in CSToolsClass.ReadIntersectionsToLists.");
            }
        }
    }
}
