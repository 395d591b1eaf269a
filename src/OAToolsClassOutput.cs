using System;
using ESRI.ArcGIS.DataSourcesRaster;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using System.Windows.Forms;

namespace OAToolsLib
{
    public partial class OAToolsClass
    {
        /// <summary>
        /// Creates a one-band raster of nColRows x nColRows double cells of cellSize, with its
        /// lower-left corner at (0, 0), so that it lies over the diagram. Null when it can't be made.
        /// </summary>
        public static IRasterDataset CreateRasterDataset(IRasterWorkspace2 rasterWorkspace, int nColRows, double cellSize, string name)
        {
            try
            {
                IPoint origin = new ESRI.ArcGIS.Geometry.PointClass();
                origin.X = 0;
                origin.Y = 0;
                return rasterWorkspace.CreateRasterDataset(name, "GRID", origin, nColRows, nColRows, cellSize, cellSize, 1, rstPixelType.PT_DOUBLE, new UnknownCoordinateSystemClass(), true);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Raster dataset '" + name + "' couldn't be created.\r\n" + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Rose diagram: one polygon for each 10 deg class that holds any feature, a petal from the
        /// centre between the class azimuths and the opposite petal, of length r * v[i] / maxFr.
        /// </summary>
        private static void CreateRoseShape(IFeatureClass newFC, int maxFr)
        {
            try
            {
                IPoint centre = new ESRI.ArcGIS.Geometry.PointClass();
                centre.X = xo;
                centre.Y = yo;
                object missing = Type.Missing;
                for (int i = 0; i < 18; i++)
                {
                    if (b[i] == 0) continue;
                    double length = r * v[i] / maxFr;
                    IPointCollection petals = new PolygonClass();
                    // Azimuths run clockwise from north, ConstructAngleDistance's angles
                    // counter-clockwise from +X.
                    for (int az = 10 * i; az <= 10 * i + 180; az += 180)
                    {
                        petals.AddPoint(centre, ref missing, ref missing);
                        petals.AddPoint(ConstructAngleDistance(centre, 90 - az, length), ref missing, ref missing);
                        petals.AddPoint(ConstructAngleDistance(centre, 90 - az - 10, length), ref missing, ref missing);
                    }
                    petals.AddPoint(centre, ref missing, ref missing);

                    IFeature feature = newFC.CreateFeature();
                    feature.Shape = petals as IGeometry;
                    feature.set_Value(newFC.FindField("class_no"), i);
                    feature.set_Value(newFC.FindField("count"), b[i]);
                    feature.set_Value(newFC.FindField("tot_length"), v[i]);
                    feature.set_Value(newFC.FindField("rel_length"), (double)v[i] / maxFr);
                    feature.Store();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + "\r\nError in OAToolsClass.CreateRoseShape.");
            }
        }
    }
}
