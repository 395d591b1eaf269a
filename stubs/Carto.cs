// Stand-in for the host's object model (document, maps, layers, renderers): in memory,
// nothing is drawn, see the README's stubs/ section.
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.ArcMapUI
{
    public interface IMxDocument
    {
        IMap FocusMap { get; }
        IMaps Maps { get; }
        IPageLayout PageLayout { get; }
        IActiveView ActiveView { get; set; }
        IActiveView ActivatedView { get; }
        void UpdateContents();
    }

    public class MxDocumentClass : IMxDocument
    {
        private readonly MapsClass maps = new MapsClass();
        private readonly PageLayoutClass pageLayout = new PageLayoutClass();

        // For tests and the example, as the host makes its document: one map named "Layers",
        // the active view, framed on the page layout.
        public MxDocumentClass()
        {
            IMap map = maps.Create();
            map.Name = "Layers";
            ((IActiveView)pageLayout).FocusMap = map;
            pageLayout.AddElement(new MapFrameClass { Map = map }, 0);
            ActiveView = (IActiveView)map;
        }

        public IMaps Maps { get { return maps; } }
        public IPageLayout PageLayout { get { return pageLayout; } }
        public IActiveView ActiveView { get; set; }
        public IActiveView ActivatedView { get { return ActiveView; } }
        public IMap FocusMap { get { return ActiveView as IMap ?? ((IActiveView)pageLayout).FocusMap; } }
        /// <summary>
        /// This does nothing here, while in ArcMap UpdateContents refreshes the table of contents
        /// after the layers change.
        /// </summary>
        public void UpdateContents() { }
    }
}

namespace ESRI.ArcGIS.Carto
{
    public enum esriSymbolRotationType { esriRotateSymbolArithmetic, esriRotateSymbolGeographic }
    public enum esriSelectionResultEnum { esriSelectionResultNew }
    public enum esriRasterStretchTypesEnum { esriRasterStretch_MinimumMaximum = 5 }

    public interface IMaps { IMap Create(); }
    public interface IMap
    {
        string Name { get; set; }
        int LayerCount { get; }
        ISpatialReference SpatialReference { get; }
        void AddLayer(ILayer layer);
        ILayer get_Layer(int index);
        IEnumLayer get_Layers(UID uid, bool recursive);
    }
    public interface IActiveView { IMap FocusMap { get; set; } void Refresh(); }
    public interface IPageLayout { }
    public interface IGraphicsContainer { void AddElement(IElement element, int zorder); IElement FindFrame(object frameObject); }
    public interface IStandaloneTable { string Name { get; } ITable Table { get; set; } }
    public interface IStandaloneTableCollection
    {
        int StandaloneTableCount { get; }
        IStandaloneTable get_StandaloneTable(int index);
        void AddStandaloneTable(IStandaloneTable table);
    }
    public interface IElement { IGeometry Geometry { get; set; } }
    public interface IMapFrame { IMap Map { get; set; } ISymbolBackground Background { get; set; } }
    public interface ISymbolBackground { ISimpleFillSymbol FillSymbol { get; set; } }
    public interface IMarkerElement { ISimpleMarkerSymbol Symbol { get; set; } }
    public interface ILayer { string Name { get; set; } }
    public interface IEnumLayer { void Reset(); ILayer Next(); }
    public interface IFeatureLayer : ILayer { IFeatureClass FeatureClass { get; set; } string DataSourceType { get; } }
    public interface IGeoFeatureLayer : IFeatureLayer { IFeatureRenderer Renderer { get; set; } }
    public interface IFeatureSelection
    {
        ISelectionSet SelectionSet { get; }
        void SelectFeatures(IQueryFilter filter, esriSelectionResultEnum method, bool justOne);
        void Add(IFeature feature);
        void Clear();
    }
    public interface FeatureLayer : IGeoFeatureLayer { }
    public interface IRasterLayer : ILayer { IRaster Raster { get; } IRasterRenderer Renderer { get; set; } void CreateFromDataset(IRasterDataset dataset); }
    public interface RasterLayer : IRasterLayer { }
    public interface IFeatureRenderer { }
    public interface ISimpleRenderer { ISymbol Symbol { get; set; } }
    public interface IRotationRenderer { string RotationField { get; set; } esriSymbolRotationType RotationType { get; set; } }
    public interface IRasterRenderer { IRaster Raster { get; set; } rstResamplingTypes ResamplingType { get; set; } void Update(); }
    public interface IRasterStretchColorRampRenderer { int BandIndex { get; set; } IColorRamp ColorRamp { get; set; } }
    public interface IRasterStretch { esriRasterStretchTypesEnum StretchType { get; set; } }

    public class MapsClass : IMaps
    {
        private readonly List<IMap> maps = new List<IMap>();

        public IMap Create()
        {
            IMap map = new MapClass { Name = "New Data Frame" };
            maps.Add(map);
            return map;
        }
    }

    // Graphics stay in the order they were added; Elements reads them back for tests and the example.
    public abstract class GraphicsView : IGraphicsContainer
    {
        private readonly List<IElement> elements = new List<IElement>();

        public IList<IElement> Elements { get { return elements.AsReadOnly(); } }
        public void AddElement(IElement element, int zorder) { elements.Add(element); }
        public IElement FindFrame(object frameObject) { return elements.FirstOrDefault(e => e is IMapFrame && ((IMapFrame)e).Map == frameObject); }
        /// <summary>
        /// This draws nothing here, while IActiveView.Refresh in ArcObjects redraws the view.
        /// </summary>
        public void Refresh() { }
    }

    public class MapClass : GraphicsView, IMap, IActiveView, IStandaloneTableCollection
    {
        private static readonly Dictionary<string, Func<ILayer, bool>> layerKinds = new Dictionary<string, Func<ILayer, bool>>
        {
            { "{E156D7E5-22AF-11D3-9F99-00C04F6BC78E}", l => l is IFeatureLayer },
            { "{D02371C7-35F7-11D2-B1F2-00C04F8EDEFF}", l => l is IRasterLayer },
        };
        private readonly List<ILayer> layers = new List<ILayer>();
        private readonly List<IStandaloneTable> tables = new List<IStandaloneTable>();

        public MapClass() { SpatialReference = new UnknownCoordinateSystemClass(); }

        public string Name { get; set; }
        public ISpatialReference SpatialReference { get; private set; }
        public int LayerCount { get { return layers.Count; } }

        // A new layer goes on top, index 0.
        public void AddLayer(ILayer layer) { layers.Insert(0, layer); }
        public ILayer get_Layer(int index) { return layers[index]; }

        // Every layer for a null uid, else the layers of the kind the uid names.
        public IEnumLayer get_Layers(UID uid, bool recursive)
        {
            // The recursive flag is ignored. A uid other than the two keyed in layerKinds throws
            // KeyNotFoundException, whereas ArcObjects accepts the uid of any layer interface.
            return new EnumLayerObject(uid == null ? layers : layers.Where(layerKinds[Convert.ToString(uid.Value)]).ToList());
        }

        IMap IActiveView.FocusMap
        {
            get { return this; }
            set { throw new NotSupportedException("A map is its own focus map."); }
        }

        public int StandaloneTableCount { get { return tables.Count; } }
        public IStandaloneTable get_StandaloneTable(int index) { return tables[index]; }
        public void AddStandaloneTable(IStandaloneTable table) { tables.Add(table); }
    }

    public class PageLayoutClass : GraphicsView, IPageLayout, IActiveView
    {
        public IMap FocusMap { get; set; }
    }

    public class EnumLayerObject : IEnumLayer
    {
        private readonly List<ILayer> layers;
        private int next;

        internal EnumLayerObject(List<ILayer> layers) { this.layers = layers.ToList(); }

        public void Reset() { next = 0; }
        public ILayer Next() { return next < layers.Count ? layers[next++] : null; }
    }

    public class MapFrameClass : IMapFrame, IElement
    {
        public IMap Map { get; set; }
        public ISymbolBackground Background { get; set; }
        public IGeometry Geometry { get; set; }
    }

    public class SymbolBackgroundClass : ISymbolBackground
    {
        public ISimpleFillSymbol FillSymbol { get; set; }
    }

    public class MarkerElementClass : IElement, IMarkerElement
    {
        public IGeometry Geometry { get; set; }
        public ISimpleMarkerSymbol Symbol { get; set; }
    }

    public class FeatureLayerClass : FeatureLayer, IFeatureSelection, IDataset
    {
        private readonly SortedSet<int> selected = new SortedSet<int>();

        public FeatureLayerClass() { Renderer = new SimpleRendererClass(); }

        public string Name { get; set; }
        public IFeatureClass FeatureClass { get; set; }
        public IFeatureRenderer Renderer { get; set; }
        public string DataSourceType { get { return FeatureClass is IXYEventSource ? "XY Event Source" : "Shapefile Feature Class"; } }

        // The current selection, as a set of its own.
        public ISelectionSet SelectionSet { get { return new SelectionSetObject(FeatureClass, selected); } }

        // The library passes no filter: every feature is selected.
        public void SelectFeatures(IQueryFilter filter, esriSelectionResultEnum method, bool justOne)
        {
            // method and justOne are ignored here, so the selection is always replaced by every
            // feature the filter matches. ArcObjects, when justOne is true, selects a single
            // feature.
            selected.Clear();
            IFeatureCursor cursor = FeatureClass.Search(filter, false);
            IFeature feature;
            while ((feature = cursor.NextFeature()) != null) selected.Add(feature.OID);
        }

        public void Add(IFeature feature) { selected.Add(feature.OID); }
        public void Clear() { selected.Clear(); }

        string IDataset.Name { get { return ((IDataset)FeatureClass).Name; } }
        public IWorkspace Workspace { get { return ((IDataset)FeatureClass).Workspace; } }
        public IName FullName { get { return ((IDataset)FeatureClass).FullName; } }
    }

    public class RasterLayerClass : RasterLayer
    {
        public string Name { get; set; }
        public IRaster Raster { get; private set; }
        public IRasterRenderer Renderer { get; set; }

        public void CreateFromDataset(IRasterDataset dataset)
        {
            Raster = dataset.CreateDefaultRaster();
            Name = ((IDataset)dataset).Name;
        }
    }

    public class SimpleRendererClass : ISimpleRenderer, IFeatureRenderer, IRotationRenderer
    {
        public ISymbol Symbol { get; set; }
        public string RotationField { get; set; }
        public esriSymbolRotationType RotationType { get; set; }
    }

    public class RasterStretchColorRampRendererClass : IRasterStretchColorRampRenderer, IRasterRenderer, IRasterStretch
    {
        public int BandIndex { get; set; }
        public IColorRamp ColorRamp { get; set; }
        public IRaster Raster { get; set; }
        public rstResamplingTypes ResamplingType { get; set; }
        public esriRasterStretchTypesEnum StretchType { get; set; }
        /// <summary>
        /// This does nothing here, while in ArcObjects Update recalculates the renderer from its
        /// raster before drawing.
        /// </summary>
        public void Update() { }
    }

    public class StandaloneTableClass : IStandaloneTable
    {
        public ITable Table { get; set; }
        public string Name { get { return ((IDataset)Table).Name; } }
    }
}
