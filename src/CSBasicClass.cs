/*
 * Static helpers for an ArcMap add-in that wrap ArcObjects calls: switching the document's maps
 * and frames, building symbols and colors, opening shapefile, text and raster workspaces, finding
 * layers, reading raster pixels, creating shapefiles and fields, and small geometry calculations.
 * No state is kept between calls, and each method works on the objects passed to it. The longest
 * chain turns coordinate rows into layers. ExportOutput calls EventOutput, which writes a text
 * table through CSFunctions.WriteTxt3, reopens it with GetTableFromFolder, registers it with
 * AddTable and wraps it with EventXY. For "export", CheckExportAdd then runs ExportLayer, reopens
 * the shapefile with FeatureClass and adds it with AddSHPToArcMap.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.DataSourcesRaster;
using ESRI.ArcGIS.GeoDatabaseUI;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.DataSourcesOleDB;
using System.IO;

namespace OAToolsLib
{
    /// <summary>
    /// Holds only static methods and no fields, so calls can be made in any order and share
    /// nothing. Most methods catch any exception and throw a new plain Exception whose message is
    /// the original text, a line break, and the name of the failing method, so callers see where
    /// the failure happened but receive the general Exception type.
    /// </summary>
    public class CSBasicClass
    {
        /// <summary>
        /// GetMap
        /// returns focus map from the IMxDocument
        /// mxDoc != null
        /// </summary>
        /// <param name="IMxDocument"></param>
        /// <returns></returns>
        public static IMap GetMap(IMxDocument mxdoc)
        {
            // The focus map is the map the document currently treats as active; whatever the
            // document reports is returned unchanged, and a null document fails here with an
            // unwrapped NullReferenceException.
            IMap pMap = mxdoc.FocusMap;

            return pMap;
        }
        /// <summary>
        /// creates new map
        /// mxDoc != null
        /// name != null
        /// </summary>
        /// <param name="mxdoc"></param>
        /// <returns></returns>
        public static IMap CreateNewMap(IMxDocument mxdoc, string name)
        {
            // Any failure while creating or naming the map is rethrown with the method name
            // appended.
            try
            {
                // create new map
                IMaps maps = mxdoc.Maps;
                IMap newMap = new ESRI.ArcGIS.Carto.MapClass();

                // The map returned by Create belongs to the document's map collection, and that
                // object is the one named and returned.
                newMap = maps.Create();
                // The name is applied after creation, so the caller receives a map that is already
                // in the document and already carries its name.
                newMap.Name = name;

                return newMap;
            }
            catch (Exception err)
            {
                // The new exception keeps only the message text of the original, followed by a
                // line naming this method.
                throw new Exception(err.Message + "\r\nError in CSTools.CSToolsClass.CreateNewMap.");
            }
        }
        /// <summary>
        /// mxdoc != null
        /// pMap != null
        /// DFSize[0] != null
        /// DFSize[1] != null
        /// DFSize[2] != null
        /// DFSize[3] != null
        /// </summary>
        /// <param name="mxdoc"></param>
        /// <param name="pMap"></param>
        /// <param name="DFSize"></param>
        public static void AddDataFrame(IMxDocument mxdoc, IMap pMap, List<int> DFSize)
        {
            try
            {
                // A fresh map frame is built around the given map; nothing is placed on the page
                // until the element is added to the layout's graphics container below.
                IMapFrame myMapFrame = new MapFrameClass();
                myMapFrame.Map = pMap;

                // The map frame is also a page element, and the element interface is the one that
                // takes a geometry and can be added to the graphics container.
                IElement myEle = myMapFrame as IElement;
                IEnvelope outEnv2 = myEle as IEnvelope;
                outEnv2 = new EnvelopeClass() as IEnvelope;

                // PutCoords takes XMin, YMin, XMax, YMax in that order, so DFSize must hold at
                // least four values in page units. For example {1, 1, 8, 6} gives a frame from (1,
                // 1) to (8, 6); fewer than four entries throws an index error that is wrapped
                // below.
                outEnv2.PutCoords(DFSize[0], DFSize[1], DFSize[2], DFSize[3]);
                // The frame's extent on the page comes only from this envelope, so it has to be
                // set before the element is added.
                myEle.Geometry = outEnv2;
               
                IGraphicsContainer graphics = mxdoc.PageLayout as IGraphicsContainer;
                // Adding the element to the page layout's graphics container is what makes the new
                // data frame appear on the layout.
                graphics.AddElement(myEle, 0);
            }
            catch (Exception err)
            {
                throw new Exception(err.Message + "\r\nError in CSTools.CSToolsClass.AddDataFrame.");
            }
        }
        /// <summary>
        /// mxdoc != null
        /// pMap != null
        /// pActiveView != null
        /// </summary>
        /// <param name="mxdoc"></param>
        /// <param name="pMap"></param>
        /// <param name="pActiveView"></param>
        public static void FocusMap(IMxDocument mxdoc, IMap pMap, IActiveView pActiveView)
        {
            try
            {
                // On the layout view the layout stays active and only its focus map is switched;
                // in data view the map itself becomes the active view. The cast on the else branch
                // needs the map object to also be an active view.
                if (pActiveView is ESRI.ArcGIS.Carto.IPageLayout)
                    mxdoc.ActiveView.FocusMap = pMap;
                else
                    mxdoc.ActiveView = (ESRI.ArcGIS.Carto.IActiveView)pMap;
                // Update contents of the ToC control
                mxdoc.UpdateContents();
            }
            catch (System.Exception e)
            {
                // Failures from either branch or from UpdateContents are rethrown with this
                // method's name appended.
                throw new System.Exception(e.Message + "\r\nError in CSTools.CSBasicClass.FocusMap.");
            }
        }
        /// <summary>
        /// mxdoc != null
        /// pMap != null
        /// sFS != null
        /// </summary>
        /// <param name="mxdoc"></param>
        /// <param name="pMap"></param>
        /// <param name="sFS"></param>
        public static void DFBackgroundColor(IMxDocument mxdoc, IMap pMap, ISimpleFillSymbol sFS)
        {
            try
            {
                // The map's own frame on the page layout gets the background.
                IGraphicsContainer graphics = mxdoc.PageLayout as IGraphicsContainer;
                // FindFrame looks up the frame on the page layout that holds pMap. If the map has
                // no frame on the layout the result is null and the next line throws, which is
                // reported as an error from this method.
                IMapFrame pMapFrame = graphics.FindFrame(pMap) as IMapFrame;

                ISymbolBackground symbolBackGround = pMapFrame.Background as ISymbolBackground;
                // A new SymbolBackground is built, so whatever background the frame had is
                // replaced, not edited.
                symbolBackGround = new SymbolBackgroundClass();
                symbolBackGround.FillSymbol = sFS;

                // Apply symbol to background
                pMapFrame.Background = symbolBackGround;
                // UpdateContents refreshes the table of contents, and Refresh then redraws the
                // activated view so the new background shows.
                mxdoc.UpdateContents();
                Refresh(mxdoc);
            }
            catch (Exception err)
            {
                throw new Exception(err.Message + "\r\nError in CSTools.CSBasicClass.DFBackgroundColor.");
            }
        }
        /// <summary>
        /// mxDoc != null
        /// </summary>
        /// <param name="mxDoc"></param>
        public static void Refresh(IMxDocument mxDoc)
        {
            // Redraws the whole currently activated view, whether that is the page layout or a
            // data view. Several methods here call it after changing the map.
            mxDoc.ActivatedView.Refresh();
        }
        /// <summary>
        /// color != null
        /// </summary>
        /// <param name="color"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public static ISimpleMarkerSymbol SimMarkerSymbol(IRgbColor color, double size)
        {
            // Only color and size are set; every other marker property keeps the default of a new
            // SimpleMarkerSymbol.
            ISimpleMarkerSymbol theClass = new SimpleMarkerSymbolClass();

            theClass.Color = color;
            // Size is in points, as for any ArcObjects marker symbol.
            theClass.Size = size;            

            return theClass;
        }
        /// <summary>
        /// creates character marker symbol
        /// color!= null
        /// size != null
        /// chIndex > 0
        /// angle != null
        /// fontname != null
        /// </summary>
        /// <param name="color"></param>
        /// <param name="size"></param>
        /// <param name="chIndex"></param>
        /// <param name="angle"></param>
        /// <param name="fontname"></param>
        /// <returns></returns>
        public static ICharacterMarkerSymbol CharMarkerSymbol(IRgbColor color, double size, int chIndex, double angle, string fontname)
        {
            // The symbol is created before the try block so that it can be returned after the
            // properties are set.
            ICharacterMarkerSymbol ChMarkerSym = new CharacterMarkerSymbolClass();

            try
            {
                ChMarkerSym.Color = color;
                ChMarkerSym.Size = size;
                // CharacterIndex picks the glyph inside the font named by fontname, so the same
                // index draws a different shape in a different font.
                ChMarkerSym.CharacterIndex = chIndex;
                ChMarkerSym.Angle = angle;
                // A new StdFont with only its Name set; size, weight and other font attributes
                // keep their defaults, and the marker's own Size controls the drawn size.
                stdole.StdFont font = new stdole.StdFontClass();
                font.Name = fontname;
                // The character marker takes its font as IFontDisp, which StdFont implements.
                ChMarkerSym.Font = font as stdole.IFontDisp;
            }
            catch (Exception err)
            {
                throw new Exception(err.Message + "\r\nError in CSTools.CSBasicClass.CharMarkerSymbol.");
            }

            return ChMarkerSym;
        }
        /// <summary>
        /// gfl != null
        /// rotField != null
        /// </summary>
        /// <param name="gfl"></param>
        /// <param name="rotField"></param>
        public static void RotatePointSymbol(IGeoFeatureLayer gfl, string rotField)
        {
            // The layer's renderer is used through its rotation interface. If the renderer does
            // not support rotation the cast gives null and the next line throws a
            // NullReferenceException, which this method does not wrap.
            IRotationRenderer pMarkerRotation = gfl.Renderer as IRotationRenderer;
            // Each feature's symbol is rotated by the value of this attribute field.
            pMarkerRotation.RotationField = rotField;
            // Geographic rotation reads the field values as angles measured clockwise from north.
            pMarkerRotation.RotationType = esriSymbolRotationType.esriRotateSymbolGeographic;
        }
        /// <summary>
        /// color != null
        /// outLine != null
        /// </summary>
        /// <param name="color"></param>
        /// <param name="outLine"></param>
        /// <returns></returns>
        public static ISimpleFillSymbol SimpleFillSymbol(IRgbColor color, ISimpleLineSymbol outLine)
        {
            // Only fill color and outline are set, so the fill style stays the default of a new
            // SimpleFillSymbol. A result from SimpleLineSymbol can be passed as the outline.
            ISimpleFillSymbol theClass = new SimpleFillSymbolClass();

            try
            {
                theClass.Color = color;
                theClass.Outline = outLine;
            }
            catch (Exception err)
            {
                throw new Exception(err.Message + "\r\nError in CSTools.CSBasicClass.SimpleFillSymbol.");
            }

            return theClass;
        }
        /// <summary>
        /// color != null
        /// width > 0
        /// </summary>
        /// <param name="color"></param>
        /// <param name="width"></param>
        /// <returns></returns>
        public static ISimpleLineSymbol SimpleLineSymbol(IRgbColor color, double width)
        {
            // Color and width are the only properties set; the line style stays at its default.
            ISimpleLineSymbol theClass = new SimpleLineSymbolClass();

            try
            {
                theClass.Color = color;
                // Width is in points.
                theClass.Width = width;
            }
            catch (Exception err)
            {
                throw new Exception(err.Message + "\r\nError in CSTools.CSBasicClass.SimpleLinesymbol.");
            }

            return theClass;
        }
        /// <summary>
        /// creates RGB color
        /// </summary>
        /// <param name="r"></param>
        /// <param name="g"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static IRgbColor Color(int r, int g, int b)
        {
            // Each call returns a new color object, so changing one returned color does not affect
            // another.
            IRgbColor color = new RgbColorClass();

            try
            {
                // Red, green and blue are the usual 0 to 255 components; the values are passed on
                // without any range check here.
                color.Red = r;
                color.Green = g;
                color.Blue = b;
            }
            catch (Exception err)
            {
                throw new Exception(err.Message + "\r\nError in CSTools.CSBasicClass.Color.");
            }

            return color;
        }
        /// <summary>
        /// adds shape to arcmap
        /// fC != null
        /// layerName != null
        /// mxDoc != null
        /// </summary>
        /// <param name="fC"></param>
        /// <param name="layerName"></param>
        /// <param name="mxDoc"></param>
        public static void AddSHPToArcMap(IFeatureClass fC, string layerName, IMxDocument mxDoc)
        {
            try
            {
                // The layer accepts any feature class, not only one read from a shapefile, for
                // example the result of FeatureClass.
                IFeatureLayer fLay = new FeatureLayerClass();
                fLay.FeatureClass = fC;
                fLay.Name = layerName;
                // The layer goes into the document's focus map, which can differ from a map passed
                // to other helpers.
                mxDoc.FocusMap.AddLayer(fLay);

                // Redraws the view so the new layer shows without waiting for another refresh.
                Refresh(mxDoc);
            }
            catch (Exception err)
            {
                throw new Exception(err.Message + "\r\nError in CSTools.CSBasicClass.AddSHPToArcMap.");
            }
        }
        /// <summary>
        /// returns feature class of the shapefile
        /// specified path != null
        /// specified shapefile != null
        /// </summary>
        /// <param name="path"></param>
        /// <param name="shpname"></param>
        /// <returns></returns>
        public static IFeatureClass FeatureClass(string path, string shpname)
        {
            // A missing folder is reported in a message box and gives null instead of an
            // exception, so callers such as CheckExportAdd must test the result for null.
            if (!Directory.Exists(path))
            {
                MessageBox.Show("Specified workspace doesn't exist.");
                return null;
            }

            IFeatureClass fClass = null;
            try
            {
                // A new shapefile workspace factory opens the folder, and the class is opened by
                // name from that workspace. Because the folder was checked above, FeatureWorkspace
                // does not return null here through its own folder check.
                fClass = FeatureWorkspace(SHPWorkspaceFactory(), path).OpenFeatureClass(shpname);
            }
            catch (Exception err)
            {
                // The folder path is added to the message so the caller can see which directory
                // was read.
                throw new Exception(err.Message + "\r\nError in CSTools.CSBasicClass.FeatureClass. Cannot read from the direcory: " + path + ".");
            }

            return fClass;
        }
        /// <summary>
        /// returns feature workspace of the specified path
        /// wF != null
        /// path != null
        /// </summary>
        /// <param name="wF"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public static IFeatureWorkspace FeatureWorkspace(IWorkspaceFactory wF, string path)
        {
            // The same missing-folder rule as FeatureClass: message box and null, no exception.
            if (!Directory.Exists(path))
            {
                MessageBox.Show("Specified workspace doesn't exist.");
                return null;
            }

            IFeatureWorkspace fws = null;
            try
            {
                // The second argument of OpenFromFile is the parent window handle for any prompts,
                // and 0 gives none. The "as" cast gives null if the workspace the factory opens is
                // not a feature workspace.
                fws = wF.OpenFromFile(path, 0) as IFeatureWorkspace;
            }
            catch (Exception err)
            {
                throw new Exception(err.Message + "\r\nError in CSTools.CSBasicClass.FeatureWorkspace Cannot read from the direcory: " + path + ".");
            }

            return fws;
        }
        /// <summary>
        /// returns raster workspace of the specified path
        /// wF != null
        /// path != null
        /// </summary>
        /// <param name="wF"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public static IRasterWorkspace2 RasterWorkspace(IWorkspaceFactory wF, string path)
        {
            if (!Directory.Exists(path))
            {
                MessageBox.Show("Specified workspace doesn't exist.");
                return null;
            }

            IRasterWorkspace2 rws = null;
            try
            {
                // Like FeatureWorkspace, but the result is used as a raster workspace; a factory
                // whose workspace lacks that interface yields null.
                rws = wF.OpenFromFile(path, 0) as IRasterWorkspace2;
            }
            catch (Exception err)
            {
                throw new Exception(err.Message + "\r\nError in CSTools.CSBasicClass.RasterWorkspace Cannot read from the direcory: " + path + ".");
            }

            return rws;
        }
        /// <summary>
        /// TXT FILE WORKSPACE FACTORY
        /// </summary>
        /// <returns></returns>
        public static IWorkspaceFactory TextFileWorkspaceFactory()
        {
            // Each call creates a new factory object, and this one reads delimited text files as
            // tables.
            IWorkspaceFactory WF = new TextFileWorkspaceFactoryClass();
            return WF;
        }
        /// <summary>
        /// Creates shapefile workspace factory
        /// </summary>
        /// <returns></returns>
        public static IWorkspaceFactory SHPWorkspaceFactory()
        {
            // Creates a new factory for folders of shapefiles, which FeatureClass uses for every
            // lookup.
            IWorkspaceFactory WF = new ShapefileWorkspaceFactoryClass();
            return WF;
        }
        /// <summary>
        /// Creates raster workspace factory
        /// </summary>
        /// <returns></returns>
        public static IWorkspaceFactory RasterWorkspaceFactory()
        {
            // Creates a new factory for folders of raster files, usable with RasterWorkspace.
            IWorkspaceFactory WF = new ESRI.ArcGIS.DataSourcesRaster.RasterWorkspaceFactoryClass();
            return WF;
        }
        /// <summary>
        /// returns enumeration of feature layers, otherwise null
        /// map != null
        /// </summary>
        /// <param name="map"></param>
        /// <returns></returns>
        public static IEnumLayer GetVectorLayers(IMap map)
        {
            IEnumLayer layers = null;

            try
            {
                // The UID carries an interface identifier, and get_Layers returns only the layers
                // that implement that interface.
                UID uid = new UIDClass();
                uid.Value = "{E156D7E5-22AF-11D3-9F99-00C04F6BC78E}";
                // The second argument true makes the search go into group layers as well as the
                // top level.
                layers = map.get_Layers(uid, true);
            }
            catch (Exception err)
            {
                throw new Exception(err.Message + "\r\nError in CSBasic class.GetVectorLayers.");
            }

            // The enumeration is returned as it comes from the map. GetLayerByName2 calls Reset
            // before calling Next on such an enumeration, and callers here can do the same.
            return layers;
        }
        /// <summary>
        /// returns enumeration of raster layers, otherwise null
        /// map != null
        /// </summary>
        /// <param name="map"></param>
        /// <returns></returns>
        public static IEnumLayer GetRasterLayers(IMap map)
        {
            IEnumLayer layers = null;

            try
            {
                // Same search as GetVectorLayers with a different interface identifier, again
                // including layers inside group layers.
                UID uid = new UIDClass();
                uid.Value = "{D02371C7-35F7-11D2-B1F2-00C04F8EDEFF}";
                layers = map.get_Layers(uid, true);
            }
            catch (Exception err)
            {
                throw new Exception(err.Message + "\r\nError in CSBasic class.GetVectorLayers.");
            }

            return layers;
        }
        /// <summary>
        /// returns fields of the specified layer
        /// flayer != null
        /// </summary>
        /// <param name="flayer"></param>
        /// <returns></returns>
        public static IFields GetFields(IFeatureLayer flayer)
        {
            IFields fields = null;

            try
            {
                // A layer whose data source cannot be found has a null FeatureClass, and reading
                // its Fields then fails and is reported as an error from this method.
                IFeatureClass fc = flayer.FeatureClass;
                fields = fc.Fields;
            }
            catch (Exception err)
            {
                throw new Exception(err.Message + "\r\nError in CSBasic class.GetFields.");
            }

            return fields;
        }
        /// <summary>
        /// check if the specified layer is feature layer
        /// layer != null
        /// </summary>
        /// <param name="layer"></param>
        /// <returns></returns>
        public static bool IsFeatureLayer(ILayer layer)
        {
            // True only when the object can be treated as the FeatureLayer type. A null layer
            // gives false, because "is" is false for null.
            if (layer is FeatureLayer)
                return true;
            else
                return false;
        }
        /// <summary>
        /// check if the specified layer is raster layer
        /// layer != null
        /// </summary>
        /// <param name="layer"></param>
        /// <returns></returns>
        public static bool IsRasterLayer(ILayer layer)
        {
            // True only when the object can be treated as the RasterLayer type; null gives false.
            if (layer is RasterLayer)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Returns array of row and column
        /// raster != null
        /// return array of integers
        /// </summary>
        /// <param name="raster"></param>
        /// <param name="X"></param>
        /// <param name="Y"></param>
        /// <returns></returns>
        public static int[] GetRowColumn(IRaster2 raster, double X, double Y)
        {
            // returns row and column of the pixel
            int[] array = new int[2];

            try
            {
                // The result is ordered [row, column]: the row comes from the Y coordinate and the
                // column from X. GetPixelValue2 takes column before row, so pass result[1] then
                // result[0].
                array[0] = raster.ToPixelRow(Y);
                // Conversion uses the raster's own extent and cell size, so the coordinates must
                // be in the raster's coordinate system.
                array[1] = raster.ToPixelColumn(X);
            }
            catch (Exception err)
            {
                throw new Exception(err.Message + "\r\nError in CSBasic class.GetRowColumn.");
            }

            return array;
        }
        /// <summary>
        /// returns pixel value of the specified row and column
        /// raster != null
        /// return object
        /// </summary>
        /// <param name="raster"></param>
        /// <param name="col"></param>
        /// <param name="row"></param>
        /// <returns></returns>
        public static object GetPixelValue2(IRaster2 raster, int col, int row)
        {
            // Starts as a boxed 0, but any value from the raster replaces it; 0 is returned only
            // if no exception occurs and the read is skipped, which cannot happen here.
            object pixelvalue = 0;

            try
            {
                // Band index 0 reads the first band only; multiband rasters need another call to
                // read other bands.
                pixelvalue = raster.GetPixelValue(0, col, row);
            }
            catch (Exception err)
            {
                throw new Exception(err.Message + "\r\nError in CSBasic class.GetPixelValue2.");
            }

            return pixelvalue;
        }
        /// <summary>
        /// retruns pixel value of the specified X, Y coordinates
        /// raster != null
        /// </summary>
        /// <param name="raster"></param>
        /// <param name="X"></param>
        /// <param name="Y"></param>
        /// <returns></returns>
        public static object GetPixelValue(IRaster2 raster, double X, double Y)
        {
            object pixelvalue = 0;

            try
            {
                // Map coordinates are turned into pixel column and row, the same conversion as
                // GetRowColumn, and then passed in column, row order.
                int col = raster.ToPixelColumn(X);
                int row = raster.ToPixelRow(Y);

                // Reads from the first band at the computed cell.
                pixelvalue = raster.GetPixelValue(0, col, row);
            }
            catch (Exception err)
            {
                throw new Exception(err.Message + "\r\nError in CSBasic class.GetPixelValue.");
            }

            return pixelvalue;
        }
        /// <summary>
        /// returns the specified layer, otherwise null
        /// name != null
        /// map != null
        /// </summary>
        /// <param name="name"></param>
        /// <param name="map"></param>
        /// <returns></returns>
        public static ILayer GetLayerByName2(string name, IMap map)
        {
            int layercnt = 0;
            IEnumLayer layers;
            ILayer layer;

            try
            {
                // A null UID lists every layer, and true includes layers nested in group layers,
                // so unlike GetLayerByName this search also finds grouped layers.
                layers = map.get_Layers(null, true);
                // Reset puts the enumeration before its first layer so the loop starts at the
                // beginning.
                layers.Reset();

                // The loop stops at the first layer whose name matches exactly with case, so with
                // two layers of the same name the one listed first wins.
                while ((layer = layers.Next()) != null)
                {
                    if (layer.Name == name)
                    {
                        return layer;
                    }
                    layercnt++;
                }
            }
            catch (Exception err)
            {
                throw new Exception(err.Message + "\r\nError in CSBasic class.GetLayerByName2.");
            }          

            // Reached only when no layer matched; callers such as CheckExportAdd must handle null.
            return null;
        }
        /// <summary>
        /// name != null
        /// map != null
        /// </summary>
        /// <param name="name"></param>
        /// <param name="map"></param>
        /// <returns></returns>
        public static int GetLayerByName(string name, IMap map)
        {
            // Null map or name returns -1 instead of throwing, the same value as "not found".
            if (map == null || name == null)
                return -1;

            int layercnt = map.LayerCount;

            try
            {
                // Only top-level layers are checked by index, so a layer inside a group layer is
                // not found. The returned index is the position in the map's top-level list.
                for (int i = 0; i < layercnt; i++)
                {
                    // Exact, case-sensitive comparison; the first matching index is returned.
                    if (name == map.get_Layer(i).Name)
                    {
                        return i;
                    }
                }
            }
            catch (Exception err)
            {
                throw new Exception(err.Message + "\r\nError in CSBasic class.GetLayerByName.");
            }
            
            return -1;
        }
        /// <summary>
        /// layer != null
        /// </summary>
        /// <param name="layer"></param>
        /// <returns></returns>
        public static string GetLayerSource(ILayer layer)
        {
            string pathname = null;
            
            try
            {
                // The "as" cast gives null for layers that are not feature layers, such as raster
                // layers, and the next line then throws, which is reported as an error from this
                // method.
                IFeatureLayer flayer = layer as IFeatureLayer;
                IFeatureClass fclass = flayer.FeatureClass;

                IDataset dataset = fclass as IDataset;
                IWorkspace workspace = dataset.Workspace;
                // The workspace path, for a shapefile the folder that holds it, not the file
                // itself; GetLayerSourceName gives the dataset name.
                pathname = workspace.PathName;
            }
            catch (Exception err)
            {
                throw new Exception(err.Message + "\r\nError in CSBasic class.GetLayerSource.");
            }

            return pathname;
        }
        /// <summary>
        /// layer != null
        /// </summary>
        /// <param name="layer"></param>
        /// <returns></returns>
        public static string GetLayerSourceName(ILayer layer)
        {
            string filename = null;

            try
            {
                IFeatureLayer flayer = layer as IFeatureLayer;
                IFeatureClass fclass = flayer.FeatureClass;

                IDataset dataset = fclass as IDataset;
                // The dataset name of the layer's feature class, which can differ from the layer
                // name shown in the table of contents.
                filename = dataset.Name;
            }
            catch (Exception err)
            {
                throw new Exception(err.Message + "\r\nError in CSBasic class.GetLayerSourceName.");
            }
            return filename;
        }
        /// <summary>
        /// flayer != null
        /// </summary>
        /// <param name="flayer"></param>
        /// <returns></returns>
        public static ISelectionSet GetSelSet(IFeatureLayer flayer)
        {
            ISelectionSet selset = null;

            try
            {
                // A layer that does not support feature selection gives null here, and reading
                // SelectionSet then fails inside the try.
                IFeatureSelection fselection = flayer as IFeatureSelection;
                selset = fselection.SelectionSet;
            }
            catch (Exception err)
            {
                throw new Exception(err.Message + "\r\nError in CSBasic class.GetSelSet.");
            }

            return selset;
        }
        /// <summary>
        /// selset != null
        /// </summary>
        /// <param name="selset"></param>
        /// <returns></returns>
        public static int SelFeatCount(ISelectionSet selset)
        {
            int selectedfeat = 0;

            // Not wrapped in try, so a null selection set throws a NullReferenceException
            // directly.
            selectedfeat = selset.Count;

            return selectedfeat;
        }
        /// <summary>
        /// selset != null
        /// </summary>
        /// <param name="selset"></param>
        /// <returns></returns>
        public static IFeature GetSelectedFeature(ISelectionSet selset)
        {
            IFeature feature = null;

            try
            {
                ICursor cursor;
                // A null filter searches every row in the selection. With recycling set to true,
                // the cursor reuses one feature object across calls to NextFeature.
                selset.Search(null, true, out cursor);
                IFeatureCursor fcursor = cursor as IFeatureCursor;
                // Only the first selected feature is returned; an empty selection gives null.
                feature = fcursor.NextFeature();
            }
            catch (Exception err)
            {
                throw new Exception(err.Message + "\r\nError in CSBasic class.GetSelectedFeature.");
            }

            return feature;
        }
        /// <summary>
        /// line != null
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        public static double Get_Azimuth(ILine line)
        {
            double azimuth = 0;

            try
            {
                IVector3D vector = new Vector3DClass();
                // ConstructDifference(to, from) builds the vector that points from the line's
                // FromPoint to its ToPoint, so reversing the line gives the opposite direction.
                vector.ConstructDifference(line.ToPoint, line.FromPoint);

                // The angle is whatever Vector3D.Azimuth reports for that vector. GetBearing
                // reduces angles in the range 0 to 360, so the value has to be in degrees before
                // it is passed there.
                azimuth = vector.Azimuth;
            }
            catch (Exception err)
            {
                throw new Exception(err.Message + "\r\nError in CSBasic class.Get_Azimuth.");
            }

            return azimuth;
        }
        /// <summary>
        /// frPoint != null
        /// toPoint != null
        /// </summary>
        /// <param name="frPoint"></param>
        /// <param name="toPoint"></param>
        /// <returns></returns>
        public static double Get_Azimuth(IPoint frPoint, IPoint toPoint)
        {
            double azimuth = 0;

            try
            {
                IVector3D vector = new Vector3DClass();
                // Same as the line overload, with the vector pointing from frPoint to toPoint.
                vector.ConstructDifference(toPoint, frPoint);

                azimuth = vector.Azimuth;
            }
            catch (Exception err)
            {
                throw new Exception(err.Message + "\r\nError in CSBasic class.Get_Azimuth.");
            }

            return azimuth;
        }
        /// <summary>
        /// creates polyline shapefile
        /// fws != null
        /// fcName != null
        /// spRef != null
        /// </summary>
        /// <param name="fws"></param>
        /// <param name="fcName"></param>
        /// <param name="spRef"></param>
        /// <returns></returns>
        public static IFeatureClass CreatePolylineShapefile(IFeatureWorkspace fws, string fcName, ISpatialReference spRef)
        {
            IFeatureClass fc = null;

            try
            {
                // An empty name or a null workspace or spatial reference gives null without a
                // message.
                if (fcName == "" || fws == null || spRef == null)
                    return null;

                // The workspace is asked through IWorkspace2 because that interface can test
                // whether a name is already used.
                IWorkspace2 pTestWS = fws as IWorkspace2;
                // If feature class already exists in workspace 
                if (pTestWS.get_NameExists(esriDatasetType.esriDTFeatureClass, fcName))
                {
                    // When the name already exists the class is opened but the method still
                    // returns null after the message, so callers cannot tell this case from bad
                    // input by the return value alone.
                    fc = fws.OpenFeatureClass(fcName);
                    MessageBox.Show("'" + fcName + "' already exists in the given file path.");
                    return null;
                }


                //Set up the fields required for creating a shapefile
                IFields fields = new FieldsClass();
                // The field list is built through the edit interface and passed to
                // CreateFeatureClass below.
                IFieldsEdit fieldsEdit = fields as IFieldsEdit;

                // FID
                IField field = new FieldClass();
                IFieldEdit fieldEdit = field as IFieldEdit;
                // The object ID field, which CreateFeatureClass needs; its values are assigned by
                // the workspace.
                fieldEdit.Name_2 = "FID";
                fieldEdit.Type_2 = esriFieldType.esriFieldTypeOID;

                // add fid field
                fieldsEdit.AddField(field);

                // Shape
                field = new FieldClass();
                fieldEdit = field as IFieldEdit;
                // This name must match the shape field name passed to CreateFeatureClass.
                fieldEdit.Name_2 = "Shape";
                fieldEdit.Type_2 = esriFieldType.esriFieldTypeGeometry;
                //set up geometry definition
                IGeometryDef geometryDef = new GeometryDefClass();
                IGeometryDefEdit geometryDefEdit = geometryDef as IGeometryDefEdit;
                // The geometry definition fixes the feature type of the new class, here polylines;
                // the point, multipoint and polygon versions differ only in this value.
                geometryDefEdit.GeometryType_2 = esriGeometryType.esriGeometryPolyline;
                // Every feature written to the class uses the coordinate system given here.
                geometryDefEdit.SpatialReference_2 = spRef;
                fieldEdit.GeometryDef_2 = geometryDef;

                // add shape field
                fieldsEdit.AddField(field);

                // Null CLSID and extension CLSID select the default feature class behavior.
                // "Shape" names the geometry field and the config keyword is empty. The class has
                // only the ID and shape fields; attributes can be added later with AddField.
                fc = fws.CreateFeatureClass(fcName, fields, null, null, esriFeatureType.esriFTSimple, "Shape", "");
            }
            catch (Exception err)
            {
                throw new Exception(err.Message + "\r\nError in CSBasic class.CreateNewShapefile.");
            }

            return fc;
        }
        /// <summary>
        /// create point shapefile
        /// fws != null
        /// fcName != null
        /// spRef != null
        /// </summary>
        /// <param name="fws"></param>
        /// <param name="fcName"></param>
        /// <param name="spRef"></param>
        /// <returns></returns>
        public static IFeatureClass CreatePointShapefile(IFeatureWorkspace fws, string fcName, ISpatialReference spRef)
        {
            IFeatureClass fc = null;

            try
            {
                // Same argument checks as CreatePolylineShapefile, giving null without a message.
                if (fcName == "" || fws == null || spRef == null)
                    return null;

                // check if the file already exists in the directory
                IWorkspace2 pTestWS = fws as IWorkspace2;
                // If feature class already exists in workspace 
                if (pTestWS.get_NameExists(esriDatasetType.esriDTFeatureClass, fcName))
                {
                    // As in the polyline version, an existing class is opened but null is still
                    // returned after the message.
                    fc = fws.OpenFeatureClass(fcName);
                    MessageBox.Show("'" + fcName + "' already exists in the given file path.");
                    return null;
                }

                //Set up the fields required for creating a shapefile
                IFields fields = new FieldsClass();
                IFieldsEdit fieldsEdit = fields as IFieldsEdit;

                // FID
                IField field = new FieldClass();
                IFieldEdit fieldEdit = field as IFieldEdit;
                fieldEdit.Name_2 = "FID";
                // The object ID field, built the same way as in CreatePolylineShapefile.
                fieldEdit.Type_2 = esriFieldType.esriFieldTypeOID;

                // add fid field
                fieldsEdit.AddField(field);

                // Shape
                field = new FieldClass();
                fieldEdit = field as IFieldEdit;
                fieldEdit.Name_2 = "Shape";
                fieldEdit.Type_2 = esriFieldType.esriFieldTypeGeometry;
                // set up geometry definition
                IGeometryDef geometryDef = new GeometryDefClass();
                IGeometryDefEdit geometryDefEdit = geometryDef as IGeometryDefEdit;
                // Point geometry makes each feature a single point.
                geometryDefEdit.GeometryType_2 = esriGeometryType.esriGeometryPoint;
                geometryDefEdit.SpatialReference_2 = spRef;
                fieldEdit.GeometryDef_2 = geometryDef;

                // add shape field
                fieldsEdit.AddField(field);

                // Same call as in CreatePolylineShapefile: default class behavior, shape field
                // "Shape", empty config keyword.
                fc = fws.CreateFeatureClass(fcName, fields, null, null, esriFeatureType.esriFTSimple, "Shape", "");
            }
            catch (Exception err)
            {
                throw new Exception(err.Message + "\r\nError in CSBasic class.CreateNewShapefile.");
            }

            return fc;
        }
        /// <summary>
        /// Creates multipoint shapefile
        /// fws != null
        /// fcName != null
        /// spRef != null
        /// </summary>
        /// <param name="fws"></param>
        /// <param name="fcName"></param>
        /// <param name="spRef"></param>
        /// <returns></returns>
        public static IFeatureClass CreateMultiPointShapefile(IFeatureWorkspace fws, string fcName, ISpatialReference spRef)
        {
            IFeatureClass fc = null;

            try
            {
                // Same argument checks as the other shapefile creators.
                if (fcName == "" || fws == null || spRef == null)
                    return null;

                // check if the file already exists in the directory
                IWorkspace2 pTestWS = fws as IWorkspace2;
                // If feature class already exists in workspace 
                if (pTestWS.get_NameExists(esriDatasetType.esriDTFeatureClass, fcName))
                {
                    // An existing class is opened, a message is shown and null is returned.
                    fc = fws.OpenFeatureClass(fcName);
                    MessageBox.Show("'" + fcName + "' already exists in the given file path.");
                    return null;
                }

                //Set up the fields required for creating a shapefile
                IFields fields = new FieldsClass();
                IFieldsEdit fieldsEdit = fields as IFieldsEdit;

                // FID
                IField field = new FieldClass();
                IFieldEdit fieldEdit = field as IFieldEdit;
                fieldEdit.Name_2 = "FID";
                fieldEdit.Type_2 = esriFieldType.esriFieldTypeOID;

                // add fid field
                fieldsEdit.AddField(field);

                // Shape
                field = new FieldClass();
                fieldEdit = field as IFieldEdit;
                fieldEdit.Name_2 = "Shape";
                fieldEdit.Type_2 = esriFieldType.esriFieldTypeGeometry;
                //set up geometry definition
                IGeometryDef geometryDef = new GeometryDefClass();
                IGeometryDefEdit geometryDefEdit = geometryDef as IGeometryDefEdit;
                // Multipoint geometry lets one feature hold several points.
                geometryDefEdit.GeometryType_2 = esriGeometryType.esriGeometryMultipoint;
                geometryDefEdit.SpatialReference_2 = spRef;
                fieldEdit.GeometryDef_2 = geometryDef;

                // add shape field
                fieldsEdit.AddField(field);

                // Creates the class with the same two-field layout as the other shapefile
                // creators.
                fc = fws.CreateFeatureClass(fcName, fields, null, null, esriFeatureType.esriFTSimple, "Shape", "");
            }
            catch (Exception err)
            {
                throw new Exception(err.Message + "\r\nError in CSBasic class.CreateNewShapefile.");
            }

            return fc;
        }
        /// <summary>
        /// Creates polygon shapefile
        /// fws != null
        /// fcname != null
        /// spRef != null
        /// </summary>
        /// <param name="fws"></param>
        /// <param name="fcName"></param>
        /// <param name="spRef"></param>
        /// <returns></returns>
        public static IFeatureClass CreatePolygonShapefile(IFeatureWorkspace fws, string fcName, ISpatialReference spRef)
        {
            IFeatureClass fc = null;

            try
            {
                // Same argument checks as the other shapefile creators.
                if (fcName == "" || fws == null || spRef == null)
                    return null;

                // check if the file already exists in the directory
                IWorkspace2 pTestWS = fws as IWorkspace2;
                // If feature class already exists in workspace 
                if (pTestWS.get_NameExists(esriDatasetType.esriDTFeatureClass, fcName))
                {
                    // An existing class is opened, a message is shown and null is returned.
                    fc = fws.OpenFeatureClass(fcName);
                    MessageBox.Show("'" + fcName + "' already exists in the given file path.");
                    return null;
                }

                //Set up the fields required for creating a shapefile
                IFields fields = new FieldsClass();
                IFieldsEdit fieldsEdit = fields as IFieldsEdit;

                // FID
                IField field = new FieldClass();
                IFieldEdit fieldEdit = field as IFieldEdit;
                fieldEdit.Name_2 = "FID";
                fieldEdit.Type_2 = esriFieldType.esriFieldTypeOID;

                // add fid field
                fieldsEdit.AddField(field);

                // Shape
                field = new FieldClass();
                fieldEdit = field as IFieldEdit;
                fieldEdit.Name_2 = "Shape";
                fieldEdit.Type_2 = esriFieldType.esriFieldTypeGeometry;
                //set up geometry definition
                IGeometryDef geometryDef = new GeometryDefClass();
                IGeometryDefEdit geometryDefEdit = geometryDef as IGeometryDefEdit;
                // Polygon geometry makes each feature an area.
                geometryDefEdit.GeometryType_2 = esriGeometryType.esriGeometryPolygon;
                geometryDefEdit.SpatialReference_2 = spRef;
                fieldEdit.GeometryDef_2 = geometryDef;

                // add shape field
                fieldsEdit.AddField(field);

                // Creates the class with the same two-field layout as the other shapefile
                // creators.
                fc = fws.CreateFeatureClass(fcName, fields, null, null, esriFeatureType.esriFTSimple, "Shape", "");
            }
            catch (Exception err)
            {
                throw new Exception(err.Message + "\r\nError in CSBasic class.CreateNewShapefile.");
            }

            return fc;
        }
        /// <summary>
        /// returns path of the specified layer
        /// layer != null
        /// </summary>
        /// <param name="layer"></param>
        /// <returns></returns>
        public static string GetPathForALayer(ILayer layer)
        {
            // Null, or a layer that is not also a dataset, gives null instead of an exception.
            if (layer == null || !(layer is IDataset))
            {
                return null;
            }
            IDataset ds = layer as IDataset;
            // Returns the folder or workspace path the layer's data lives in, in the same form as
            // GetLayerSource.
            return ds.Workspace.PathName;
        }
        /// <summary>
        /// Creates field of the specified type and name
        /// </summary>
        /// <param name="type"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static IField CreateField(esriFieldType type, string name)
        {
            try
            {
                IFields fields = new FieldsClass();
                IFieldsEdit fieldsEdit = fields as IFieldsEdit;

                IField field = new FieldClass();
                IFieldEdit fieldEdit = field as IFieldEdit;
                // Only name and type are set; length, precision and alias stay at the defaults of
                // a new field.
                fieldEdit.Name_2 = name;
                fieldEdit.Type_2 = type;
                // Nullable, so rows already in a class can hold no value for the new column when
                // the field is added by AddField.
                fieldEdit.IsNullable_2 = true;
                fieldEdit.Editable_2 = true;

                fieldsEdit.AddField(field);

                // Returns the field object itself, ready to pass to AddField.
                return field;
            }
            catch (Exception err)
            {
                throw new Exception(err.Message + "\r\nError in CSBasic class.CreateField.");
            }
        }
        /// <summary>
        /// fc != null
        /// field != null
        /// </summary>
        /// <param name="fc"></param>
        /// <param name="field"></param>
        public static void AddField(IFeatureClass fc, IField field)
        {
            // Adding a field changes the schema, which needs the schema lock interface of the
            // class.
            ISchemaLock schemaLock = fc as ISchemaLock;

            try
            {
                // The exclusive lock is needed to change the schema. It fails while another user
                // or application holds a lock on the class, and that failure is rethrown with this
                // method's name.
                schemaLock.ChangeSchemaLock(esriSchemaLock.esriExclusiveSchemaLock);
                // A field whose name already exists is skipped without a message, so calling twice
                // with the same field is harmless.
                if (fc.Fields.FindField(field.Name) == -1)
                {
                    fc.AddField(field);
                }

            }
            catch (Exception err)
            {
                throw new Exception(err.Message + "\r\nError in CSBasic class.AddField.");
            }
            finally
            {
                // Runs on success and on failure, so the class always goes back to a shared lock
                // and other readers can open it again.
                schemaLock.ChangeSchemaLock(esriSchemaLock.esriSharedSchemaLock);
            }
        }
        /// <summary>
        /// fc != null
        /// qfilter != null
        /// </summary>
        /// <param name="fc"></param>
        /// <param name="qfilter"></param>
        /// <param name="rec"></param>
        /// <returns></returns>
        public static IFeatureCursor FeatureCursor(IFeatureClass fc, IQueryFilter qfilter, bool rec)
        {
            IFeatureCursor cursor = null;

            try
            {
                // With rec set to true the cursor recycles one feature object, so a feature held
                // from an earlier NextFeature call changes on the next call; pass false to keep
                // features.
                cursor = fc.Search(qfilter, rec);
            }
            catch (Exception err)
            {
                throw new Exception(err.Message + "\r\nError in CSBasic class.FeatureCursor.");
            }

            return cursor;
        }
        /// <summary>
        /// Creates query filter
        /// </summary>
        /// <param name="whereClause"></param>
        /// <param name="postfixClause"></param>
        /// <returns></returns>
        public static IQueryFilter QueryFilter(string whereClause, string postfixClause)
        {
            IQueryFilter qfilter = new QueryFilterClass();

            try
            {
                // The where clause is the SQL condition that selects rows.
                qfilter.WhereClause = whereClause;
                IQueryFilterDefinition qfilterDef = qfilter as IQueryFilterDefinition;
                // The postfix clause is added after the where clause, as used for ORDER BY.
                qfilterDef.PostfixClause = postfixClause;
            }
            catch (Exception err)
            {
                throw new Exception(err.Message + "\r\nError in CSBasic class.QueryFilter.");
            }

            return qfilter;
        }
        /// <summary>
        /// A, B, P != null
        /// </summary>
        /// <param name="A"></param>
        /// <param name="B"></param>
        /// <param name="P"></param>
        /// <param name="tolerance"></param>
        /// <returns></returns>
        public static bool PointOnLine(IPoint A, IPoint B, IPoint P, double tolerance)
        {
            try
            {
                // length of areal line
                double AB = Math.Round(Math.Sqrt((B.X - A.X) * (B.X - A.X) + (B.Y - A.Y) * (B.Y - A.Y)), 3);

                // length of areal line A to P point
                double AP = Math.Round(Math.Sqrt((P.X - A.X) * (P.X - A.X) + (P.Y - A.Y) * (P.Y - A.Y)), 3);

                // length of areal line B to P point
                double BP = Math.Round(Math.Sqrt((B.X - P.X) * (B.X - P.X) + (B.Y - P.Y) * (B.Y - P.Y)), 3);


                // Example with A(0,0), B(4,0): P(2,0) gives AP=BP=2, difference 0, true. P(2,1)
                // gives AP=BP=2.236, difference 0.472, true only if tolerance is at least 0.472.
                // P(5,0) beyond the end gives difference 2, false. Tolerance uses the units of the
                // coordinates.
                if (Math.Abs(AB - (AP + BP)) <= tolerance)
                    return true;
                else
                    return false;
            }
            catch (Exception err)
            {
                throw new Exception(err.Message + "\r\nError in CSBasic class.PointOnLine.");
            }
        }
        /// <summary>
        /// returns bearing
        /// </summary>
        /// <param name="azimuth"></param>
        /// <returns></returns>
        public static double GetBearing(double azimuth)
        {
            // -1 is the result for any azimuth outside 0 to 360 (negative, over 360 or NaN), since
            // none of the branches then match.
            double d = -1;

            try
            {
                // Reduces a 0 to 360 degree azimuth to the 0 to 90 angle from the north-south
                // line. Examples: 30 gives 30, 120 gives 60, 200 gives 20, 300 gives 60. The
                // quadrant itself is not returned.
                if (azimuth <= 90 && azimuth >= 0)
                {
                    d = azimuth;
                }
                else if (azimuth > 90 && azimuth <= 180)
                {
                    // Boundary values fall into the lower branch: 90 gives 90, 180 gives 0.
                    d = 180 - azimuth;
                }
                else if (azimuth > 180 && azimuth <= 270)
                {
                    // 270 falls here and gives 90.
                    d = azimuth - 180;
                }
                else if (azimuth > 270 && azimuth <= 360)
                {
                    // 360 falls here and gives 0, the same as an azimuth of 0.
                    d = 360 - azimuth;
                }
            }
            catch (Exception err)
            {
                throw new Exception(err.Message + "\r\nError in CSBasic class.GetBearing.");
            }

            return d;
        }
        /// <summary>
        /// returns editor
        /// mxDoc != null
        /// app != null
        /// </summary>
        /// <param name="mxDoc"></param>
        /// <param name="app"></param>
        /// <returns></returns>
        public static IEditor Editor(IMxDocument mxDoc, IApplication app)
        {
            IEditor editor = null;

            try
            {
                UID pUID = new UIDClass();
                // The editor extension is looked up by its ProgID string set in the UID.
                pUID.Value = "esriEditor.Editor";
                // A null application shows a message and returns null instead of throwing.
                if (app == null)
                {
                    MessageBox.Show("app is null");
                    return editor;
                }

                // The cast throws if the extension found does not implement IEditor, and that is
                // reported as an error from this method.
                editor = (IEditor)app.FindExtensionByCLSID(pUID);
            }
            catch (Exception err)
            {
                throw new Exception(err.Message + "\r\nError in CSBasic class.Editor.");
            }

            return editor;
        }
        /// <summary>
        /// checks if the editor is in editing state
        /// editor != null
        /// </summary>
        /// <param name="editor"></param>
        /// <returns></returns>
        public static bool EditorEnabled(IEditor editor)
        {
            try
            {
                // Only the editing state counts as enabled; any other edit state gives false.
                if (editor.EditState == esriEditState.esriStateEditing)
                    return true;
                else
                    return false;
            }
            catch (Exception err)
            {
                // Any failure reading the state, including a null editor, is rethrown with a
                // method name appended.
                throw new Exception(err.Message + "\r\nError in CSBasic class.StartEditing.");
            }
        }
        /// <summary>
        /// returns envelope from selection
        /// selset != null
        /// </summary>
        /// <param name="selset"></param>
        /// <returns></returns>
        public static IEnvelope GetEnvelopeFromSelSet(ISelectionSet selset)
        {
            try
            {
                IEnvelope env = null;
                // The enumerator is bound to the selection set, with no feature class, so it
                // yields the geometry of each selected feature.
                IEnumGeometry enumGeom = new EnumFeatureGeometryClass();
                IEnumGeometryBind bindGeom = enumGeom as IEnumGeometryBind;
                bindGeom.BindGeometrySource(null, selset);

                IGeometryFactory pGeoFact = new GeometryEnvironmentClass() as IGeometryFactory;
                // The geometry factory merges all enumerated geometries into one geometry, and the
                // envelope of that geometry covers every selected feature.
                IGeometry geometry = pGeoFact.CreateGeometryFromEnumerator(enumGeom);
                env = geometry.Envelope;

                // The envelope can be used, for example, to zoom a view to the selection.
                return env;
            }
            catch (Exception err)
            {
                throw new Exception(err.Message + "\r\nError in CSBasic class.GetEnvelopeFromSelSet.");
            }
        }
        /// <summary>
        /// returns selection or whole layer if there isn't any selection
        /// flayerDB != null
        /// </summary>
        /// <param name="flayerDB"></param>
        /// <returns></returns>
        public static ISelectionSet ReadSelectionOrAll(IFeatureLayer flayerDB)
        {
            try
            {
                // An existing selection is returned unchanged, so work is limited to what the user
                // selected.
                ISelectionSet selset = CSBasicClass.GetSelSet(flayerDB);
                int selCnt = CSBasicClass.SelFeatCount(selset);

                if (selCnt == 0)
                {
                    IFeatureSelection fsel = flayerDB as IFeatureSelection;
                    // With nothing selected, a null filter selects every feature of the layer as a
                    // new selection.
                    fsel.SelectFeatures(null, esriSelectionResultEnum.esriSelectionResultNew, false);

                    // The set is read before Clear is called, so the layer is left with no visible
                    // selection while the caller still gets the set.
                    selset = fsel.SelectionSet;
                    fsel.Clear();
                }
                return selset;
            }
            catch (Exception err)
            {
                throw new Exception(err.Message + "\r\nError in CSBasic class.ReadSelectionOrAll.");
            }
        }
        /// <summary>
        /// creates layer from the specified file from the 
        /// table of content
        /// EventXY method
        /// returns IFeatureLayer representation
        /// of the input file
        /// returns null if an error occured
        /// </summary>
        /// <param name="mxdoc"></param>
        /// <param name="filename">Filename without extension</param>
        /// <param name="xFieldName">Name of the X field</param>
        /// <param name="yFieldName">Name of the Y field</param>
        /// <returns></returns>
        public static IFeatureLayer EventXY(IMxDocument mxdoc, string filename, string xFieldName, string yFieldName)
        {
            try
            {
                IMap map = mxdoc.FocusMap;
                IStandaloneTableCollection stbColl = map as IStandaloneTableCollection;
                IStandaloneTable stb = null;
                ITable tbl = null;

                // itterate over the standalone tables and find the one we've loaded
                // .txt syntax
                for (int i = 0; i < stbColl.StandaloneTableCount; i++)
                {
                    stb = stbColl.get_StandaloneTable(i);
                    if (stb.Name == filename + ".txt")
                    {
                        tbl = stb.Table;
                        break;
                    }
                }

                // No matching table shows a message and gives null.
                if (tbl == null)
                {
                    MessageBox.Show("Cannot create table from specified table. Table wasn't found in Table of Content.");
                    return null;
                }

                IDataset dataset = tbl as IDataset;
                // The event source is defined through name objects, so the table's full name is
                // needed instead of the table object.
                IName tblname = dataset.FullName;

                IXYEvent2FieldsProperties xyevprop = new XYEvent2FieldsPropertiesClass() as
                    IXYEvent2FieldsProperties;
                // The X and Y columns of the table that hold each row's coordinates.
                xyevprop.XFieldName = xFieldName;
                xyevprop.YFieldName = yFieldName;

                IXYEventSourceName xyevname = new XYEventSourceNameClass() as IXYEventSourceName;

                xyevname.EventProperties = xyevprop;
                // The coordinates are read in the focus map's coordinate system.
                xyevname.SpatialReference = mxdoc.FocusMap.SpatialReference;
                xyevname.EventTableName = tblname;

                IName name = xyevname as IName;
                // Opening the name object creates the event source, which acts as a point feature
                // class built from the table rows.
                IXYEventSource xyevsource = name.Open() as IXYEventSource;

                IFeatureLayer featurelayer = new FeatureLayerClass();
                featurelayer.FeatureClass = xyevsource as IFeatureClass;
                // The layer is named after the file with "_Events" added, e.g. "pts_Events". It is
                // returned without being added to any map.
                featurelayer.Name = filename + "_Events";

                return featurelayer;
            }
            catch
            {
                // Unlike the other overload, any failure gives null with no message and no
                // exception.
                return null;
            }
        }
        /// <summary>
        /// Creates layer from the specified table
        /// EventXY method
        /// returns IFeatureLayer representation
        /// of the input table
        /// mxdoc != null
        /// xFieldName != null
        /// yFieldName != null
        /// </summary>
        /// <param name="mxdoc"></param>
        /// <param name="table"></param>
        /// <param name="xFieldName"></param>
        /// <param name="yFieldName"></param>
        /// <returns></returns>
        public static IFeatureLayer EventXY(IMxDocument mxdoc, ITable table, string xFieldName, string yFieldName)
        {
            try
            {
                IMap map = mxdoc.FocusMap;

                // A null table shows a message and returns null.
                if(table == null)
                {
                    MessageBox.Show("Table is null");
                    return null;
                }
                
                IDataset dataset = table as IDataset;
                // The table's full name is what the XY event source refers to.
                IName tblname = dataset.FullName;

                IXYEvent2FieldsProperties xyevprop = new XYEvent2FieldsPropertiesClass() as
                    IXYEvent2FieldsProperties;
                // The X and Y columns must exist in the table; EventOutput passes "x" and "y".
                xyevprop.XFieldName = xFieldName;
                xyevprop.YFieldName = yFieldName;

                IXYEventSourceName xyevname = new XYEventSourceNameClass() as IXYEventSourceName;

                xyevname.EventProperties = xyevprop;
                // Like the filename overload, the points take the focus map's coordinate system.
                xyevname.SpatialReference = mxdoc.FocusMap.SpatialReference;
                xyevname.EventTableName = tblname;

                IName name = xyevname as IName;
                // Opening the name object builds the point event source from the table rows.
                IXYEventSource xyevsource = name.Open() as IXYEventSource;

                IFeatureLayer featurelayer = new FeatureLayerClass();
                featurelayer.FeatureClass = xyevsource as IFeatureClass;
                // The layer is named after the table's dataset name with "_Events" added and is
                // not added to a map here.
                featurelayer.Name = dataset.Name + "_Events";

                return featurelayer;
            }
            catch (Exception err)
            {
                throw new Exception(err.Message + "\r\nError in CSBasic class.EventXY.");
            }    
        }
        /// <summary>
        /// load file from the directory
        /// specified path != null
        /// </summary>
        /// <param name="path"></param>
        /// <param name="name"></param>
        public static ITable GetTableFromFolder(string path, string name)
        {
            try
            {
                // A missing folder shows a message and gives null; other failures throw.
                if (!Directory.Exists(path))
                {
                    MessageBox.Show("Workspace doesn't exist.");
                    return null;
                }

                // The text file factory reads delimited text files in the folder as tables.
                IWorkspaceFactory workspaceFactory = new TextFileWorkspaceFactoryClass();
                IWorkspace workspace = workspaceFactory.OpenFromFile(path, 0);
                // .txt syntax
                IFeatureWorkspace featureWorkspace = workspace as IFeatureWorkspace;
                // The caller passes the name without extension and ".txt" is added, so "out" opens
                // out.txt.
                ITable table = featureWorkspace.OpenTable(name + ".txt");

                if (table == null)
                {
                    // This exception is caught by the catch below and rethrown, so the caller's
                    // message holds this text followed by this method's name.
                    throw new Exception("specified table does not exist.");
                }

                return table;
            }
            catch (Exception err)
            {
                throw new Exception(err.Message + "\r\nError in CSBasic class.GetTableFromFolder.");
            }
        }
        /// <summary>
        /// add table to the table of contet
        /// map != null
        /// table != null
        /// </summary>
        /// <param name="map"></param>
        /// <param name="table"></param>
        public static void AddTable(IMap map, ITable table)
        {
            try
            {
                // A standalone table is the map-side wrapper for a table without geometry. Adding
                // it lists the table in the table of contents, where the filename overload of
                // EventXY looks for tables.
                IStandaloneTable stb = new StandaloneTableClass();
                stb.Table = table;
                IStandaloneTableCollection stbColl = map as IStandaloneTableCollection;
                // Fails if the map does not support standalone tables; the failure is rethrown
                // with this method's name.
                stbColl.AddStandaloneTable(stb);
            }
            catch (Exception err)
            {
                throw new Exception(err.Message + "\r\nError in CSBasic class.AddTable.");
            }
        }
        /// <summary>
        /// add event from the coordinates to the ArcMap
        /// mxdoc != null
        /// fieldNames != null
        /// list != null
        /// workspace != null
        /// file != null
        /// </summary>
        /// <param name="mxdoc"></param>
        /// <param name="fieldsnames"></param>
        /// <param name="list"></param>
        /// <param name="workspace"></param>
        /// <param name="outputName"></param>
        /// <param name="addEvent"></param>
        public static IFeatureLayer EventOutput(IMxDocument mxdoc, string[] fieldsnames,
            List<object[]> list, string workspace, string outputName, bool addEvent)
        {
            // A missing folder gives a message and null before anything is written.
            if (!Directory.Exists(workspace))
            {
                MessageBox.Show("Workspace doesn't exist.");
                return null;
            }

            // The focus map is where the table and, if asked, the layer are added.
            IMap map = CSBasicClass.GetMap(mxdoc);
            if (map == null)
                return null;
            IFeatureLayer flayer = null;

            // The rows in list and the column names in fieldsnames go to CSFunctions.WriteTxt3,
            // and its boolean result decides whether anything else runs. On false the method
            // returns null.
            if (CSFunctions.WriteTxt3(list, workspace, outputName, fieldsnames, false, false))
            {
                // The written output is reopened from the same folder as outputName plus ".txt"
                // through the text file workspace.
                ITable table = GetTableFromFolder(workspace, outputName);
                if (table != null)
                {
                    // The table is listed in the map even when the layer is not added.
                    AddTable(map, table);
                    // The coordinate columns are fixed as "x" and "y", so fieldsnames must name
                    // those columns for the event layer to get its points.
                    flayer = EventXY(mxdoc, table, "x", "y");
                    if (flayer != null)
                    {
                        if (addEvent)
                        {
                            // The layer goes into the map only when addEvent is true; ExportOutput
                            // passes false when it only wants a shapefile.
                            map.AddLayer(flayer);
                        }
                    }
                    Refresh(mxdoc);
                    mxdoc.UpdateContents();
                }
            }
            // The event layer is returned whether or not it was added to the map, and null if
            // writing or opening the table failed.
            return flayer;
        }
        /// <summary>
        /// export event from the coordinates to the shapefile
        /// mxdoc != null
        /// fieldNames != null
        /// list != null
        /// workspace != null
        /// filename != null
        /// </summary>
        /// <param name="mxdoc"></param>
        /// <param name="fieldsnames"></param>
        /// <param name="list"></param>
        /// <param name="workspace"></param>
        /// <param name="filename"></param>
        public static IFeatureLayer ExportOutput(IMxDocument mxdoc, string[] fieldsnames,
           List<object[]> list, string workspace, string outputName, string eventORexport)
        {
            // A missing folder gives a message and null.
            if (!Directory.Exists(workspace))
            {
                MessageBox.Show("Workspace doesn't exist.");
                return null;
            }

            IFeatureLayer fl = null;
            // The mode string must be exactly "event" or "export", matching case. Any other value
            // returns null without writing anything.
            if (eventORexport == "event")
            {
                // "event" writes the table and adds the event layer to the map.
                fl = EventOutput(mxdoc, fieldsnames, list, workspace, outputName, true);
            }
            else if (eventORexport == "export")
            {
                // "export" builds the event layer without adding it, then writes it out as a
                // shapefile through CheckExportAdd and returns the layer that reads that
                // shapefile.
                IFeatureLayer flint = EventOutput(mxdoc, fieldsnames, list, workspace, outputName, false);
                if (flint != null)
                {
                    // Window handle 0 is passed for the export, so no parent window is given for
                    // its progress display.
                    fl = CheckExportAdd(mxdoc, flint, workspace, outputName, 0);
                }
            }
            return fl;
        }
        /// <summary>
        /// export event from the coordinates to the shapefile
        /// fLayer != null
        /// workspace != null
        /// outputName != null
        /// </summary>
        /// <param name="fLayer"></param>
        /// <param name="workspace"></param>
        /// <param name="outputName"></param>
        public static IFeatureLayer CheckExportAdd(IMxDocument mxdoc, IFeatureLayer fl, string workspace, string outputName, int hWnd)
        {
            // A missing folder gives a message and null.
            if (!Directory.Exists(workspace))
            {
                MessageBox.Show("Workspace doesn't exist.");
                return null;
            }
            IFeatureLayer newfl = null;

            try
            {
                if (fl != null)
                {
                    // The shapefile path is built by joining folder and name with a backslash, so
                    // folder "out" with name "pts" is checked as out\pts.shp.
                    string nameShp = workspace + "\\" + outputName + ".shp";
                    // An existing shapefile is never overwritten; the method shows a message and
                    // returns null.
                    if (CSFunctions.FileExists(nameShp))
                    {
                        MessageBox.Show("File already exists. Cannot create file in given workspace.");
                        return null;
                    }
                    // The boolean result of ExportLayer is not checked; a failed export shows up
                    // when the shapefile cannot be opened on the next line.
                    ExportLayer(hWnd, fl, workspace, outputName);
                    // FeatureClass reopens the new shapefile by name from the folder and gives
                    // null if it cannot be found.
                    IFeatureClass fc = FeatureClass(workspace, outputName);

                    // add fl to arcmap
                    if (fc != null)
                    {
                        // The new shapefile is added to the focus map as a layer named outputName.
                        AddSHPToArcMap(fc, outputName, mxdoc);
                        // The layer is found again by name in the whole layer tree. If an earlier
                        // layer has the same name, that one is returned, and a match that is not a
                        // feature layer gives null.
                        newfl = CSBasicClass.GetLayerByName2(outputName, CSBasicClass.GetMap(mxdoc)) as IFeatureLayer;
                    }
                    else
                    {
                        MessageBox.Show("New shp was not found to add to ArcMap.");
                        return null;
                    }
                }
                else
                {
                    // Reached when the incoming layer is null.
                    MessageBox.Show("Output layer couldn't be exported.");
                    return null;
                }

                return newfl;
            }
            catch (Exception err)
            {
                throw new Exception(err.Message + "\r\nError in CSBasic class.CheckExportAdd.");
            }
        }
        /// <summary>
        /// export table of coordinates of events to shapefile
        /// path != null
        /// fLayer != null
        /// outputname != null
        /// </summary>
        /// <param name="path"></param>
        /// <param name="fpoints"></param>
        /// <param name="outputname"></param>
        public static bool ExportLayer(int hWnd, IFeatureLayer fLayer, string path, string outputname)
        {
            try
            {
                // A missing folder gives a message and false.
                if (!Directory.Exists(path))
                {
                    MessageBox.Show("Workspace doesn't exist.");
                    return false;
                }

                IFeatureClass fc = fLayer.FeatureClass;

                IDataset inputDS = fc as IDataset;
                // The input is identified by name objects, which is what the export operation
                // takes.
                IFeatureClassName inFCName = inputDS.FullName as IFeatureClassName;
                IDatasetName inDSName = inFCName as IDatasetName;

                IFields theFields = fc.Fields;
                IField curField;
                IField geomField = null;

                // The loop keeps the last geometry field found; a feature class normally has one.
                for (int i = 0; i < theFields.FieldCount; i++)
                {
                    curField = theFields.get_Field(i);
                    if (curField.Type == esriFieldType.esriFieldTypeGeometry)
                    {
                        geomField = curField;
                    }
                }

                // The output takes the input's geometry definition, so geometry type and spatial
                // reference are kept. A class without a geometry field leaves geomField null and
                // the method returns false.
                IGeometryDef geomDef = geomField.GeometryDef;

                IFeatureClassName outFCName = new FeatureClassNameClass() as IFeatureClassName;
                IDatasetName outDSName = outFCName as IDatasetName;
                // The output feature class name, which becomes the shapefile name in the folder.
                outDSName.Name = outputname;

                IWorkspaceName outWSName = new WorkspaceNameClass() as IWorkspaceName;

                outWSName.PathName = path;
                // The ProgID makes the output workspace a shapefile folder at the given path.
                outWSName.WorkspaceFactoryProgID = "esriDataSourcesFile.ShapefileWorkspaceFactory";

                outDSName.WorkspaceName = outWSName;

                IExportOperation exportOperation = new ExportOperationClass();
                // A null query filter and a null selection set export every feature. hWnd is the
                // window used as parent for the export's progress display.
                exportOperation.ExportFeatureClass(inDSName, null, null, geomDef, outDSName as IFeatureClassName, hWnd);

                return true;
            }
            catch
            {
                // Any failure gives false without a message.
                return false;
            }
        }
        /// <summary>
        /// OpenFileDialog dialog form
        /// </summary>
        /// <returns></returns>
        public static OpenFileDialog OpenFileDialog()
        {
            // The dialog is only configured here; GetFileName shows it.
            OpenFileDialog openFileDialog = new OpenFileDialog();
            try
            {
                // Opens in the root of drive C, and RestoreDirectory puts the process's current
                // directory back after the dialog closes.
                openFileDialog.InitialDirectory = "C:\\";
                openFileDialog.DefaultExt = "SHP";
                openFileDialog.Multiselect = false;
                openFileDialog.Title = "Select the 'diagram_outline' shapefile.";
                // One filter entry, so only .shp files are listed; with Multiselect off the user
                // picks one file.
                openFileDialog.Filter = "Soubor SHP (.shp)|*.shp";
                openFileDialog.RestoreDirectory = true;
            }
            catch (Exception err)
            {
                throw new Exception(err.Message + "\r\nError in folderBrowserDialog class.OpenFileDialog.");
            }

            return openFileDialog;
        }
        /// <summary>
        /// openFileDialog != null
        /// </summary>
        /// <param name="openFileDialog"></param>
        /// <returns></returns>
        public static string GetFileName(OpenFileDialog openFileDialog)
        {
            // ShowDialog blocks until the user closes the dialog.
            DialogResult result = openFileDialog.ShowDialog();
            // OK returns the chosen path and any other result returns an empty string, so callers
            // test for an empty string to detect a cancel.
            if (result == DialogResult.OK)
                return Convert.ToString(openFileDialog.FileName);
            else
                return "";
        }

        /// <summary>
        /// Builds one row per feature of the layer's selection, or of all features when nothing is
        /// selected. Each row is {X, Y, value of DDfieldName, value of DfieldName}, with both
        /// values as doubles. A missing field name shows a message and returns null. The layer must
        /// hold point shapes.
        /// </summary>
        public static List<object[]> ListOfXYOrientations(IFeatureLayer flayerDB, string DDfieldName, string DfieldName)
        {
            // get selection or whole layer if there isn't any selection
            ISelectionSet selset = CSBasicClass.ReadSelectionOrAll(flayerDB);

            // cusors, features
            IFeatureClass fclass = flayerDB.FeatureClass;
            // The cursor comes from the selection set, so only rows in that set are read.
            ICursor cursor; IFeatureCursor fcursor;
            IFeature feature = null;

            // A null filter reads every row of the set, and recycling means the same feature
            // object is reused on each call.
            selset.Search(null, true, out cursor);
            fcursor = cursor as IFeatureCursor;
            IPoint point = null;

            List<object[]> list = new List<object[]>();
            // Field positions are looked up once so each row can read its values by index; -1
            // means the name was not found.
            int DDindex = fclass.Fields.FindField(DDfieldName);
            int Dindex = fclass.Fields.FindField(DfieldName);
            // Either field missing stops the method before any row is read.
            if (DDindex == -1 || Dindex == -1)
            {
                MessageBox.Show("Fields: " + DDfieldName + " or " + DfieldName + " was not found in the input table.");
                return null;
            }

            int i = 0;
            // Reads features until the cursor is exhausted, so the list has one entry per feature
            // in the set.
            while ((feature = fcursor.NextFeature()) != null)
            {
                // A shape that is not a point gives null here, and reading X on the next line then
                // throws a NullReferenceException.
                point = feature.Shape as IPoint;
                list.Add(new object[] { point.X, point.Y, Convert.ToDouble(feature.get_Value(DDindex)), Convert.ToDouble(feature.get_Value(Dindex)) });
                i++;
            }

            // An empty selection set gives an empty list, not null.
            return list;
        }
    }
}
