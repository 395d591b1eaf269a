/*
 * Builds projection diagrams, orientation grids, density rasters and rose-diagram data from point
 * and polyline layers of an ArcMap document. Angle attributes are turned into vectors and canvas
 * coordinates by OAFunctions, and the List… methods store them in shared static lists that the
 * Plot… and export methods read afterwards, so a listing call must run before the matching plot or
 * export call. Two grid tools pad a layer's extent, weight nearby features by inverse distance and
 * keep an eigenvector per node, giving either an averaged plane or a fold axis. Other paths fill a
 * 200 by 200 raster with an exponential density sum, bin azimuths or strikes into eighteen
 * 10-degree classes held in static arrays, and select features across a diagram layer and its
 * source by matching an N field with object IDs. Most failures show a message box and return
 * early, and caught exceptions are rethrown with the method name added to the message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.DataSourcesRaster;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Carto;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace OAToolsLib
{
    public partial class OAToolsClass
    {
        public const double r = 200;
        public const double xo = 200;
        public const double yo = 200;
        /// <summary>
        /// Title handed to CSBasicClass.CreateNewMap when CreateNewProjection builds the new map;
        /// nothing else in this class reads it.
        /// </summary>
        public const string NewDFName = "Equal-area projection, lower hemisphere";

        /// <summary>
        /// Rows for export: canvas x, canvas y, id value, type value, the two raw angle attributes
        /// and the OID, in the same order as the field names PlotTool passes to ExportOutput, so
        /// the OID goes into the column named "N" that LinkData later matches against object IDs.
        /// </summary>
        public static List<object[]> attList = new List<object[]>();
        /// <summary>
        /// Point listings store five slots per row (canvas x, canvas y, two angles, OID);
        /// ListGreatCirclePoints stores eleven. Every listing method clears it first, so only the
        /// most recent listing is kept and the Plot… methods read whatever that was.
        /// </summary>
        public static List<double[]> coordsList = new List<double[]>();
        /// <summary>
        /// Kept parallel to coordsList together with sTypeList: index k in each belongs to
        /// coordsList row k, which is how the shapefile writers pick the id and type strings with
        /// the same loop index.
        /// </summary>
        public static List<string> pointIDList = new List<string>();
        public static List<string> sTypeList = new List<string>();
        /// <summary>
        /// Filled by the two grid tools with rounded X, rounded Y and two angles for each grid node
        /// that had data; cleared at the start of each run.
        /// </summary>
        public static List<object[]> averagingList = new List<object[]>();

        /// <summary>
        /// Four integers passed unchanged to CSBasicClass.AddDataFrame when the new frame is
        /// created.
        /// </summary>
        public static List<int> DFSize = new List<int> { 0, 0, 5, 5 };

        /// <summary>
        /// Creates new data frame w/ plot.
        /// </summary>
        /// <param name="mxdoc">Current map document.</param>
        public static void CreateNewProjection(IMxDocument mxdoc)
        {
            try
            {
                // The map is created, added as a frame and made the focus map before its
                // background is set, so DFBackgroundColor acts on the frame just added.
                IMap newMap=CSBasicClass.CreateNewMap(mxdoc, NewDFName);
                CSBasicClass.AddDataFrame(mxdoc, newMap, DFSize);
                CSBasicClass.FocusMap(mxdoc, newMap, mxdoc.ActiveView);
                // White fill with a black outline of width 0.5.
                CSBasicClass.DFBackgroundColor(mxdoc, newMap, CSBasicClass.SimpleFillSymbol(CSBasicClass.Color(255, 255, 255), CSBasicClass.SimpleLineSymbol(CSBasicClass.Color(0, 0, 0), 0.5)));
                // Loading the outline shapefile is optional: any exception inside this block is
                // swallowed by the empty catch, so the new frame is still refreshed when the
                // dialog is cancelled or the file cannot be opened.
                try
                {
                    string sdeFile = CSBasicClass.GetFileName(CSBasicClass.OpenFileDialog());
                    string sdeName = System.IO.Path.GetFileNameWithoutExtension(sdeFile);
                    string sdePath = System.IO.Path.GetDirectoryName(sdeFile);
                    // An empty file name skips loading; directory and base name are split out
                    // because CSBasicClass.FeatureClass opens a class by folder and name.
                    if (sdeFile != "")
                    {
                        IFeatureClass featureclass = CSBasicClass.FeatureClass(sdePath, sdeName);
                        if (featureclass != null) CSBasicClass.AddSHPToArcMap(featureclass, "diagram outline", mxdoc);
                    }
                }
                catch { }
                CSBasicClass.Refresh(mxdoc);
            }
            catch (Exception ex)
            {
                // Only the message text is carried into the new exception, with the method name
                // appended on its own line.
                throw new Exception(ex.Message + "\r\nError in CSToolsClass.CreateNewProjection.");
            }
        }
        /// <summary>
        /// Old tool version of spatial averaging.
        /// </summary>
        public static void SpatialAveragingTool(int hWnd, IMxDocument mxdoc, string DBlayerName, string DDfieldName, string DfieldName, double n, double pv, string path, string outputName)
        {
            // Averages orientations on a regular grid: the layer's selection is bounded, padded by
            // one spacing n on each side, and every node collects an inverse-distance weighted
            // matrix from all features nearer than pv; the eigenvector of the value Max picks
            // becomes a plane written as dip direction and dip.
            IMap map = CSBasicClass.GetMap(mxdoc);
            if (map == null) return;
            IFeatureLayer dbFLayer = CSBasicClass.GetLayerByName2(DBlayerName, map) as IFeatureLayer;
            if (dbFLayer == null)
            {
                MessageBox.Show("Layer with specified name wasn't found: " + DBlayerName);
                return;
            }
            // This one set drives both the envelope and every per-node search, so a selection made
            // before the call limits the grid and the data alike.
            ESRI.ArcGIS.Geodatabase.ISelectionSet inFeaturesSelectionSet = CSBasicClass.ReadSelectionOrAll(dbFLayer);
            ESRI.ArcGIS.Geometry.IEnvelope envSelectFeatures = CSBasicClass.GetEnvelopeFromSelSet(inFeaturesSelectionSet);

            // With an envelope from 1000 to 1500 and n = 100, the padded range is 900 to 1600 and
            // the X loop visits 900, 1000, …, 1500, seven columns.
            double leftBottomX = envSelectFeatures.XMin - n;
            double leftBottomY = envSelectFeatures.YMin - n;
            double rightTopX = envSelectFeatures.XMax + n;
            double rightTopY = envSelectFeatures.YMax + n;
            double AreaDimX = (rightTopX - leftBottomX);
            double AreaDimY = (rightTopY - leftBottomY);

            // The area test uses the padded box, so the 2n margin on each axis counts toward the
            // limit.
            if (AreaDimX * AreaDimY > 1000000000000) //1000 x 1000 km
            {
                MessageBox.Show("Too large area, ore then 1000 x 1000 km, isn't it a mistake in coords?");
                return;
            }

            // FindField returns -1 for a missing name; both angle fields are required before any
            // grid work starts.
            int DDfieldInd = dbFLayer.FeatureClass.Fields.FindField(DDfieldName);
            int DfieldInd = dbFLayer.FeatureClass.Fields.FindField(DfieldName);
            if ((DDfieldInd == -1) || (DfieldInd == -1))
            {
                MessageBox.Show("Selected fields wern't found in the attribute table.");
                return;
            }
            
            ICursor cursor;
            IFeatureCursor featureCursor;
            IFeature feature = null;
            double u = 0;
            double d = 0;
            double weightSum = 0;
            // These holders are created once and reused for every node; MatrixSum is reset per
            // node below.
            VectorComponents planeNormal=new VectorComponents(); 
            VectorComponents eigenValues = new VectorComponents(); 
            VectorComponents eigenVector = new VectorComponents(); 
            OAFunctions OAFunctions = new OAFunctions();
            Matrix WeightedNormal = new Matrix();
            Matrix MatrixSum = new Matrix();
            LineStr FoldAxis = new LineStr();
            PlaneStr PoleToPl = new PlaneStr();
            // The shared result list is emptied so only this run's nodes are exported.
            averagingList.Clear();
            double X, Y;
            // X is the outer loop and Y the inner, both stepping by n from the padded lower-left
            // corner; n must be positive, since with zero or a negative step X never reaches
            // rightTopX.
            for (X = leftBottomX; X < rightTopX; X += n)
            {
                for (Y = leftBottomY; Y < rightTopY; Y += n)
                {

                    // The selection is searched again for every node, so the work is nodes times
                    // features: a 7 by 7 grid over 1000 features makes 49,000 distance checks.
                    inFeaturesSelectionSet.Search(null, true, out cursor);
                    featureCursor = cursor as IFeatureCursor;
                    // MatrixSum starts each node from NullMatrix, so no sum carries over from the
                    // previous node.
                    OAFunctions.NullMatrix(MatrixSum);
                    weightSum = 0;
                    while ((feature = featureCursor.NextFeature()) != null)
                    {
                        // Distance is taken to the upper-right corner of the feature's envelope,
                        // which for a point feature is the point itself; the 0.001 keeps 1/u
                        // finite when a feature lies exactly on a node, where its weight becomes
                        // 1000.
                        u = OAFunctions.Pythagoras(X - feature.Extent.XMax, Y - feature.Extent.YMax) + 0.001;
                        // The test is strict: with pv = 50 a feature at distance 49.999 gives u =
                        // 50 and is left out. For u = 20 the weight d is 0.05, so nearer features
                        // dominate the sum.
                        if (u < pv)
                        {
                            d = 1 / u;
                            weightSum += d;
                            planeNormal = OAFunctions.Normal(Convert.ToDouble(feature.get_Value(DDfieldInd)), Convert.ToDouble(feature.get_Value(DfieldInd)));
                            WeightedNormal = OAFunctions.WeightedMatrix(planeNormal, d);

                            // Only six entries are summed, the diagonal and the upper triangle, so
                            // the matrix is handled as symmetric.
                            MatrixSum.m11 += WeightedNormal.m11;
                            MatrixSum.m22 += WeightedNormal.m22;
                            MatrixSum.m33 += WeightedNormal.m33;
                            MatrixSum.m12 += WeightedNormal.m12;
                            MatrixSum.m13 += WeightedNormal.m13;
                            MatrixSum.m23 += WeightedNormal.m23;

                        }
                    }
                    // Nodes whose summed diagonal is zero are skipped, as happens after NullMatrix
                    // when no feature passed the pv test; such nodes add no output row.
                    if (MatrixSum.m11 + MatrixSum.m22 + MatrixSum.m33 != 0)
                    {
                        // The eigenvector of the value chosen by Max is passed through UnitVector
                        // and EulerAngles6 to get trend and plunge, and PoleToPlane then turns
                        // that line into the plane stored as dip direction and dip.
                        eigenValues = OAFunctions.EigenValues(MatrixSum);
                        double eigenMax = OAFunctions.Max(eigenValues);
                        eigenVector = OAFunctions.EigenVector(MatrixSum, eigenMax);
                        FoldAxis = OAFunctions.EulerAngles6(OAFunctions.UnitVector(eigenVector));
                        PoleToPl = OAFunctions.PoleToPlane(FoldAxis.trend, FoldAxis.plunge);
                        // Node coordinates are rounded to whole units in the row; the two angles
                        // are stored as returned.
                        averagingList.Add(new object[] { Math.Round(X), Math.Round(Y), PoleToPl.dipdir, PoleToPl.dip });
                    }
                }
            }
            if (averagingList != null)
            {
                // The angle columns reuse the input field names, so DDfieldName also names the
                // rotation field of the new layer.
                IFeatureLayer newFLayer = CSBasicClass.ExportOutput(mxdoc, new string[] { "x", "y", DDfieldName, DfieldName }, averagingList, path, outputName, "export");
                if (newFLayer != null)
                {
                    IGeoFeatureLayer gfl = newFLayer as IGeoFeatureLayer;
                    // Character index 104 of the font is drawn rotated by the dip-direction field.
                    SetRotatedSymbol(gfl, "ESRI Geology USGS 95-525", DDfieldName, 104, 22);
                }
                else
                {
                    MessageBox.Show("Output FeatureClass was not created. Export failed.");
                    return;
                }
            }
            else
            {
                MessageBox.Show("Failed.");
                return;
            }
            // Reached only after the export succeeded and the layer was symbolised.
            MessageBox.Show("Finished.");
        }
        /// <summary>
        /// Spatial averaging tool of CS_Tools and Automatic Stereoplot.
        /// </summary>
        public static void SpatialAveragingTool2(IMxDocument mxdoc, string DBlayerName, string DDfieldName, string DfieldName, double n, double pv, string path, string outputName, string AveragesOrAxes)
        {
            // Newer path of the same analysis: the layer becomes a list of positions and
            // orientations, and the grid work is done by OAFunctions.SpatialAveraging or
            // MapOfFoldAxes, chosen by the exact strings "averages" and "axes".
            IFeatureLayer inputLayer = CSBasicClass.GetLayerByName2(DBlayerName, CSBasicClass.GetMap(mxdoc)) as IFeatureLayer;
            if (inputLayer == null)
            {
                MessageBox.Show("Input layer was not found in Table of Content.");
                return;
            }
            //create List<object[3]> from FeatureLayer
            List<object[]> outputList=new List<object[]>();
            // A null list from ListOfXYOrientations ends the method without a message here.
            List<object[]> inputList = CSBasicClass.ListOfXYOrientations(inputLayer, DDfieldName, DfieldName);
            if(inputList!= null){
                // Any other AveragesOrAxes value leaves outputList as the empty list created
                // above, and that empty list still goes to ExportOutput.
                if (AveragesOrAxes == "averages")
                {
                    outputList = OAFunctions.SpatialAveraging(inputList, n, pv);
                }
                else if (AveragesOrAxes == "axes")
                {
                    outputList = OAFunctions.MapOfFoldAxes(inputList, n, pv);
                }

                // Only a null result counts as failure and is reported with the too-large-area
                // text; any non-null list, even an empty one, is exported.
                if (outputList != null)
                {
                    // For "axes" the trend and plunge values are stored under the dip-direction
                    // and dip field names, because the same field list is used for both modes.
                    IFeatureLayer newFLayer = CSBasicClass.ExportOutput(mxdoc, new string[] { "x", "y", DDfieldName, DfieldName }, outputList, path, outputName, "export");
                    if (newFLayer != null)
                    {                        
                        IGeoFeatureLayer gfl = newFLayer as IGeoFeatureLayer;
                        //Symbolize
                        if (AveragesOrAxes == "averages")
                        {
                            // The two modes differ only in the character index drawn; both rotate
                            // by DDfieldName at size 22.
                            SetRotatedSymbol(gfl, "ESRI Geology USGS 95-525", DDfieldName, 104, 22);
                        }
                        else if (AveragesOrAxes == "axes")
                        {
                            SetRotatedSymbol(gfl, "ESRI Geology USGS 95-525", DDfieldName, 83, 22);
                        }
                        // Refresh redraws the view and UpdateContents refreshes the table of
                        // contents so the new layer appears in both.
                        CSBasicClass.Refresh(mxdoc);
                        mxdoc.UpdateContents();
                    }
                }
                else
                {
                    MessageBox.Show("Too large area, ore then 1000 x 1000 km, isn't it a mistake in coords?");
                }
            }
        }
        /// <summary>
        /// Map of fold axes over a regular grid.
        /// </summary>
        public static void MapOfFoldAxesTool(int hWnd, IMxDocument mxdoc, string DBlayerName, string DDfieldName, string DfieldName, double n, double pv, string path, string outputName)
        {
            // Same grid, padding and weighting as SpatialAveragingTool; the difference is the
            // eigen step, where the eigenvector of the value Min picks is kept directly as a line
            // instead of being turned into a plane.
            IMap map = CSBasicClass.GetMap(mxdoc);
            if (map == null) return;
            IFeatureLayer dbFLayer = CSBasicClass.GetLayerByName2(DBlayerName, map) as IFeatureLayer;
            if (dbFLayer == null)
            {
                MessageBox.Show("Layer with specified name wasn't found: " + DBlayerName);
                return;
            }
            ESRI.ArcGIS.Geodatabase.ISelectionSet inFeaturesSelectionSet = CSBasicClass.ReadSelectionOrAll(dbFLayer);
            ESRI.ArcGIS.Geometry.IEnvelope envSelectFeatures = CSBasicClass.GetEnvelopeFromSelSet(inFeaturesSelectionSet);

            // Padding and the area test below repeat SpatialAveragingTool exactly, so a change to
            // one grid should be made in both tools.
            double leftBottomX = envSelectFeatures.XMin - n;
            double leftBottomY = envSelectFeatures.YMin - n;
            double rightTopX = envSelectFeatures.XMax + n;
            double rightTopY = envSelectFeatures.YMax + n;
            double AreaDimX = (rightTopX - leftBottomX);
            double AreaDimY = (rightTopY - leftBottomY);

            if (AreaDimX * AreaDimY > 1000000000000) //1000 x 1000 km
            {
                MessageBox.Show("Too large area, ore then 1000 x 1000 km, isn't it a mistake in coords?");
                return;
            }

            int DDfieldInd = dbFLayer.FeatureClass.Fields.FindField(DDfieldName);
            int DfieldInd = dbFLayer.FeatureClass.Fields.FindField(DfieldName);
            if ((DDfieldInd == -1) || (DfieldInd == -1))
            {
                MessageBox.Show("Selected fields wern't found in the attribute table.");
                return;
            }


            ICursor cursor;
            IFeatureCursor featureCursor;
            IFeature feature = null;
            double u = 0;
            double d = 0;
            double weightSum = 0;
            

            VectorComponents planeNormal = new VectorComponents();
            VectorComponents eigenValues = new VectorComponents(); //3 eigenvalues
            VectorComponents eigenVector = new VectorComponents();
            OAFunctions OAFunctions = new OAFunctions();
            Matrix WeightedNormal = new Matrix();
            Matrix MatrixSum = new Matrix();
            LineStr FoldAxis = new LineStr();
            
            averagingList.Clear();
            double X, Y;
            // Same node order and step as the averaging tool; n must be positive for the loops to
            // end.
            for (X = leftBottomX; X < rightTopX; X += n)
            {
                for (Y = leftBottomY; Y < rightTopY; Y += n)
                {
                    // A fresh search per node, so the cost is again nodes times features.
                    inFeaturesSelectionSet.Search(null, true, out cursor);
                    featureCursor = cursor as IFeatureCursor;
                    OAFunctions.NullMatrix(MatrixSum);
                    weightSum = 0;
                    while ((feature = featureCursor.NextFeature()) != null)
                    {
                        //small number (0.001) is added so division by zero is not applied
                        u = OAFunctions.Pythagoras(X - feature.Extent.XMax, Y - feature.Extent.YMax) +0.001;
                        // Same strict cut-off: only features with u below pv add to the node's
                        // matrix.
                        if (u < pv)
                        {
                            d = 1 / u;
                            weightSum += d;
                            planeNormal = OAFunctions.Normal(Convert.ToDouble(feature.get_Value(DDfieldInd)), Convert.ToDouble(feature.get_Value(DfieldInd)));
                            WeightedNormal = OAFunctions.WeightedMatrix(planeNormal, d);

                            MatrixSum.m11 += WeightedNormal.m11;
                            MatrixSum.m22 += WeightedNormal.m22;
                            MatrixSum.m33 += WeightedNormal.m33;
                            MatrixSum.m12 += WeightedNormal.m12;
                            MatrixSum.m13 += WeightedNormal.m13;
                            MatrixSum.m23 += WeightedNormal.m23;

                        }
                    }
                    
                    // A zero diagonal sum means no feature reached this node, so no row is written
                    // for it.
                    if (MatrixSum.m11 + MatrixSum.m22 + MatrixSum.m33 != 0)
                    {
                        eigenValues = OAFunctions.EigenValues(MatrixSum);
                        // Unlike the averaging tool there is no PoleToPlane step: the eigenvector
                        // is made a unit vector and EulerAngles6 gives trend and plunge directly.
                        double eigenMin = OAFunctions.Min(eigenValues);
                        eigenVector = OAFunctions.EigenVector(MatrixSum, eigenMin);
                        FoldAxis = OAFunctions.EulerAngles6(OAFunctions.UnitVector(eigenVector));
                        // Row layout x, y, trend, plunge, exported under the names x, y,
                        // DDfieldName, DfieldName, so the trend sits in the dip-direction column.
                        averagingList.Add(new object[] { Math.Round(X), Math.Round(Y), FoldAxis.trend, FoldAxis.plunge });
                    }
                }
            }

            if (averagingList != null)
            {
                // An export that returns null ends with a message and no "Finished." notice.
                IFeatureLayer newFLayer = CSBasicClass.ExportOutput(mxdoc, new string[] { "x", "y", DDfieldName, DfieldName }, averagingList, path, outputName, "export");
                if (newFLayer != null)
                {
                    IGeoFeatureLayer gfl = newFLayer as IGeoFeatureLayer;
                    //Symbolize
                    SetRotatedSymbol(gfl, "ESRI Geology USGS 95-525", DDfieldName, 83, 22);
                    
                }
                else
                {
                    MessageBox.Show("Output FeatureClass was not created. Export failed.");
                    return;
                }
            }
            else
            {
                MessageBox.Show("Failed.");
                return;
            }
            MessageBox.Show("Finished.");
        }
        /// <summary>
        /// Sets rotated symbol for all feature layer.
        /// </summary>
        /// <param name="rotField">Field with database attributes which is for magnitude of rotation.</param>
        private static void SetRotatedSymbol(IGeoFeatureLayer gfl, string font, string rotField, int chIndex, double size)
        {
            // Each failing step shows its own message and returns before the renderer is touched.
            if (gfl==null) { System.Windows.Forms.MessageBox.Show("geofeature layer is null"); return;}
            IRgbColor tcolour = CSBasicClass.Color(0, 0, 0);
            if (tcolour == null) { System.Windows.Forms.MessageBox.Show("setting color problem "); return; }
            // Black character marker with the given size, font and character index at angle 0; the
            // per-feature angle comes from RotatePointSymbol afterwards.
            ICharacterMarkerSymbol charSymbol = CSBasicClass.CharMarkerSymbol(tcolour, size, chIndex, 0, font);
            if (charSymbol == null) { System.Windows.Forms.MessageBox.Show("character marker symbol problem"); return; }
            // The layer's current renderer must be a simple renderer: otherwise the as-cast yields
            // null and setting Symbol on it throws.
            ISimpleRenderer simpleRenderer = gfl.Renderer as ISimpleRenderer;
            simpleRenderer.Symbol = charSymbol as ISymbol;
            // The renderer is assigned back to the layer before RotatePointSymbol, which then
            // works on the layer and the named field.
            gfl.Renderer = simpleRenderer as ESRI.ArcGIS.Carto.IFeatureRenderer;
            
            CSBasicClass.RotatePointSymbol(gfl, rotField);
        }
        /// <summary>
        /// Creates density raster of plane normals and adds it to the map.
        /// </summary>
        /// <param name="col">"black", "blue", "red" or "green"</param>
        public static void DensityDistribution(IMxDocument mxdoc, string DBlayerName, string DDfieldName, string DfieldName, double sm, string path, string outputName, int selYes, string col)
        {
            try
            {
                // Validates the layer and fields, lists vectors with Normal from dip direction and
                // dip, creates a 200 by 200 raster at cell size 2, fills it through
                // CreatePixelBlock and DensityPixels, adds it as a layer and gives it a
                // white-to-colour stretch renderer.
                IMap map = CSBasicClass.GetMap(mxdoc);
                if (map == null) return;
                IFeatureLayer dbFLayer = CSBasicClass.GetLayerByName2(DBlayerName, map) as IFeatureLayer;
                if (dbFLayer == null)
                {
                    MessageBox.Show("Layer with specified name wasn't found: " + DBlayerName);
                    return;
                }
                // The returned set is not kept; ListOfVectors does its own selection handling
                // according to selYes.
                CSBasicClass.ReadSelectionOrAll(dbFLayer);
                int DDfieldInd = dbFLayer.FeatureClass.Fields.FindField(DDfieldName);
                int DfieldInd = dbFLayer.FeatureClass.Fields.FindField(DfieldName);
                if ((DDfieldInd == -1) || (DfieldInd == -1))
                {
                    MessageBox.Show("Selected fields wern't found in the attribute table.");
                    return;
                }
                List<double[]> listN = ListOfVectors(mxdoc, DBlayerName, DDfieldName, DfieldName, selYes, "normal");
                // Null means ListOfVectors has already reported the problem, so the method just
                // returns; an empty list gets its own message.
                if (listN == null) return;
                if (listN.Count == 0)
                {
                    MessageBox.Show("No features indentified.");
                    return;
                }
                IWorkspaceFactory rasterWorkspaceFactory = CSBasicClass.RasterWorkspaceFactory();
                IRasterWorkspace2 rasterWorkspace = CSBasicClass.RasterWorkspace(rasterWorkspaceFactory, path);
                if (rasterWorkspace == null)
                {
                    MessageBox.Show("Raster workspace problem.");
                    return;
                }
                // 200 cells of 2.0 units each make a square raster 400 units wide; the same
                // nColRows is given to CreatePixelBlock so the pixel block covers the whole
                // raster.
                int nColRows = 200;
                double cellSize = 2.0;
                // A null dataset ends the method without a message.
                IRasterDataset rDs = CreateRasterDataset(rasterWorkspace, nColRows, cellSize, outputName);
                if (rDs == null) return;
                CreatePixelBlock(rDs, nColRows, sm, listN);
                IRasterLayer rasterLayer = new RasterLayerClass();
                rasterLayer.CreateFromDataset(rDs);
                // The layer is added before its renderer is set; the renderer is built from
                // rasterLayer.Raster of the dataset just filled.
                map.AddLayer(rasterLayer as ILayer);
                // Only the exact strings "black", "blue", "red" and "green" are recognised;
                // anything else gets the same red as "red".
                if (col == "black")
                {
                    rasterLayer.Renderer = StrechRasterRenderer(rasterLayer.Raster, CSBasicClass.Color(0, 0, 0));
                }
                else if (col == "blue")
                {
                    rasterLayer.Renderer = StrechRasterRenderer(rasterLayer.Raster, CSBasicClass.Color(30, 144, 255));
                }
                else if (col == "red")
                {
                    rasterLayer.Renderer = StrechRasterRenderer(rasterLayer.Raster, CSBasicClass.Color(230, 0, 0));
                }
                else if (col == "green")
                {
                    rasterLayer.Renderer = StrechRasterRenderer(rasterLayer.Raster, CSBasicClass.Color(38, 115, 0));
                }
                else
                {
                    rasterLayer.Renderer = StrechRasterRenderer(rasterLayer.Raster, CSBasicClass.Color(230, 0, 0));
                }
                CSBasicClass.Refresh(mxdoc);
                mxdoc.UpdateContents();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + "\r\nError in OAToolsClass.DensityDistribution.");
            }
        }
        /// <summary>
        /// Set IRasterRenderer to symbolize Raster.
        /// </summary>
        public static IRasterRenderer StrechRasterRenderer(IRaster raster, IColor tColor)
        {
            // Builds a stretch colour-ramp renderer for band 0 with a minimum-maximum stretch,
            // bilinear resampling and a 255-step algorithmic ramp from white to tColor, so the
            // lowest cell values draw white and the highest draw in tColor.
            IRasterRenderer pRasterRenderer;

            try
            {
                pRasterRenderer = null;

                // Create a new stretch renderer
                IRasterStretchColorRampRenderer pRSCRR = new RasterStretchColorRampRendererClass();

                // Set color ramp, applied to the created raster.
                pRasterRenderer = pRSCRR as IRasterRenderer;
                pRasterRenderer.ResamplingType = rstResamplingTypes.RSP_BilinearInterpolation;
                // The raster is set and Update called before the stretch and ramp are configured;
                // Update runs again once the ramp is attached so the final settings apply.
                pRasterRenderer.Raster = raster;
                pRasterRenderer.Update();

                IRasterStretch ras_stretch = pRSCRR as IRasterStretch;
                ras_stretch.StretchType = esriRasterStretchTypesEnum.esriRasterStretch_MinimumMaximum;
                // ras_stretch and pRSCRR are the same renderer seen through other interfaces, so
                // stretch settings made here reach the returned object.
                pRasterRenderer = ras_stretch as IRasterRenderer;

                IColor tFromColor = CSBasicClass.Color(255, 255, 255);
                IAlgorithmicColorRamp pACRamp = new AlgorithmicColorRampClass();

                pACRamp.Size = 255;
                pACRamp.FromColor = tFromColor;
                pACRamp.ToColor = tColor; //original color plot1
                bool iok = true;
                // CreateRamp runs after Size and both colours are set and before the ramp is
                // attached to the renderer.
                pACRamp.CreateRamp(out iok);


                pRSCRR.BandIndex = 0;
                pRSCRR.ColorRamp = pACRamp as IColorRamp;

                pRasterRenderer.Update();

                // The same renderer object is returned, now through IRasterRenderer.
                pRasterRenderer = pRSCRR as IRasterRenderer;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + "\r\nError in OAToolsClass.StrechRasterRenderer.");
            }

            return pRasterRenderer;
        }

        /// <summary>
        /// Fills the raster dataset with density values.
        /// </summary>
        public static void CreatePixelBlock(IRasterDataset rDs, int nColRows, double sm, List<double[]> listN)
        {
            try
            {
                // One pixel block of nColRows by nColRows is filled and written at pixel (0, 0),
                // so the block matches the raster only when the dataset was created with the same
                // size, as DensityDistribution does.
                IRaster raster = rDs.CreateDefaultRaster();
                IPnt pnt = new PntClass();
                pnt.SetCoords(nColRows, nColRows);
                IPixelBlock3 pBlock = raster.CreatePixelBlock(pnt) as IPixelBlock3;
                Array pArray = DensityPixels(pBlock, nColRows, sm, listN);
                // An empty array gets a message and nothing is written to the raster.
                if (pArray.Length == 0)
                {
                    MessageBox.Show("Pixel values could not be computed.");
                    return;
                }
                // Only band 0 receives data.
                pBlock.set_PixelData(0, pArray);
                IPnt outPnt = new PntClass();
                outPnt.SetCoords(0, 0);

                IRasterEdit rEdit =(IRasterEdit) raster;
                rEdit.Write(outPnt, (IPixelBlock)pBlock);
                // rEdit is the raster itself through IRasterEdit, released as a COM object once
                // the write is done.
                if (Marshal.IsComObject(rEdit)) Marshal.ReleaseComObject(rEdit);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + "\r\nError in OAToolsClass.CreatePixelBlock.");
            }
        }
        /// <summary>
        /// Calculate and set pixelblock, using density formula by Mardia & Jupp 2000 / Robin & Jowett 1986.
        /// </summary>
        /// <param name="sm">same as radius in 2D case.</param>
        public static Array DensityPixels(IPixelBlock3 pb, int nColRows, double sm, List<double[]> listN)
        {
            // Array of band 0 from the block, indexed [i, j] with i as column (x) and j as row
            // (y); the method fills it in place and returns it.
            Array pArray = pb.get_PixelData(0) as Array;
            try
            {
                double x = 0, y = 0, rho = 0, p = 0, X = 0, Y = 0, Z = 0, u = 0, fi = 0, psi = 0, sum = 0;
                // Half the grid width in cells, 100 for a 200-cell grid; dividing by it scales
                // cell indices to roughly −√2 … +√2.
                double nCi2 = nColRows / 2.0; //# of Cells in one semiaxis

                // Every cell starts at 0 and only cells inside the circle are overwritten below,
                // so the corners of the square grid stay 0.
                for (int i = 0; i < nColRows; i++)
                {
                    for (int j = 0; j < nColRows; j++) //clear the pArray for non circular shapes
                    {
                        pArray.SetValue(0, i, j);
                    }
                }
                OAFunctions OA = new OAFunctions();
                VectorComponents o = new VectorComponents();
                VectorComponents v = new VectorComponents();
                for (int i = 0; i < nColRows; i++)
                {
                    // For nColRows = 200, i = 0 gives x = (0.1 − 100)·√2/100 ≈ −1.4128 and i = 199
                    // gives ≈ 1.4015. Because of the 0.1 and 0.01 offsets, neither x nor y is ever
                    // exactly 0 for whole-number i and j.
                    x = (i + 0.1 - nColRows / 2.0) * Math.Sqrt(2.0) / nCi2;
                    for (int j = 0; j < nColRows; j++) 
                    {
                        y = (j + 0.01 - nColRows / 2.0) * Math.Sqrt(2.0) / nCi2;
                        y = -y; //bitmap axes are different of stereonet, so reverse is needed
                        // rho is the distance from the grid centre; the test below keeps only the
                        // disc of radius √2.
                        rho = Math.Sqrt(Math.Pow(y, 2) + Math.Pow(x, 2));
                        if (rho < Math.Sqrt(2))
                        {
                            // The expression equals π/2 − 2·asin(ρ/2): ρ = 0 gives π/2, ρ = 1
                            // gives π/2 − π/3 = π/6 (30°), and ρ near √2 gives almost 0, so the
                            // centre maps to the largest angle and the rim to zero.
                            p = Math.PI / 2 - 2 * Math.Atan(rho / 2 / Math.Sqrt((-1) * rho / 2 * rho / 2 + 1));
                            p = OA.XRadians(p);
                            // Azimuth clockwise from +y in 0 … 2π: (x, y) = (1, 1) gives π/4, (1,
                            // −1) gives π − π/4 = 3π/4, (−1, −1) gives π + π/4 = 5π/4 and (−1, 1)
                            // gives 2π − π/4 = 7π/4. The y == 0 branch is not reached because y
                            // always carries the 0.01 offset.
                            if (y == 0) fi = Math.Sign(x) * Math.PI / 2;
                            else fi = (2 - Math.Sign(x) - Math.Sign(y * x)) * (Math.PI / 2) + Math.Atan(x / y);
                            fi = OA.XRadians(fi);
                            
                            // fi and p, both passed through XRadians, go to Vector; its x, y and z
                            // are the cell direction used in the sum.
                            v = OA.Vector(fi, p);

                            X = v.x;
                            Y = v.y;
                            Z = v.z;
                            for(int k=0;k<listN.Count;k++)
                            {
                                o.x = listN[k][0];
                                o.y = listN[k][1];
                                o.z = listN[k][2];
                                // The dot product is squared, so a vector and its opposite add the
                                // same amount. Each listed vector adds exp(sm·d²): with d = 1 and
                                // sm = 10 that is e^10 ≈ 22026, with d = 0 it is 1, so for sm ≥ 0
                                // every cell inside the circle holds at least listN.Count.
                                u = Math.Pow(X * o.x + Y * o.y + Z * o.z, 2);
                                psi = u * sm;
                                p = Math.Exp(psi);
                                sum += p;
                            };
                            // The sum is written, then sum, u, psi and p are reset so the next
                            // cell starts from zero; p also serves as the angle variable at the
                            // top of the next cell.
                            pArray.SetValue(sum, i, j);
                            sum = 0; u = 0; psi = 0; p = 0;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + "\r\nError in OAToolsClass.DensityPixels.");
            }
            return pArray;
        }

        //FIELD DIR & DIP, TREND & PLUNGE CALC
        
        /// <summary>
        /// Main function for Plotting Points, Traces or Greatcircles into data frame.
        /// </summary>
        /// <param name="plot">"normals","lineations" or "great circles"</param>
        public static void PlotTool(int hWnd, IMxDocument mxdoc, string plot, string DBlayerName, string workspace, string outputName, string dbidfieldname, string typeFieldName, string DDfieldName, string DfieldName, int selYes, int shpYes)
        {
            // Dispatches on the exact strings "normals", "lineations" and "great circles"; any
            // other value does nothing. shpYes == 0 draws graphics only for the two point kinds,
            // and great circles produce output only with shpYes == 1.
            if (plot == "normals" | plot == "lineations")
            {
                if (plot == "normals")
                {
                    ListNormalsInProj(mxdoc, DBlayerName, dbidfieldname, typeFieldName, DDfieldName, DfieldName, selYes);
                    // Normals are drawn as blue markers of size 2, lineations as red ones.
                    if (shpYes == 0) { PlotPointsGraphics(mxdoc, 0, 0, 255, 2.0); }
                }
                else if (plot == "lineations")
                {
                    ListLineationsInProj(mxdoc, DBlayerName, dbidfieldname, typeFieldName, DDfieldName, DfieldName, selYes);
                    if (shpYes == 0) { PlotPointsGraphics(mxdoc, 255, 0, 0, 2.0); }
                }
                // Nothing listed (the list refused its input) writes no output either.
                if (shpYes == 1 && attList.Count > 0)
                {

                    // The field names line up one to one with the attList columns, ending with "N"
                    // for the OID.
                    IFeatureLayer outputLayer = CSBasicClass.ExportOutput(mxdoc, new string[] { "x", "y", dbidfieldname, typeFieldName, DDfieldName, DfieldName, "N" }, attList, workspace, outputName, "export");
                    if (outputLayer == null) { return; }

                }
            }
            else if (plot == "great circles")
            {
                // Fills coordsList with eleven-slot rows that PlotGreatCircles reads by position.
                ListGreatCirclePoints(mxdoc, DBlayerName, dbidfieldname, typeFieldName, DDfieldName, DfieldName, selYes);
                if (shpYes == 1 && coordsList.Count > 0)
                {
                    // PlotOutput creates the polyline shapefile with the angle fields, N and, for
                    // non-blank names, the id and type fields that PlotGreatCircles then writes.
                    IFeatureClass newFC = PlotOutput(mxdoc, dbidfieldname, typeFieldName, DDfieldName, DfieldName, shpYes, workspace, outputName, "line");
                    if (newFC != null) PlotGreatCircles(newFC, dbidfieldname, typeFieldName, DDfieldName, DfieldName);
                }
                
            }
          
        }
        /// <summary>
        /// Lists XY from OrientationAngle1 and OrientationAngle2 to display in preview form.
        /// </summary>
        public static void ListPointsInProj(double angle1, double angle2)
        {
            // One-point listing for a preview: only coordsList is cleared, the other shared lists
            // keep their contents, and the fifth slot, which the layer listings fill with an OID,
            // gets the constant 9999.
            coordsList.Clear();
            VectorComponents c = new VectorComponents();
            OAFunctions OAFunctions = new OAFunctions();
            // angle1 and angle2 go to Vector unchanged, then AngleToXYinProj gives the canvas
            // position.
            c = OAFunctions.Vector(angle1, angle2);
            double DrawingCanvasX, DrawingCanvasY;
            OAFunctions.AngleToXYinProj(c, out DrawingCanvasX, out DrawingCanvasY);
            coordsList.Add(new double[] { DrawingCanvasX, DrawingCanvasY, angle1, angle2, 9999 });
        }
        /// <summary>
        /// Lists only normals from database to display in preview form. Used also for plotting input structures into dataframe.
        /// </summary>
        public static void ListNormalsInProj(IMxDocument mxdoc, string DBlayerName, string dbidfieldname, string STypefieldname, string DDfieldName, string DfieldName, int selYes)
        {
            // All four shared lists are cleared first, so an early return below leaves them empty
            // rather than holding the previous layer's data.
            coordsList.Clear();
            pointIDList.Clear();
            sTypeList.Clear();
            attList.Clear();
            
            IMap map = CSBasicClass.GetMap(mxdoc);
            if (map == null) return;
            IFeatureLayer iFL = CSBasicClass.GetLayerByName2(DBlayerName, map) as IFeatureLayer;
            if (iFL == null)
            {
                MessageBox.Show("Layer with specified name wasn't found: " + DBlayerName);
                return;
            }
            ESRI.ArcGIS.Geodatabase.ISelectionSet inFeaturesSelectionSet = CSBasicClass.GetSelSet(iFL);
            int iSelCount = CSBasicClass.SelFeatCount(inFeaturesSelectionSet);
            // selYes == 1 reads the current selection, which must not be empty.
            if (iSelCount == 0 & selYes == 1)
            {
                System.Windows.Forms.MessageBox.Show("Option 'only selected features' is checked. But nothing is selected!");
                return;
            }
            
            // selYes == 0 selects every feature, takes that selection set for reading and then
            // clears the layer's selection on the map.
            if (selYes == 0)
            {
                IFeatureSelection selectFeatureLayer = iFL as IFeatureSelection;
                selectFeatureLayer.SelectFeatures(null, esriSelectionResultEnum.esriSelectionResultNew, false);
                inFeaturesSelectionSet = selectFeatureLayer.SelectionSet;
                selectFeatureLayer.Clear();
            }
            
            IFields fields = CSBasicClass.GetFields(iFL);
            int idFieldInd = fields.FindField(dbidfieldname);
            int STypeInd = fields.FindField(STypefieldname);
            int DfieldInd = fields.FindField(DfieldName);
            int DDfieldInd = fields.FindField(DDfieldName);
            // Only the two angle fields are required; id and type have fallbacks below.
            if ((DDfieldInd == -1) || (DfieldInd == -1))
            {
                MessageBox.Show("Dip direction or dip fields weren't found in the attribute table. Select field name from the drop-down list.");
                return;
            }
            // A missing id or type field falls back to the OID field, so those columns then repeat
            // the object ID.
            if (idFieldInd == -1) { dbidfieldname = iFL.FeatureClass.OIDFieldName; idFieldInd = iFL.FeatureClass.Fields.FindField(dbidfieldname); }
            if (STypeInd == -1) { STypefieldname = iFL.FeatureClass.OIDFieldName; STypeInd = iFL.FeatureClass.Fields.FindField(STypefieldname); }

            ICursor cursor;
            IFeatureCursor featureCursor;
            IFeature feature = null;
            VectorComponents v = new VectorComponents(); //Normal = x,y,z
            OAFunctions CSTFunctions = new OAFunctions();
            inFeaturesSelectionSet.Search(null, true, out cursor);
            featureCursor = cursor as IFeatureCursor;
            while ((feature = featureCursor.NextFeature()) != null)
            {
                // Normal receives dip direction then dip, and AngleToXYinProj turns the result
                // into canvas x and y.
                v = CSTFunctions.Normal(Convert.ToDouble(feature.get_Value(DDfieldInd)), Convert.ToDouble(feature.get_Value(DfieldInd)));
                double DrawingCanvasx, DrawingCanvasy;
                CSTFunctions.AngleToXYinProj(v, out DrawingCanvasx, out DrawingCanvasy);
                // The four Add calls keep the lists aligned by index; attList stores the raw
                // attribute objects while coordsList converts angles and OID to double.
                attList.Add(new object[] { DrawingCanvasx, DrawingCanvasy, feature.get_Value(idFieldInd), feature.get_Value(STypeInd), feature.get_Value(DDfieldInd), feature.get_Value(DfieldInd), feature.OID });
                coordsList.Add(new double[] { DrawingCanvasx, DrawingCanvasy, Convert.ToDouble(feature.get_Value(DDfieldInd)), Convert.ToDouble(feature.get_Value(DfieldInd)), Convert.ToDouble(feature.OID) });
                pointIDList.Add(Convert.ToString(feature.get_Value(idFieldInd)));
                sTypeList.Add(Convert.ToString(feature.get_Value(STypeInd)));

            }
        }
        /// <summary>
        /// Like above, but to plot lineations.
        /// </summary>
        public static void ListLineationsInProj(IMxDocument mxdoc, string DBlayerName, string dbidfieldname, string LTypefieldname, string TrfieldName, string PlfieldName, int selYes)
        {
            // Same flow as ListNormalsInProj for lines: trend and plunge go to Vector instead of
            // Normal, with the same selection rules and the same OID fallback for id and type.
            coordsList.Clear();
            pointIDList.Clear();
            sTypeList.Clear();
            attList.Clear();

            IMap map = CSBasicClass.GetMap(mxdoc);
            if (map == null) return;
            IFeatureLayer iFL = CSBasicClass.GetLayerByName2(DBlayerName, map) as IFeatureLayer;
            if (iFL == null)
            {
                MessageBox.Show("Layer with specified name wasn't found: " + DBlayerName);
                return;
            }
            ESRI.ArcGIS.Geodatabase.ISelectionSet inFeaturesSelectionSet = CSBasicClass.GetSelSet(iFL);
            int iSelCount = CSBasicClass.SelFeatCount(inFeaturesSelectionSet);
            if (iSelCount == 0 & selYes == 1)
            {
                System.Windows.Forms.MessageBox.Show("Option 'only selected features' is checked. But nothing is selected!");
                return;
            }

            if (selYes == 0)
            {
                IFeatureSelection selectFeatureLayer = iFL as IFeatureSelection;
                selectFeatureLayer.SelectFeatures(null, esriSelectionResultEnum.esriSelectionResultNew, false);
                inFeaturesSelectionSet = selectFeatureLayer.SelectionSet;
                selectFeatureLayer.Clear();
            }

            IFields fields = CSBasicClass.GetFields(iFL);
            int idFieldInd = fields.FindField(dbidfieldname);
            int LTypeInd = fields.FindField(LTypefieldname);
            int TrfieldInd = fields.FindField(TrfieldName);
            int PlfieldInd = fields.FindField(PlfieldName);
            // Trend and plunge are required; a missing one ends the listing with the lists already
            // cleared.
            if ((TrfieldInd == -1) || (PlfieldInd == -1))
            {
                MessageBox.Show("Trend or plunge fields weren't found in the table. Select field name from the drop-down list.");
                return;
            }
            if (idFieldInd == -1) { dbidfieldname = iFL.FeatureClass.OIDFieldName; idFieldInd = iFL.FeatureClass.Fields.FindField(dbidfieldname); }
            if (LTypeInd == -1) { LTypefieldname = iFL.FeatureClass.OIDFieldName; LTypeInd = iFL.FeatureClass.Fields.FindField(LTypefieldname); }

            ICursor cursor;
            IFeatureCursor featureCursor;
            IFeature feature = null;
            VectorComponents v = new VectorComponents(); //Vector = x,y,z
            OAFunctions CSTFunctions = new OAFunctions();
            inFeaturesSelectionSet.Search(null, true, out cursor);
            featureCursor = cursor as IFeatureCursor;
            while ((feature = featureCursor.NextFeature()) != null)
            {
                // Vector receives trend then plunge; the rest of the row layout matches the normal
                // listing.
                v = CSTFunctions.Vector(Convert.ToDouble(feature.get_Value(TrfieldInd)), Convert.ToDouble(feature.get_Value(PlfieldInd)));
                double DrawingCanvasx, DrawingCanvasy;
                CSTFunctions.AngleToXYinProj(v, out DrawingCanvasx, out DrawingCanvasy);
                attList.Add(new object[] { DrawingCanvasx, DrawingCanvasy, feature.get_Value(idFieldInd), feature.get_Value(LTypeInd), feature.get_Value(TrfieldInd), feature.get_Value(PlfieldInd), feature.OID });
                coordsList.Add(new double[] { DrawingCanvasx, DrawingCanvasy, Convert.ToDouble(feature.get_Value(TrfieldInd)), Convert.ToDouble(feature.get_Value(PlfieldInd)), Convert.ToDouble(feature.OID) });
                pointIDList.Add(Convert.ToString(feature.get_Value(idFieldInd)));
                sTypeList.Add(Convert.ToString(feature.get_Value(LTypeInd)));
                
            }
        }
        /// <summary>
        /// Lists points defining great circle traces.
        /// </summary>
        public static void ListGreatCirclePoints(IMxDocument mxdoc, string DBlayerName, string dbidfieldname, string STypefieldname, string DDfieldName, string DfieldName, int selYes)
        {
            // Cleared first, as in the point listings, so a failure leaves all four lists empty.
            coordsList.Clear();
            pointIDList.Clear();
            sTypeList.Clear();
            attList.Clear();

            IMap map = CSBasicClass.GetMap(mxdoc);
            if (map == null)
                return;

            IFeatureLayer dbFLayer = CSBasicClass.GetLayerByName2(DBlayerName, map) as IFeatureLayer;
            if (dbFLayer == null)
            {
                MessageBox.Show("Layer with specified name wasn't found: " + DBlayerName);
                return;
            }

            ESRI.ArcGIS.Geodatabase.ISelectionSet inFeaturesSelectionSet = CSBasicClass.GetSelSet(dbFLayer);
            int iSelCount = CSBasicClass.SelFeatCount(inFeaturesSelectionSet);
            if (iSelCount == 0 & selYes == 1)
            {
                MessageBox.Show("Option 'only selected features' is checked. But nothing is selected!");
                return;
            }

            // Same select-all-then-clear handling as the point listings when selYes == 0.
            if (selYes == 0)
            {
                IFeatureSelection selectFeatureDbFLayer = dbFLayer as IFeatureSelection;
                selectFeatureDbFLayer.SelectFeatures(null, esriSelectionResultEnum.esriSelectionResultNew, false);
                inFeaturesSelectionSet = selectFeatureDbFLayer.SelectionSet;
                selectFeatureDbFLayer.Clear();
            }

            IFields fields = CSBasicClass.GetFields(dbFLayer);
            int idFieldInd = fields.FindField(dbidfieldname);
            int STypeInd = fields.FindField(STypefieldname);
            int DfieldInd = fields.FindField(DfieldName);
            int DDfieldInd = fields.FindField(DDfieldName);
            if ((DDfieldInd == -1) || (DfieldInd == -1))
            {
                MessageBox.Show("Dip direction or dip fields weren't found in the attribute table. Select field name from the drop-down list.");
                return;
            }
            // Unlike the point listings, a missing id or type field falls back to field index 0,
            // whatever field that is in this class.
            if (idFieldInd == -1) { idFieldInd = 0; }
            if (STypeInd == -1) { STypeInd = 0; }

            ICursor cursor;
            IFeatureCursor featureCursor;
            IFeature feature = null;
            VectorComponents v = new VectorComponents(), v2 = new VectorComponents(), v3 = new VectorComponents();

            OAFunctions CSTFunctions = new OAFunctions();
            inFeaturesSelectionSet.Search(null, true, out cursor);
            featureCursor = cursor as IFeatureCursor;
            while ((feature = featureCursor.NextFeature()) != null)
            {
                // The locals latitude and deviation hold the dip-direction and dip attribute
                // values.
                double latitude = Convert.ToDouble(feature.get_Value(DDfieldInd));
                double deviation = Convert.ToDouble(feature.get_Value(DfieldInd));
                v = CSTFunctions.Vector(latitude, deviation);
                double DrawingCanvasx, DrawingCanvasy, xd1, yd1, xd2, yd2, xda, yda;
                CSTFunctions.AngleToXYinProj(v, out DrawingCanvasx, out DrawingCanvasy);
                // For a dip direction of 30, v2 and v3 use 300 and 120 with a zero second angle to
                // give the two end points of the trace; GreatCircleCenterPoint gets dip direction
                // and dip with the literal 200, 200.
                v2 = CSTFunctions.Vector(latitude + 270, 0);
                CSTFunctions.AngleToXYinProj(v2, out xd1, out yd1);
                v3 = CSTFunctions.Vector(latitude + 90, 0);
                CSTFunctions.AngleToXYinProj(v3, out xd2, out yd2);
                CSTFunctions.GreatCircleCenterPoint(latitude, deviation, out xda, out yda, 200, 200);

                attList.Add(new object[] { DrawingCanvasx, DrawingCanvasy, feature.get_Value(idFieldInd), feature.get_Value(STypeInd), feature.get_Value(DDfieldInd), feature.get_Value(DfieldInd), feature.OID });
                // Eleven slots: [0,1] projected Vector(dip direction, dip), [2,3] and [4,5] the
                // two end points, [6,7] the point from GreatCircleCenterPoint, [8,9] dip direction
                // and dip, [10] OID; PlotGreatCircles depends on these positions.
                coordsList.Add(new double[] { DrawingCanvasx, DrawingCanvasy, xd1, yd1, xd2, yd2, xda, yda, latitude, deviation, Convert.ToDouble(feature.OID) });
                pointIDList.Add(Convert.ToString(feature.get_Value(idFieldInd)));
                sTypeList.Add(Convert.ToString(feature.get_Value(STypeInd)));
            }
        }

        /// <summary>
        /// Creates output shapefile with orientation fields and adds it to the map.
        /// </summary>
        /// <param name="geom">"point" or "line"</param>
        public static IFeatureClass PlotOutput(IMxDocument mxdoc, string dbidfieldname, string STypefieldname, string DDfieldName, string DfieldName, int shpYes, string workspace, string outputShpName, string geom)
        {
            // Creates the output class only when shpYes == 1; with any other value it just
            // refreshes and returns null.
            IMap map = CSBasicClass.GetMap(mxdoc);
            if (map == null) return null;

            IFeatureClass newFC = null;
            if (shpYes == 1)
            {
                IWorkspaceFactory workspaceFactory = CSBasicClass.SHPWorkspaceFactory();
                IFeatureWorkspace featurewsp = CSBasicClass.FeatureWorkspace(workspaceFactory, workspace);
                // geom must be "point" or "line"; a null class from either creator returns null
                // before any field is added.
                if (geom == "point") { newFC = CSBasicClass.CreatePointShapefile(featurewsp, outputShpName, mxdoc.FocusMap.SpatialReference); if (newFC == null) { return null; } }
                else if (geom == "line") { newFC = CSBasicClass.CreatePolylineShapefile(featurewsp, outputShpName, mxdoc.FocusMap.SpatialReference); if (newFC == null) { return null; } }
                // Angle fields are doubles, N is an integer, and the id and type fields are
                // strings added only for non-blank names, which lets callers leave them out.
                CSBasicClass.AddField(newFC, CSBasicClass.CreateField(ESRI.ArcGIS.Geodatabase.esriFieldType.esriFieldTypeDouble, DDfieldName));
                CSBasicClass.AddField(newFC, CSBasicClass.CreateField(ESRI.ArcGIS.Geodatabase.esriFieldType.esriFieldTypeDouble, DfieldName));
                CSBasicClass.AddField(newFC, CSBasicClass.CreateField(ESRI.ArcGIS.Geodatabase.esriFieldType.esriFieldTypeInteger, "N"));
                if (!string.IsNullOrWhiteSpace(dbidfieldname)) { CSBasicClass.AddField(newFC, CSBasicClass.CreateField(ESRI.ArcGIS.Geodatabase.esriFieldType.esriFieldTypeString, dbidfieldname)); }
                if (!string.IsNullOrWhiteSpace(STypefieldname)) { CSBasicClass.AddField(newFC, CSBasicClass.CreateField(ESRI.ArcGIS.Geodatabase.esriFieldType.esriFieldTypeString, STypefieldname)); }

                // The empty class is added to the map here; features are written afterwards by a
                // Plot… method reading coordsList.
                CSBasicClass.AddSHPToArcMap(newFC, outputShpName, mxdoc);
            }
            CSBasicClass.Refresh(mxdoc);
            return newFC;
        }
        /// <summary>
        /// Writes one point per coordsList row at canvas x, y with the two angles and N from slots
        /// 2 to 4; every feature gets the same structureType text in the type field instead of the
        /// per-row sTypeList values.
        /// </summary>
        public static void PlotOrientationInSHP(IMxDocument mxdoc, IFeatureClass newFC, string STypefieldname, string DDfieldName, string DfieldName, string structureType)
        {
            for (int j = 0; j < coordsList.Count; j++)
            {
                IPoint point = new ESRI.ArcGIS.Geometry.PointClass();
                point.X = coordsList[j][0];
                point.Y = coordsList[j][1];

                IFeature feature = newFC.CreateFeature();
                feature.Shape = point as IGeometry;
                // FindField is repeated for every feature and every field; the type field is
                // written only for a non-blank name.
                if (!string.IsNullOrWhiteSpace(STypefieldname)) { feature.set_Value(newFC.Fields.FindField(STypefieldname), structureType); }
                feature.set_Value(newFC.Fields.FindField(DDfieldName), coordsList[j][2]);
                feature.set_Value(newFC.Fields.FindField(DfieldName), coordsList[j][3]);
                feature.set_Value(newFC.Fields.FindField("N"), coordsList[j][4]);
                feature.Store();
            }
            CSBasicClass.Refresh(mxdoc);
        }
        /// <summary>
        /// Same as PlotOrientationInSHP without any type field; it expects five-slot rows from a
        /// point listing, since slot 4 goes to N.
        /// </summary>
        public static void PlotPointsSHP(IMxDocument mxdoc, IFeatureClass newFC, string DDfieldName, string DfieldName)
        {
            for (int j = 0; j < coordsList.Count; j++)
            {
                IPoint point = new ESRI.ArcGIS.Geometry.PointClass();
                point.X = coordsList[j][0];
                point.Y = coordsList[j][1];

                IFeature feature = newFC.CreateFeature();
                feature.Shape = point as IGeometry;
                feature.set_Value(newFC.Fields.FindField(DDfieldName), coordsList[j][2]);
                feature.set_Value(newFC.Fields.FindField(DfieldName), coordsList[j][3]);
                feature.set_Value(newFC.Fields.FindField("N"), coordsList[j][4]);
                feature.Store();
            }
            CSBasicClass.Refresh(mxdoc);
        }
        /// <summary>
        /// Writes points from coordsList and chooses which optional text fields to fill by whether
        /// the output class has them, taking the text from pointIDList and sTypeList at the same
        /// index.
        /// </summary>
        public static void PlotPointsSHPatts(IMxDocument mxdoc, IFeatureClass newFC, string dbidfieldname, string Typefieldname, string DDfieldName, string DfieldName)
        {
            IPoint point;
            IFeature feature;
            int IDFieldInd = newFC.Fields.FindField(dbidfieldname);
            int TypeFieldInd = newFC.Fields.FindField(Typefieldname);
            // The four conditions cover every combination of the two lookups and exclude each
            // other, so exactly one loop runs; `&` on two bools gives the same result as &&.
            if ((IDFieldInd==-1)&(TypeFieldInd==-1))
                for (int j = 0; j < coordsList.Count; j++)
                {
                    point = new ESRI.ArcGIS.Geometry.PointClass();
                    point.X = coordsList[j][0];
                    point.Y = coordsList[j][1];
                    feature = newFC.CreateFeature();
                    feature.Shape = point as IGeometry;
                    feature.set_Value(newFC.Fields.FindField(DDfieldName), coordsList[j][2]);
                    feature.set_Value(newFC.Fields.FindField(DfieldName), coordsList[j][3]);
                    feature.set_Value(newFC.Fields.FindField("N"), coordsList[j][4]);
                    feature.Store();
                }
            // Type field present, id field absent: the type text comes from sTypeList[j].
            if ((IDFieldInd==-1)&(TypeFieldInd!=-1))
                for (int j = 0; j < coordsList.Count; j++)
                {
                    point = new ESRI.ArcGIS.Geometry.PointClass();
                    point.X = coordsList[j][0];
                    point.Y = coordsList[j][1];
                    feature = newFC.CreateFeature();
                    feature.Shape = point as IGeometry;
                    feature.set_Value(newFC.Fields.FindField(Typefieldname), sTypeList[j]);
                    feature.set_Value(newFC.Fields.FindField(DDfieldName), coordsList[j][2]);
                    feature.set_Value(newFC.Fields.FindField(DfieldName), coordsList[j][3]);
                    feature.set_Value(newFC.Fields.FindField("N"), coordsList[j][4]);
                    feature.Store();
                }
            // Id field present, type field absent: the id text comes from pointIDList[j].
            if ((IDFieldInd!=-1)&(TypeFieldInd==-1))
                for (int j = 0; j < coordsList.Count; j++)
                {
                    point = new ESRI.ArcGIS.Geometry.PointClass();
                    point.X = coordsList[j][0];
                    point.Y = coordsList[j][1];
                    feature = newFC.CreateFeature();
                    feature.Shape = point as IGeometry;
                    feature.set_Value(newFC.Fields.FindField(dbidfieldname), pointIDList[j]);
                    feature.set_Value(newFC.Fields.FindField(DDfieldName), coordsList[j][2]);
                    feature.set_Value(newFC.Fields.FindField(DfieldName), coordsList[j][3]);
                    feature.set_Value(newFC.Fields.FindField("N"), coordsList[j][4]);
                    feature.Store();
                }
            // Both fields present: both texts are written along with the angles and N.
            if ((IDFieldInd!=-1)&(TypeFieldInd!=-1))
                for (int j = 0; j < coordsList.Count; j++)
                {
                    point = new ESRI.ArcGIS.Geometry.PointClass();
                    point.X = coordsList[j][0];
                    point.Y = coordsList[j][1];
                    feature = newFC.CreateFeature();
                    feature.Shape = point as IGeometry;
                    feature.set_Value(newFC.Fields.FindField(dbidfieldname), pointIDList[j]);
                    feature.set_Value(newFC.Fields.FindField(Typefieldname), sTypeList[j]);
                    feature.set_Value(newFC.Fields.FindField(DDfieldName), coordsList[j][2]);
                    feature.set_Value(newFC.Fields.FindField(DfieldName), coordsList[j][3]);
                    feature.set_Value(newFC.Fields.FindField("N"), coordsList[j][4]);
                    feature.Store();
                }
            CSBasicClass.Refresh(mxdoc);
        }


        /// <summary>
        /// Adds listed points to the map as marker graphics.
        /// </summary>
        public static void PlotPointsGraphics(IMxDocument mxdoc, int r, int g, int b, double size)
        {
            // Adds one marker element per coordsList row at canvas x, y in one colour and size to
            // the map's graphics container rather than to a feature class.
            IRgbColor color = CSBasicClass.Color(r, g, b);
            IGraphicsContainer graphicsContainer = CSBasicClass.GetMap(mxdoc) as IGraphicsContainer;
            for (int j = 0; j < coordsList.Count; j++)
            {
                IPoint point = new ESRI.ArcGIS.Geometry.PointClass();
                point.X = coordsList[j][0];
                point.Y = coordsList[j][1];
                IElement element = new MarkerElementClass();
                element.Geometry = point;
                // The element is added first and its symbol set afterwards on the same object; the
                // single Refresh after the loop shows all markers.
                graphicsContainer.AddElement(element, 0);
                IMarkerElement markerEl = element as ESRI.ArcGIS.Carto.IMarkerElement;
                markerEl.Symbol = CSBasicClass.SimMarkerSymbol(color, size);

            };
            CSBasicClass.Refresh(mxdoc);
        }
        public static void PlotGreatCircles(IFeatureClass newFC, string dbidfieldname, string STypefieldname, string DDfieldName, string DfieldName)
        {
            // Type.Missing fills the optional before and after arguments of AddSegment and
            // AddPoint, which then append at the end.
            object missing = Type.Missing;

            for (int j = 0; j < coordsList.Count; j++)
            {
                //definning 3 points
                IPoint pointFrom = new ESRI.ArcGIS.Geometry.PointClass();
                // ICircularArc.PutCoords takes centre, from point and to point in that order, so
                // pointFrom (slots 6 and 7) is the arc centre and the arc runs clockwise from
                // slots 2,3 to slots 4,5.
                pointFrom.X = coordsList[j][6];
                pointFrom.Y = coordsList[j][7];
                IPoint pointTo = new ESRI.ArcGIS.Geometry.PointClass();
                pointTo.X = coordsList[j][2];
                pointTo.Y = coordsList[j][3];
                IPoint pointAn = new ESRI.ArcGIS.Geometry.PointClass();
                pointAn.X = coordsList[j][4];
                pointAn.Y = coordsList[j][5];
                // The comparison is exact: only a dip stored as exactly 90 takes the straight-line
                // branch, while 89.9 is still drawn as an arc.
                if (coordsList[j][9] != 90) //vertical planes are drawn as straight lines
                {
                    ICircularArc dipDirLine = new CircularArcClass();
                    dipDirLine.PutCoords(pointFrom, pointTo, pointAn, esriArcOrientation.esriArcClockwise);
                    ISegment arcSegment = dipDirLine as ISegment;
                    ISegmentCollection segmentCollection = new ESRI.ArcGIS.Geometry.PolylineClass() as ISegmentCollection;
                    // The arc becomes the only segment of a new polyline, matching the line
                    // shapefile made by PlotOutput.
                    segmentCollection.AddSegment(arcSegment, ref missing, ref missing);  //Polyline geometry -  you can access like IPolyline

                    IFeature feature = newFC.CreateFeature();
                    feature.Shape = segmentCollection as IGeometry; //Polyline
                    // Id and type are written only for non-blank names, mirroring the fields
                    // PlotOutput added.
                    if (!string.IsNullOrWhiteSpace(dbidfieldname)) { feature.set_Value(newFC.Fields.FindField(dbidfieldname), pointIDList[j]); }
                    if (!string.IsNullOrWhiteSpace(STypefieldname)) { feature.set_Value(newFC.Fields.FindField(STypefieldname), sTypeList[j]); }
                    feature.set_Value(newFC.Fields.FindField(DDfieldName), coordsList[j][8]);
                    feature.set_Value(newFC.Fields.FindField(DfieldName), coordsList[j][9]);
                    feature.set_Value(newFC.Fields.FindField("N"), coordsList[j][10]);
                    feature.Store();
                }
                else
                {
                    // A straight two-point polyline between the end points in slots 2,3 and 4,5;
                    // the centre point is not used here.
                    IPointCollection dipDirLine = new PolylineClass();
                    dipDirLine.AddPoint(pointTo, ref missing, ref missing);
                    dipDirLine.AddPoint(pointAn, ref missing, ref missing);
                    IFeature feature = newFC.CreateFeature();
                    feature.Shape = dipDirLine as IGeometry;
                    if (!string.IsNullOrWhiteSpace(dbidfieldname)) { feature.set_Value(newFC.Fields.FindField(dbidfieldname), pointIDList[j]); }
                    if (!string.IsNullOrWhiteSpace(STypefieldname)) { feature.set_Value(newFC.Fields.FindField(STypefieldname), sTypeList[j]); }
                    feature.set_Value(newFC.Fields.FindField(DDfieldName), coordsList[j][8]);
                    feature.set_Value(newFC.Fields.FindField(DfieldName), coordsList[j][9]);
                    feature.set_Value(newFC.Fields.FindField("N"), coordsList[j][10]);
                    feature.Store();
                }

            };
        }
        /// <summary>
        /// Returns null when the map, the layer or a required selection is missing, and an empty
        /// list when a field is missing or structureType is neither "normal" nor "lineation";
        /// otherwise one x, y, z row per feature.
        /// </summary>
        public static List<double[]> ListOfVectors(IMxDocument mxdoc, string DBlayerName, string DDfieldName, string DfieldName, int selYes, string structureType)
        {
            List<double[]> listN = new List<double[]>();
            listN.Clear();
            IMap map = CSBasicClass.GetMap(mxdoc);
            if (map == null) return null;
            IFeatureLayer dbFLayer = CSBasicClass.GetLayerByName2(DBlayerName, map) as IFeatureLayer;
            if (dbFLayer == null)
            {
                MessageBox.Show("Layer with specified name wasn't found: " + DBlayerName);
                return null;
            }
            ESRI.ArcGIS.Geodatabase.ISelectionSet inFeaturesSelectionSet = CSBasicClass.GetSelSet(dbFLayer);
            int iSelCount = CSBasicClass.SelFeatCount(inFeaturesSelectionSet);
            if (iSelCount == 0 & selYes == 1)
            {
                MessageBox.Show("Option 'only selected features' is checked. But nothing is selected!");
                return null;
            }

            // With selYes == 0 every feature is read and the layer's selection is cleared
            // afterwards, as in the listing methods.
            if (selYes == 0)
            {
                IFeatureSelection selectFeatureLayer = dbFLayer as IFeatureSelection;
                selectFeatureLayer.SelectFeatures(null, esriSelectionResultEnum.esriSelectionResultNew, false);
                inFeaturesSelectionSet = selectFeatureLayer.SelectionSet;
                selectFeatureLayer.Clear();
            }
            VectorComponents v = new VectorComponents();
            
            IFields fields = CSBasicClass.GetFields(dbFLayer);
            int DfieldInd = fields.FindField(DfieldName);
            int DDfieldInd = fields.FindField(DDfieldName);
            // Both fields must exist; otherwise a message is shown and the empty list is returned.
            if ((DDfieldInd!=-1)&(DfieldInd!=-1))
            {
                ICursor cursor;
                IFeatureCursor featureCursor;
                IFeature feature = null;
                inFeaturesSelectionSet.Search(null, true, out cursor);
                featureCursor = cursor as IFeatureCursor;
                OAFunctions CSTFunctions = new OAFunctions();                
                // "normal" reads the two fields as dip direction and dip through Normal;
                // "lineation" reads them as trend and plunge through Vector.
                if (structureType == "normal")
                {
                    while ((feature = featureCursor.NextFeature()) != null)
                    {
                        v = CSTFunctions.Normal(Convert.ToDouble(feature.get_Value(DDfieldInd)), Convert.ToDouble(feature.get_Value(DfieldInd)));
                        listN.Add(new double[3] { v.x, v.y, v.z });
                    }
                }
                else if (structureType == "lineation")
                {
                    while ((feature = featureCursor.NextFeature()) != null)
                    {
                        v = CSTFunctions.Vector(Convert.ToDouble(feature.get_Value(DDfieldInd)), Convert.ToDouble(feature.get_Value(DfieldInd)));
                        listN.Add(new double[3] { v.x, v.y, v.z });
                    }
                }
            }
            else
            {
                MessageBox.Show("One of the defined field wasn't found in the attribute table. Select field name from the drop-down list.");

            }
            return listN;
        }


        //:::::STATISTICS::::::
        static int[] v = new int[18];
        /// <summary>
        /// Together with v above: v holds per 10-degree class the sum of rounded weights (line
        /// lengths, or 1 per item), and b counts the items per class. Both are static and shared;
        /// FrequencyArray clears them and FindArrayMax is run on v.
        /// </summary>
        static int[] b = new int[18];

        /// <summary>
        /// Main function for Calculating Histograms: new stats_SHP_2D (no frequency cal.)
        /// </summary>
        public static void CalcHisto(IMxDocument mxdoc, string plineLayerName, string dipdirField, string workspace, string outputShpName, bool weighted, string geometry, int wayOfAz)
        {
            // Builds the azimuth list from the layer, counts it into v and b, takes the maximum of
            // v, then creates a polygon shapefile that CreateRoseShape fills using that maximum
            // before the class is added to the map.
            IMap map = CSBasicClass.GetMap(mxdoc);
            if (map == null) return;
            IFeatureLayer flayer = CSBasicClass.GetLayerByName2(plineLayerName, map) as IFeatureLayer;
            if (flayer == null)
            {
                MessageBox.Show("Layer with specified name wasn't found: " + plineLayerName);
                return;
            }
            
            bool frArrCreated;

            // geometry must be "line" or "point"; "point" reads strikes from dipdirField, while
            // "line" ignores it.
            if (geometry == "line")
            {
                List<double[]> azList = CreateAzimuthsList(flayer, "line", "");
                frArrCreated=FrequencyArray(weighted, map, wayOfAz, azList, "line");
                // false means the azimuth list was null because the geometry did not match, which
                // was already reported.
                if (frArrCreated == false) { return; }
            }
            else if (geometry == "point")
            {              
                List<double[]> azList = CreateAzimuthsList(flayer, "point", dipdirField);
                frArrCreated= FrequencyArray(weighted, map, wayOfAz, azList, "point");
                if (frArrCreated == false) { return; }
            }
            
            // A maximum of 0 means nothing was counted; FindArrayMax has shown its message, so no
            // shapefile is created.
            int maxFr = FindArrayMax(v);
            if (maxFr == 0)
            {
                return;
            }
            IFeatureClass newFC = CreateHistoShp(mxdoc, workspace, outputShpName);
            if (newFC == null) { return; }
            CreateRoseShape(newFC, maxFr);
            CSBasicClass.AddSHPToArcMap(newFC, outputShpName, mxdoc);
            CSBasicClass.Refresh(mxdoc);  
            
        }
        /// <summary>
        /// Builds the rose diagram into an existing feature class.
        /// </summary>
        public static void testhisto(IMxDocument mxdoc, IFeatureClass newFC, string plineLayerName, string workspace, bool weighted, int wayOfAz)
        {
            // Same as the line path of CalcHisto, but the rose is written into a class supplied by
            // the caller and nothing is created or added to the map here.
            IMap map = CSBasicClass.GetMap(mxdoc);
            if (map == null) return;
            IFeatureLayer flayer = CSBasicClass.GetLayerByName2(plineLayerName, map) as IFeatureLayer;
            if (flayer == null)
            {
                MessageBox.Show("Layer with specified name wasn't found: " + plineLayerName);
                return;
            }
            List<double[]> azList = CreateAzimuthsList(flayer, "line", "");
            bool frArrCreated = FrequencyArray(weighted, map, wayOfAz, azList, "line");
            if (frArrCreated == false) { return; }
            int maxFr = FindArrayMax(v);
            if (maxFr == 0)
            {
                return;
            }
            // The class is checked only after counting, so v and b are already refilled even when
            // it is null.
            if (newFC == null) { return; }
            CreateRoseShape(newFC, maxFr);
            
        }

        /// <summary>
        /// Filling in frequency arrays.
        /// </summary>
        private static bool FrequencyArray(bool weighted, IMap map, int wayOfAz, List<double[]> azList, string geometry)
        {
            // A null list (wrong geometry, already reported) builds no diagram.
            if (azList == null) return false;
            try
            {
                // Both arrays are zeroed first so counts from an earlier call are not added to.
                Array.Clear(v, 0, 18);
                Array.Clear(b, 0, 18);
                if (geometry == "line")
                {
                    // wayOfAz == 1 counts the straight from-to azimuth (column 1); any other value
                    // counts the segment-averaged azimuth (column 0).
                    if (wayOfAz == 1)
                    {
                        // Weighted runs add the polyline length (column 2) to v instead of 1; b
                        // still counts one per line either way.
                        if (weighted==true)
                        {
                            for (int i = 0; i < azList.Count ; i++)
                            {
                                // Convert.ToInt32 rounds to the nearest whole degree, with halves
                                // going to the even number: 9.6 becomes 10 and lands in class 1,
                                // while 10.5 becomes 10.
                                Find10degClass(Convert.ToInt32(azList[i][1]), azList[i][2]);
                            }
                        }
                        else
                        {
                            for (int i = 0; i < azList.Count; i++)
                            {
                                Find10degClass(Convert.ToInt32(azList[i][1]), 1);
                            }
                        }
                    }
                    else //two-way
                    {
                        if (weighted == true)
                        {
                            for (int i = 0; i < azList.Count ; i++)
                            {
                                Find10degClass(Convert.ToInt32(azList[i][0]), azList[i][2]);
                            }
                        }
                        else
                        {
                            for (int i = 0; i < azList.Count; i++)
                            {
                                Find10degClass(Convert.ToInt32(azList[i][0]), 1);
                            }
                        }
                    }
                }
                else if (geometry == "point")//not weighted, cannot be
                {
                    // Point layers are always counted one per feature, by strike from column 0.
                    for (int i = 0; i < azList.Count ; i++)
                    {
                        Find10degClass(Convert.ToInt32(azList[i][0]), 1);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception while counting is rethrown with a method name added; the arrays
                // may then hold partial counts.
                throw new Exception(ex.Message + "\r\nError in OAToolsClass.FrequencyArrayFromLine.");
            }
            return true;
        }
        /// <summary>
        /// Calcultes a point on given distance, then rotates it with specified angle
        /// </summary>
        private static IPoint ConstructAngleDistance(IPoint point, double angle, double distance) //distance in metres
        {
            // Degrees to radians: 90 becomes π/2. IConstructPoint.ConstructAngleDistance then
            // places the new point at that distance from point in that direction.
            IConstructPoint constructpoint = new ESRI.ArcGIS.Geometry.PointClass();
            double radAngle = angle * 2 * Math.PI / 360;
            constructpoint.ConstructAngleDistance(point, radAngle, distance);
            return constructpoint as IPoint;
        }
        /// <summary>
        /// Finds a correct, for instance 10 deg, class which lengts to add.
        /// </summary>
        private static void Find10degClass(int angle, double length)
        {
            // The weight is rounded first (Math.Round also sends halves to the even number, so 2.5
            // adds 2), then the angle is folded with % 180 so opposite directions share a class:
            // 195 becomes 15, class 1.
            int i = Convert.ToInt32(Math.Round(length));
            angle = angle % 180;
            // Integer division gives the class: 0 to 9 is class 0, 170 to 179 is class 17. A
            // negative angle keeps its sign under %, gives a negative class and matches no case,
            // so it is not counted.
            int value = angle / 10;
            switch (value)
            {
                // Every case adds the weight to v and one to b at the same index, keeping the two
                // arrays aligned.
                case 0:
                    //Class 0 - 10 (10 excluding)
                    v[0] = v[0] + i;
                    b[0] = b[0] + 1;
                    break;
                case 1:
                    //Class 10 - 20 (20 excluding)
                    v[1] = v[1] + i;
                    b[1] = b[1] + 1;
                    break;
                case 2:
                    v[2] = v[2] + i;
                    b[2] = b[2] + 1;
                    break;
                case 3:
                    v[3] = v[3] + i;
                    b[3] = b[3] + 1;
                    break;
                case 4:
                    v[4] = v[4] + i;
                    b[4] = b[4] + 1;
                    break;
                case 5:
                    v[5] = v[5] + i;
                    b[5] = b[5] + 1;
                    break;
                case 6:
                    v[6] = v[6] + i;
                    b[6] = b[6] + 1;
                    break;
                case 7:
                    v[7] = v[7] + i;
                    b[7] = b[7] + 1;
                    break;
                case 8:
                    v[8] = v[8] + i;
                    b[8] = b[8] + 1;
                    break;
                case 9:
                    v[9] = v[9] + i;
                    b[9] = b[9] + 1;
                    break;
                case 10:
                    v[10] = v[10] + i;
                    b[10] = b[10] + 1;
                    break;
                case 11:
                    v[11] = v[11] + i;
                    b[11] = b[11] + 1;
                    break;
                case 12:
                    v[12] = v[12] + i;
                    b[12] = b[12] + 1;
                    break;
                case 13:
                    v[13] = v[13] + i;
                    b[13] = b[13] + 1;
                    break;
                case 14:
                    v[14] = v[14] + i;
                    b[14] = b[14] + 1;
                    break;
                case 15:
                    v[15] = v[15] + i;
                    b[15] = b[15] + 1;
                    break;
                case 16:
                    v[16] = v[16] + i;
                    b[16] = b[16] + 1;
                    break;
                case 17:
                    v[17] = v[17] + i;
                    b[17] = b[17] + 1;
                    break;
            }
        }
        /// <summary>
        /// Finds a correct maximum value from array.
        /// </summary>
        private static int FindArrayMax(int[] array)
        {
            // Starts at 0, so the result is the largest positive entry; an array with no positive
            // entry returns 0 after a message.
            int max = 0;
            for (int i = 0; i < array.Length; i++)
            {
                if (array[i] > max)
                {
                    max = array[i];
                }
            }
            if (max == 0) 
            {
                MessageBox.Show("No feature was identified.");
                return 0;
            }
            else { return max; }
        }
        /// <summary>
        /// Creates polygon shapefile for the rose diagram.
        /// </summary>
        private static IFeatureClass CreateHistoShp(IMxDocument mxdoc, string workspace, string outputShpName)
        {
            try
            {
                // Polygon shapefile in the focus map's spatial reference with class_no (integer)
                // and count, tot_length, rel_length (double); the caller fills it and adds it to
                // the map.
                IWorkspaceFactory workspaceFactory = CSBasicClass.SHPWorkspaceFactory();
                IFeatureWorkspace newWorkspace = CSBasicClass.FeatureWorkspace(workspaceFactory, workspace);
                IFeatureClass newFC = CSBasicClass.CreatePolygonShapefile(newWorkspace, outputShpName, mxdoc.FocusMap.SpatialReference);
                if (newFC == null) { return null; }

                CSBasicClass.AddField(newFC, CSBasicClass.CreateField(ESRI.ArcGIS.Geodatabase.esriFieldType.esriFieldTypeInteger, "class_no"));
                CSBasicClass.AddField(newFC, CSBasicClass.CreateField(ESRI.ArcGIS.Geodatabase.esriFieldType.esriFieldTypeDouble, "count"));
                CSBasicClass.AddField(newFC, CSBasicClass.CreateField(ESRI.ArcGIS.Geodatabase.esriFieldType.esriFieldTypeDouble, "tot_length"));
                CSBasicClass.AddField(newFC, CSBasicClass.CreateField(ESRI.ArcGIS.Geodatabase.esriFieldType.esriFieldTypeDouble, "rel_length"));
                return newFC;
            }
            catch (Exception ex) { throw new Exception(ex.Message + "\r\nError in OAToolsClass.CreateHistoShp."); }
        }


        /// <summary>
        /// Writes the segment-averaged and from-to azimuths of each polyline into two new fields of
        /// the layer's own feature class.
        /// </summary>
        public static void CalcAzimuths(IFeatureLayer flayer)
        {
            try
            {
                // Only polyline classes are accepted; anything else ends with a message before any
                // field is added.
                if (flayer.FeatureClass.ShapeType != ESRI.ArcGIS.Geometry.esriGeometryType.esriGeometryPolyline)
                {
                    MessageBox.Show("Feature class must be polyline geometry!");
                    return;
                }
                // AvgAzimuth and FrmToAngle are added to the input feature class itself on every
                // run.
                IField avgAzField = CSBasicClass.CreateField(ESRI.ArcGIS.Geodatabase.esriFieldType.esriFieldTypeDouble, "AvgAzimuth");
                IField azFiToAngleField = CSBasicClass.CreateField(ESRI.ArcGIS.Geodatabase.esriFieldType.esriFieldTypeDouble, "FrmToAngle");
                CSBasicClass.AddField(flayer.FeatureClass, avgAzField);
                CSBasicClass.AddField(flayer.FeatureClass, azFiToAngleField);

                ESRI.ArcGIS.Geodatabase.ISelectionSet featureSelection = CSBasicClass.ReadSelectionOrAll(flayer);
                ICursor cursor;
                IFeatureCursor featureCursor;
                IFeature feature = null;
                // Features are paired with azList rows by position: this cursor and the one inside
                // CreateAzimuthsList both read the set ReadSelectionOrAll returns, and the k-th
                // feature gets the k-th row, so both must yield features in the same order.
                featureSelection.Search(null, true, out cursor);
                featureCursor = cursor as IFeatureCursor;
                List<double[]> azList = CreateAzimuthsList(flayer, "line", "");
                int listCount = 0;
                while ((feature = featureCursor.NextFeature()) != null)
                {
                    // Values are rounded to whole degrees before storing: 123.6 is written as 124.
                    feature.set_Value(flayer.FeatureClass.Fields.FindField("AvgAzimuth"), Math.Round(azList[listCount][0])); //AVERAGE AZIMUTH
                    feature.set_Value(flayer.FeatureClass.Fields.FindField("FrmToAngle"), Math.Round(azList[listCount][1])); //FROM TO ANGLE
                    feature.Store();
                    listCount++;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + "\r\nError in OAToolsClass.CalcAzimuths.");
            }

        }

        /// <summary>
        /// Reads the set ReadSelectionOrAll returns and produces one row per feature: for "line"
        /// the segment-averaged azimuth, the from-to azimuth and the length; for "point" the strike
        /// from the dip-direction field.
        /// </summary>
        public static List<double[]> CreateAzimuthsList(IFeatureLayer flayer, string geometry, string dipdirField)
        {
            List<double[]> pkgDirFrequencyArray = new List<double[]>();
            try
            {
                ESRI.ArcGIS.Geodatabase.ISelectionSet featureSelection = CSBasicClass.ReadSelectionOrAll(flayer);

                IFeature feature = null;
                ICursor cursor;
                IFeatureCursor featureCursor;
                featureSelection.Search(null, true, out cursor);
                featureCursor = cursor as IFeatureCursor;
                // A class whose shape type does not match the requested geometry gets a message
                // and a null result; a geometry string other than "line" or "point" gives an empty
                // list.
                if (geometry == "line")
                {
                    if (flayer.FeatureClass.ShapeType != ESRI.ArcGIS.Geometry.esriGeometryType.esriGeometryPolyline)
                    {
                        MessageBox.Show("Feature class must be polyline geometry!");
                        return null;
                    }
                    IPolyline polyLine = null;
                    ISegment segment = null;
                    ISegmentCollection segmentCollection = null;
                    ILine line = null;
                    double segAzimuth = 0;
                    double avgAzimuth = 0;
                    double azFrTo = 0;

                    List<double> azimuthList = new List<double>();
                    OAFunctions pOA = new OAFunctions();
                    while ((feature = featureCursor.NextFeature()) != null)
                    {
                        polyLine = feature.Shape as IPolyline;
                        segmentCollection = polyLine as ISegmentCollection;
                        azimuthList.Clear();
                        // Each segment is cast to ILine for Get_Azimuth, and every result passes
                        // through XRadians before averaging.
                        for (int j = 0; j < segmentCollection.SegmentCount; j++)
                        {
                            segment = segmentCollection.get_Segment(j); //note: first segment is segmentCollection.get_Segment(0)
                            line = segment as ILine;
                            segAzimuth = pOA.XRadians(CSBasicClass.Get_Azimuth(line));
                            azimuthList.Add(segAzimuth);
                        }
                        // MeanVectorInPlane combines the per-segment azimuths of one polyline;
                        // azimuthList is cleared for each feature so lines do not mix.
                        avgAzimuth = pOA.MeanVectorInPlane(azimuthList);
                        // The from-to azimuth uses only the first and last vertex, so for a bent
                        // line it can differ widely from the averaged value.
                        azFrTo = pOA.XRadians(CSBasicClass.Get_Azimuth(polyLine.FromPoint, polyLine.ToPoint));
                        pkgDirFrequencyArray.Add(new double[3] { avgAzimuth, azFrTo, polyLine.Length });
                    }
                }
                else if (geometry == "point")
                {
                    if (flayer.FeatureClass.ShapeType != ESRI.ArcGIS.Geometry.esriGeometryType.esriGeometryPoint)
                    {
                        MessageBox.Show("Feature class must be point geometry!");
                        return null;
                    }
                    double strike = 0;
                    OAFunctions pOA = new OAFunctions();
                    while ((feature = featureCursor.NextFeature()) != null)
                    {
                        // GetStrike receives the dip-direction value; the field is looked up again
                        // for every feature.
                        strike = pOA.GetStrike(Convert.ToDouble(feature.get_Value(flayer.FeatureClass.Fields.FindField(dipdirField))));
                        pkgDirFrequencyArray.Add(new double[1] { strike });
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + "\r\nError in OAToolsClass.CalcAzimuths.");
            }
            
            return pkgDirFrequencyArray;
        }
        /// <summary>
        /// Selects features of the target layer linked to the selected features of the source layer.
        /// </summary>
        /// <param name="linkDir">"diagram-map" or "map-diagram"</param>
        public static void LinkData(IMxDocument mxdoc, IFeatureLayer flayerFr, IFeatureLayer flayerTo, string linkDir)
        {
            try
            {
                // XY event layers are refused on either side.
                if (flayerFr.DataSourceType == "XY Event Source")
                {
                    MessageBox.Show("Sorry, Link cannot work with Event layers, export and save the layer.");
                    return;
                }
                if (flayerTo.DataSourceType == "XY Event Source")
                {
                    MessageBox.Show("Sorry, Link cannot work with Event layers, export and save the layer.");
                    return;
                }
                ESRI.ArcGIS.Geodatabase.ISelectionSet inFeaturesSelectionSet = CSBasicClass.GetSelSet(flayerFr);
                IFeatureSelection selectFeatureLayer = flayerTo as IFeatureSelection;

                ITable fromLayer = flayerFr.FeatureClass as ITable;
                IFields fieldsFrom = fromLayer.Fields;

                ITable toLayer = flayerTo.FeatureClass as ITable;
                IFields fieldsTo = toLayer.Fields;

                IFeature featureFrom = null;
                IFeature featureTo = null;
                
                int NfieldFrInd = 0;
                int NfieldToInd = 0;
                // "diagram-map": the source (diagram points) supplies N and the target supplies
                // its OID; "map-diagram" swaps the roles. This works because PlotTool exports
                // attList with the source OID in the column it names "N".
                if (linkDir == "diagram-map") //there-and-back reference
                {
                    NfieldFrInd = flayerFr.FeatureClass.Fields.FindField("N");
                    string fieldOID=flayerTo.FeatureClass.OIDFieldName;
                    NfieldToInd = flayerTo.FeatureClass.Fields.FindField(fieldOID);
                }
                else if (linkDir == "map-diagram")
                {
                    NfieldToInd = flayerTo.FeatureClass.Fields.FindField("N");
                    string fieldOID=flayerFr.FeatureClass.OIDFieldName;
                    NfieldFrInd = flayerFr.FeatureClass.Fields.FindField(fieldOID);
                    
                }
                if ((NfieldFrInd == -1) || (NfieldToInd == -1))
                {
                    MessageBox.Show("N field wasn't found in the attribute table of diagram points.");
                    return;
                }
                // The target selection is cleared first, so afterwards it holds only the matched
                // features.
                selectFeatureLayer.Clear();
                ESRI.ArcGIS.Geodatabase.IFeatureCursor featCurArc = CSBasicClass.FeatureCursor(flayerTo.FeatureClass, null, true);
                featureTo = null;
                
                // For each target feature the source selection is searched again: 5,000 targets
                // against 100 selected sources make 500,000 comparisons.
                while ((featureTo = featCurArc.NextFeature()) != null)
                {
                    ESRI.ArcGIS.Geodatabase.ICursor featCursor;
                    inFeaturesSelectionSet.Search(null, true, out featCursor);
                    ESRI.ArcGIS.Geodatabase.IFeatureCursor featCurArc2 = featCursor as ESRI.ArcGIS.Geodatabase.IFeatureCursor;
                    featureFrom = null;
                    while ((featureFrom = featCurArc2.NextFeature()) != null)
                    {
                        // Both values are compared as doubles, so an OID of 12 matches an N stored
                        // as 12.0.
                        if (Convert.ToDouble(featureTo.get_Value(NfieldToInd)) == Convert.ToDouble(featureFrom.get_Value(NfieldFrInd)))
                        {
                            // A target feature matching several source features is added once per
                            // match.
                            selectFeatureLayer.Add(featureTo);
                        }
                     
                     }
                
                }
                CSBasicClass.Refresh(mxdoc);
                mxdoc.UpdateContents();
            }
            catch (Exception ex) { throw new Exception(ex.Message + "\r\nError in OAToolsClass.LinkData."); }
        
        }
        /// <summary>
        /// Eigenvalues, eigenvectors and shape and strength parameters of the orientation tensor.
        /// </summary>
        public static List<double[]> Statistics(List<double[]> listN)
        {
            
            // An empty input shows a message and returns an empty list, not null.
            List<double[]> outList = new List<double[]>();
            if (listN.Count > 0)
            {
                try
                {
                    OAFunctions CSTFunctions = new OAFunctions();
                    // Matrix2 builds the matrix from every vector; after Sort3numbers the order of
                    // s.x, s.y and s.z fixes the order of the three eigenvectors below.
                    Matrix TOT = CSTFunctions.Matrix2(listN);
                    VectorComponents s = CSTFunctions.EigenValues(TOT);
                    s = CSTFunctions.Sort3numbers(s);
                    // Rows: [0] the three sorted eigenvalues, [1] to [3] the unit eigenvectors for
                    // s.x, s.y and s.z in that order, [4] the shape and strength parameters
                    // computed from the same values.
                    outList.Add(new double[3] { s.x, s.y, s.z });
                    VectorComponents n1u = CSTFunctions.EigenVector(TOT, s.x);
                    n1u = CSTFunctions.UnitVector(n1u);
                    outList.Add(new double[3] { n1u.x, n1u.y, n1u.z });
                    VectorComponents n2u = CSTFunctions.EigenVector(TOT, s.y);
                    n2u = CSTFunctions.UnitVector(n2u);
                    outList.Add(new double[3] { n2u.x, n2u.y, n2u.z });
                    VectorComponents n3u = CSTFunctions.EigenVector(TOT, s.z);
                    n3u = CSTFunctions.UnitVector(n3u);
                    outList.Add(new double[3] { n3u.x, n3u.y, n3u.z });
                    outList.Add(new double[2] { CSTFunctions.ShapeParameter(s), CSTFunctions.StrengthParameter(s) });
                    
                }
                catch (Exception ex) { throw new Exception(ex.Message + "\r\nError in OAToolsClass.Statistics."); }
            }
            else { MessageBox.Show("No feature identified."); }
            return outList;
        }
    }
}
