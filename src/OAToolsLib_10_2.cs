using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace OAToolsLib
{
    public class VectorComponents // Vector components in Cartesian coordinate system
    {
        public double x { get; set; }

        public double y { get; set; }

        public double z { get; set; }
    }

    public class PlaneStr // Plane orientation structure
    {
        public double dipdir { get; set; }

        public double dip { get; set; }

        public double Xp { get; set; }  // X coordinate of point on plane

        public double Yp { get; set; }  // Y coordinate of point on plane

        public double Zp { get; set; }
    }
    public class LineStr // Line orientation structure
    {
        public double trend { get; set; }

        public double plunge { get; set; }

        public double Xa { get; set; }  // X coordinate of point on line

        public double Ya { get; set; }  // Y coordinate of point on line

        public double Za { get; set; }
    }
    public class Pointxyz // Coordinates of point in Cartesian coor. system
    {
        public double xp { get; set; }

        public double yp { get; set; }

        public double zp { get; set; }
    }
    public class Matrix  
    {
        public double m11 { get; set; }

        public double m22 { get; set; }

        public double m33 { get; set; }

        public double m12 { get; set; }

        public double m13 { get; set; }

        public double m23 { get; set; }
    }
    
    public class OAFunctions
    {
        /// <summary>
        /// These fields are shared between PlaneFromLines and IntersectPlaneLine, so those calls
        /// write instance state. Concurrent calls on one instance would overwrite each other.
        /// </summary>
        private double nx, ny, nz;    // global values for finding the intersection point plane-line 

        // NullMatrix is to reset a matrix (both diagonal and off-diagonal elements are set to 0). 
        public void NullMatrix(Matrix mx)
        {
            mx.m11 = 0; mx.m12 = 0; mx.m13 = 0;
            mx.m22 = 0; mx.m23 = 0; mx.m33 = 0;
        }

        // AppDip calculates the apparent dip in the azimuth direction.
        public double AppDip(double csazimuth, double dipdir, double dip) //azimuth angle, dip direction(strike), dip
        {
            double AngDiff = 0;

            double AppDip = 0;
            AppDip = 0;

            AngDiff = GetStrike(dipdir);
            AngDiff = AngDiff - csazimuth;
            AngDiff = Math.Abs(AngDiff);

            // AngDiff is folded into 0..90 degrees between the strike and the azimuth.
            if (AngDiff > 180)
            {
                AngDiff = 360 - AngDiff;
            }
            if (AngDiff > 90)
            {
                AngDiff = 180 - AngDiff;
            }
            // tan(apparent dip) = tan(dip) * sin(angle between strike and azimuth). The result is
            // rounded to whole degrees.
            AppDip = Math.Tan(dip * Math.PI / 180) * Math.Sin(AngDiff * Math.PI / 180);
            AppDip = Math.Atan(AppDip) * 180 / Math.PI;
            AppDip = Math.Round(AppDip);

            csazimuth = 0;
            dipdir = 0;
            dip = 0;

            return AppDip;
        }

        // Finds the mean orientation of a set of unit vectors constained to a single plane (for finding the mean stress
        // tensors from breakouts and DITFs.
        public double MeanVectorInPlane(List<double> list)
        {
            if (list == null || list.Count == 0)
            {
                return -1;
            }
            VectorComponents Vect = new VectorComponents();
            int i;
            for (i = 0; i < list.Count; i++)
            {
                // Each angle adds a unit vector in the plane. If the directions cancel, the sum is
                // zero and EulerAngles6 gets 0/0 for the plunge.
                Vect.x = Vect.x + Math.Cos(Radians(list[i]));
                Vect.y = Vect.y + Math.Sin(Radians(list[i]));
            }
            Vect.z = 0;
            LineStr tpstr = new LineStr();
            tpstr = EulerAngles6(Vect);
            return tpstr.trend;
        }

        public LineStr MeanVectorOnSphere(List<double[]> list)
        {
            // Only the first row is checked for two columns. Each row is read as trend and plunge
            // in degrees.
            if (list == null || list.Count == 0 || list[0].Length != 2)
            {
                return null;
            }
            VectorComponents vect = new VectorComponents();
            VectorComponents meanVect = new VectorComponents();

            for (int i = 0; i < list.Count; i++)
            {
                vect = Vector(list[i][0], list[i][1]);
                meanVect.x = meanVect.x + vect.x;
                meanVect.y = meanVect.y + vect.y;
                meanVect.z = meanVect.z + vect.z;
            }
            // Normalising does not change the angles EulerAngles6 returns, but it keeps the sum
            // from carrying the list length.
            meanVect = UnitVector(meanVect);

            LineStr tpstr2 = new LineStr();
            tpstr2 = EulerAngles6(meanVect);

            return tpstr2;

        }

        // ZeroTwoPi converts a set of angular coordinates to fall within 0 - 360 (a quadrant intended for mapping as if
        // measurements were made as assumed by euler angle geometry with a respect to geographic coordinates (assuming
        // X & Y may be negative. 
        public double ZeroTwoPi(double uhel)
        {
            // ZeroTwoPi shifts by 360 only once. Inputs below -360 or at 720 and above stay out of
            // range.
            if (uhel < 0)
            {
                uhel = uhel + 360;
            }
            else if (uhel >= 360)
            {
                uhel = uhel - 360;
            }
            return uhel;
        }
        // GetStrike finds the strike of a dip direction
        public double GetStrike(double dipdir)
        {
            double strike = 0;
            strike = dipdir - 90;
            strike = ZeroTwoPi(strike);
            return strike;
        }
        // PlaneFromLines finds the orientation of a plane formed from two lines, expressed as vector components.
        public PlaneStr PlaneFromLines(double trend1, double plunge1, double trend2, double plunge2)
        {
            double x1 = Vector(trend1, plunge1).x;
            double y1 = Vector(trend1, plunge1).y;
            double z1 = Vector(trend1, plunge1).z;
            double x2 = Vector(trend2, plunge2).x;
            double y2 = Vector(trend2, plunge2).y;
            double z2 = Vector(trend2, plunge2).z; //x2 y2 z2 variables represent unit vectors formed from each line.

            PlaneStr tpstr = new PlaneStr();

            // 999 marks identical lines, whose cross product would be zero and normalise to NaN.
            // Lines that are parallel but written differently still reach the division.
            if (trend1 == trend2 && plunge1 == plunge2)
            {
                tpstr.dip = 999;
                tpstr.dipdir = 999;
            }
            else
            {
                nx = y1 * z2 - z1 * y2;
                ny = z1 * x2 - x1 * z2;
                nz = x1 * y2 - y1 * x2; //N is the normal to each plane (the cross product of the vectors)

                // The normal is forced into the +z hemisphere so that the dip from Asin(nz) lies
                // in 0..90.
                if (nz < 0)
                {
                    nz = -nz; nx = -nx; ny = -ny; //Normals of + +
                }
                // nmag is zero when the lines are antiparallel, and the division then gives NaN.
                double nmag = Math.Sqrt(nx * nx + ny * ny + nz * nz);//Normalize the normal to a unit vector
                nx = nx / nmag; ny = ny / nmag; nz = nz / nmag;

                // Here nz is the cosine of the dip angle, so Asin(nz) gives 90 - dip. For example,
                // a horizontal plane has nz = 1 and gets dip 0.
                tpstr.dip = 90 - XRadians(Math.Asin(nz)); //Dip is the angle between the normal vector N and the vertical

                // The dip direction is opposite to the trend of the downward normal (the pole).
                if (nx == 0)
                {
                    if (ny < 0)
                    {
                        tpstr.dipdir = 90; //Pole trends 270 (component -y but no x component), so the plane dips toward 90
                    }
                    else
                    {
                        tpstr.dipdir = 270; //Pole trends 90 (component +y but no x component), so the plane dips toward 270
                    }
                }
                else
                {
                    tpstr.dipdir = Math.Atan(ny / nx); //Vector trend is the arctan of the dominant x&y-axis components, when not 90 degrees
                    if (nx > 0) { tpstr.dipdir = tpstr.dipdir + Math.PI; } //add 3.14 radians (180 degrees) when the pole points to +x, so the dip direction points away from it.
                    tpstr.dipdir = XRadians(tpstr.dipdir); //convert from radians back to degrees
                    tpstr.dipdir = ZeroTwoPi(tpstr.dipdir); //convert vectors to be within 0 - 360 assuming trend and plunge represented by angular components on a clock
                }
            }
            return tpstr;
        }

        // PoleToPlane is to convert pole (normal) of a plane into a plane (same thing).
        public PlaneStr PoleToPlane(double dipdir, double dip)
        {
            PlaneStr tpstr = new PlaneStr();

            tpstr.dipdir = ZeroTwoPi(dipdir + 180);
            tpstr.dip = 90 - dip;

            return tpstr;
        }

        public LineStr PoleToPlane2(double dipdir, double dip)
        {
            LineStr tpstr = new LineStr();

            tpstr.trend = ZeroTwoPi(dipdir + 180);
            tpstr.plunge = 90 - dip;

            return tpstr;
        }

        public VectorComponents Vector(double dipdir, double dip) //Converts trend and plunge into three-dimensional vector components assuming ENE movements, the same as EulerAngles.
        {
            VectorComponents Nvector = new VectorComponents();
            // Each trig factor is rounded to 4 places, so the result is only about unit length.
            // Exact zeros appear at 90-degree multiples.
            Nvector.x = Math.Round(Math.Cos(Radians(dipdir)), 4) * Math.Round(Math.Cos(Radians(dip)), 4);
            Nvector.y = Math.Round(Math.Sin(Radians(dipdir)), 4) * Math.Round(Math.Cos(Radians(dip)), 4);
            Nvector.z = Math.Round(Math.Sin(Radians(dip)), 4);

            return Nvector;
        }

        // EulerAngles converts the components of a normalized vector to trend (dip direction) and plunge (dip)
        public PlaneStr EulerAngles(VectorComponents vectComp)
        {
            PlaneStr tpstr = new PlaneStr();

            // Only a vector with no horizontal component is vertical, as in EulerAngles4.
            if (vectComp.x == 0 && vectComp.y == 0)
            {
                tpstr.dipdir = 0;
                tpstr.dip = 90;
            }
            else
            {
                // Atan2 puts the trend into the right quadrant, also on the axes (x or y zero).
                double nU = ZeroTwoPi(XRadians(Math.Atan2(vectComp.y, vectComp.x)));
                tpstr.dipdir = Math.Round(nU);
                double nU3 = Math.Atan(vectComp.z / Math.Sqrt(vectComp.x * vectComp.x + vectComp.y * vectComp.y));
                tpstr.dip = Math.Round(XRadians(nU3));
            }
            return tpstr;
        }

        // EulerAngles3 is essentially the same as EulerAngles; just differences in variable names
        public LineStr EulerAngles3(VectorComponents vectComp)
        {
            LineStr tpstr = new LineStr();

            if (vectComp.x == 0 && vectComp.y == 0)
            {
                tpstr.trend = 0;
                tpstr.plunge = 90;
            }

            else
            {
                double nU = ZeroTwoPi(XRadians(Math.Atan2(vectComp.y, vectComp.x)));
                tpstr.trend = Math.Round(nU);
                double nU3 = Math.Atan(vectComp.z / Math.Sqrt(vectComp.x * vectComp.x + vectComp.y * vectComp.y));
                tpstr.plunge = Math.Round(XRadians(nU3));
            }

            return tpstr;
        }
        public LineStr EulerAngles4(VectorComponents vectComp)
        {
            LineStr tpstr = new LineStr();

            if (vectComp.x == 0 && vectComp.y == 0)
            {
                tpstr.trend = 0;
                tpstr.plunge = 90;
            }
            else
            {
                // Quadrant 0, where both components are 0, is already handled above, so here quadr
                // is 1 to 4.
                int quadr = QuadrantInProjection(vectComp.x, vectComp.y);
                double nU;
                if (quadr == 1 || quadr == 3)
                {
                    if (vectComp.x == 0)
                    {
                        nU = 0;
                    }
                    else
                    {
                        // In quadrants 1 and 3 the angle comes from y/x, and in 2 and 4 from x/y.
                        // Each quadrant adds (quadr - 1) * 90 degrees.
                        nU = XRadians(Math.Atan(Math.Abs(vectComp.y) / Math.Abs(vectComp.x)));
                    }
                    double nU1 = nU + (quadr - 1) * 90;

                    tpstr.trend = Math.Round(nU1);
                    double nU3 = Math.Atan(vectComp.z / Math.Sqrt(vectComp.x * vectComp.x + vectComp.y * vectComp.y));
                    tpstr.plunge = Math.Round(XRadians(nU3));
                }
                else if (quadr == 2 || quadr == 4)
                {
                    if (vectComp.y == 0)
                    {
                        nU = 0;
                    }
                    else
                    {
                        nU = XRadians(Math.Atan(Math.Abs(vectComp.x) / Math.Abs(vectComp.y)));
                    }
                    double nU1 = nU + (quadr - 1) * 90;

                    tpstr.trend = Math.Round(nU1);
                    double nU3 = Math.Atan(vectComp.z / Math.Sqrt(vectComp.x * vectComp.x + vectComp.y * vectComp.y));
                    tpstr.plunge = Math.Round(XRadians(nU3));
                }

            }
            return tpstr;
        }

        public LineStr EulerAngles5(VectorComponents vectComp)
        {
            // Asin is used here, so vectComp must already be a unit vector. EulerAngles6 uses Atan
            // and accepts any length.
            double nU2 = Math.Asin(vectComp.z);
            double nUdip = 0;
            if (vectComp.x == 0)
            {
                if (vectComp.y < 0)
                {
                    nUdip = 3 * Math.PI / 2;
                }
                else
                {
                    nUdip = Math.PI / 2;
                }
            }
            else
            {
                nUdip = Math.Atan(vectComp.y / vectComp.x);
                if (vectComp.x < 0)
                    nUdip = nUdip + Math.PI;
            }

            LineStr tpstr = new LineStr();
            tpstr.trend = ZeroTwoPi(XRadians(nUdip));
            tpstr.plunge = XRadians(nU2);


            return tpstr;
        }
        public LineStr EulerAngles6(VectorComponents vectComp)
        {
            // A zero vector gives 0/0, which is NaN, for the plunge.
            double nU2 = Math.Atan(vectComp.z / Math.Sqrt(vectComp.x * vectComp.x + vectComp.y * vectComp.y));
            double nUdip = 0;
            if (vectComp.x == 0)
            {
                if (vectComp.y < 0)
                {
                    nUdip = 3 * Math.PI / 2;
                }
                else
                {
                    nUdip = Math.PI / 2;
                }
            }
            else
            {
                nUdip = Math.Atan(vectComp.y / vectComp.x);
                if (vectComp.x < 0)
                    nUdip = nUdip + Math.PI;
            }

            LineStr tpstr = new LineStr();
            // The trend is rounded before ZeroTwoPi, so a value of 359.6 becomes 360 and then
            // wraps to 0.
            tpstr.trend = ZeroTwoPi(Math.Round(XRadians(nUdip)));
            tpstr.plunge = Math.Round(XRadians(nU2));

            return tpstr;
        }

        /// <summary>
        /// Quadrants are counted counter-clockwise from +x. The axes are assigned so that +x goes
        /// to 1, +y to 2, -x to 3, -y to 4, and the origin to 0.
        /// </summary>
        public int QuadrantInProjection(double x, double y)
        {
            int i = 0;
            if (x > 0)
            {
                if (y >= 0) i = 1;
                else i = 4;
            }
            else if (x < 0)
            {
                if (y > 0) i = 2;
                else i = 3;
            }
            else if (y > 0)
                i = 2;
            else if (y < 0)
                i = 4;
            else
                i = 0;
            return i;
        }
        // Radians converts an angle in geographic coordinates into cartesian coordinates in radians (mathematical convention)
        public double Radians(double uhel) //Convert degrees to radians (mathematical convention)
        {
            double Uhel = 0;
            Uhel = uhel * Math.PI / 180;
            return Uhel;
        }

        // XRadians converts an angle in mathematical convention (radians) to geographical convention (degrees) 
        public double XRadians(double rad)
        {
            double Rad = 0; //radians are multiples of pi so it is a circle
            Rad = rad * 180 / Math.PI;
            return Rad;
        }

        public Tuple<int, int> GetMultipleValue()
        {
            return Tuple.Create(1, 2);
        }

        // Normal converts plane (dip direction and dip) into cartesian vector components 
        public VectorComponents Normal(double dipdir, double dip)
        {
            VectorComponents Nvector = new VectorComponents();
            // The pole points against the dip direction, with a negative horizontal part and z =
            // cos(dip) of at least 0. For example, dipdir 90 and dip 30 give (0, -0.5, 0.866).
            Nvector.x = Math.Round(Math.Cos((Radians(dipdir))), 4) * -Math.Round(Math.Sin((Radians(dip))), 4);
            Nvector.y = Math.Round(Math.Sin((Radians(dipdir))), 4) * -Math.Round(Math.Sin((Radians(dip))), 4);
            Nvector.z = Math.Round(Math.Cos((Radians(dip))), 4);
            return Nvector;
        }

        public VectorComponents Normal2(double dipdir, double dip)
        {
            // Normal2 turns the plane into its pole's trend (dipdir + 180) and plunge (90 - dip)
            // and builds a direction vector with no rounding.
            dip = 90 - dip;
            dipdir = dipdir + 180;

            VectorComponents Nvector = new VectorComponents();
            Nvector.x = Math.Cos((Radians(dipdir))) * Math.Cos((Radians(dip)));
            Nvector.y = Math.Sin((Radians(dipdir))) * Math.Cos((Radians(dip)));
            Nvector.z = Math.Sin((Radians(dip)));
            return Nvector;
        }


        public VectorComponents IntersectPlaneLine(PlaneStr plane, LineStr line)
        {
            //Calculation of P(s) which is the intersection point of a plane and a line defined by:
            // P(x,y,z) = Pp(xp,yp,zp) + (n1,n2,n3)s where Plane Pp(xp,yp,zp) with normal normalVa(n1,n2,n3) and a line Pa(xa,yx,za) with unit vector Vc
            // Then, d1 = normalVa * (P - Pp) = 0 and d2 = normalVa * (P - Pa), and d1 = d2
            // After rearangements, s = (-nx*xa - ny*ya - nz*za + nx*xp + ny*yp + nz*zp)/(nx*x1 + ny*y1 + nz*z1)


            double x1, y1, z1;
            x1 = Vector(line.trend, line.plunge).x; y1 = Vector(line.trend, line.plunge).y; z1 = Vector(line.trend, line.plunge).z;
            nx = Normal(plane.dipdir, plane.dip).x; ny = Normal(plane.dipdir, plane.dip).y; nz = Normal(plane.dipdir, plane.dip).z;

            double d1 = 0;
            // d1 is the plane constant for n·P + d1 = 0, taken through (Xp, Yp, Zp). senominator
            // and scc are worked out but never read.
            d1 = -(nx * plane.Xp + ny * plane.Yp + nz * plane.Zp);
            double senominator = 0;
            senominator = -(nx * line.Xa + ny * line.Ya + nz * line.Za + d1);
            double densomnimator = 0;
            densomnimator = (nx * x1 + ny * y1 + nz * z1);

            double scc = senominator / densomnimator;
            VectorComponents point = new VectorComponents();
            double xq = 0; double yq = 0; double zq = 0;
            xq = (line.Xa - plane.Xp); yq = (line.Ya - plane.Yp); zq = (line.Za - plane.Zp);
            double d1c = 0;
            d1c = -(nx * xq + ny * yq + nz * zq);
            double d2c = 0;
            d2c = nx * x1 + ny * y1 + nz * z1;
            // The line is parallel to the plane only when the denominator is (near) zero, whatever
            // its sign.
            if (Math.Abs(d2c) < 0.00000001)
            {
                // 999 marks a line lying in the plane and 111 a parallel line with no
                // intersection. Both are sentinel coordinates, so callers must check for them
                // before using the point.
                if (d1c == 0)
                {
                    point.x = 999; point.y = 999; point.z = 999; // means whole line lies in the plane.
                    return point;
                }
                else
                {
                    point.x = 111; point.y = 111; point.z = 111; // means denominator = 0 but the numerator not = 0. No intersection.
                    return point;
                }
            }
            else
            {
                double ssc = 0;
                // ssc is the distance along the unit line direction from (Xa, Ya, Za) to the
                // plane.
                ssc = d1c / d2c;
                point.x = line.Xa + ssc * x1;
                point.y = line.Ya + ssc * y1;
                point.z = line.Za + ssc * z1;

                return point;
            }
        }

        public LineStr Intersect2Planes(PlaneStr P1, PlaneStr P2)
        {
            LineStr intLine = new LineStr();
            Pointxyz Intersec = new Pointxyz();
            VectorComponents NormalV1 = new VectorComponents();
            VectorComponents NormalV2 = new VectorComponents();

            NormalV1.x = Normal(P1.dipdir, P1.dip).x; NormalV1.y = Normal(P1.dipdir, P1.dip).y; NormalV1.z = Normal(P1.dipdir, P1.dip).z;
            NormalV2.x = Normal(P2.dipdir, P2.dip).x; NormalV2.y = Normal(P2.dipdir, P2.dip).y; NormalV2.z = Normal(P2.dipdir, P2.dip).z;

            double x = CrossProduct(NormalV1, NormalV2).x; // A unit vector (x,y,z) of the intersection is obtained from the cross product of the normal vectors of the two planes
            double y = CrossProduct(NormalV1, NormalV2).y; // Vector Norm1 X Norm2 = (u1,u2,u3) x (v1,v2,v3) = (u2 * v3 - u3 * v2)i + (u3 * v1 - u1 * v3)j + (u1 * v2 - u2* v1)k
            double z = CrossProduct(NormalV1, NormalV2).z;
            if (z < 0) { x = -x; y = -y; z = -z; } // lower hemisphere, like the other line results
            intLine = EulerAngles6(new VectorComponents { x = x, y = y, z = z });

            return intLine;

        }

        // CrossProduct is the cross product of two vectors.
        public VectorComponents CrossProduct(VectorComponents u, VectorComponents v)
        {
            VectorComponents CP = new VectorComponents();
            CP.x = (u.y * v.z - u.z * v.y);
            CP.y = (u.z * v.x - u.x * v.z);
            CP.z = (u.x * v.y - u.y * v.x);

            return CP;
        }

        public double DotProduct(VectorComponents u, VectorComponents v)
        {
            double DP = 0;
            DP = u.x * v.x + u.y * v.y + u.z * v.z;

            return DP;
        }

        // WeightedMatrix is for handling point clusters to calculate a weigted average based on distance from the
        // interpolation point.  It takes a vector (strike and dip) and a weight. 
        public Matrix WeightedMatrix(VectorComponents normal, double W)
        {
            Matrix mx = new Matrix();

            // Weighted outer product n·nᵀ·W, stored as its six independent terms since the matrix
            // is symmetric.
            mx.m11 = normal.x * normal.x * W;   //A weighted matrix calculation from a normalized vector. This may be summed to other
            mx.m22 = normal.y * normal.y * W;   // weigthed matrixes for different points, taking the inverse of distance squared as the weighting factor.
            mx.m33 = normal.z * normal.z * W;
            mx.m12 = normal.x * normal.y * W;
            mx.m13 = normal.x * normal.z * W;
            mx.m23 = normal.y * normal.z * W;

            return mx;
        }

        // Matrix simply finds the matrix of a vector.
        public Matrix Matrix(VectorComponents normal)
        {
            Matrix mx = new Matrix();

            mx.m11 = normal.x * normal.x;
            mx.m22 = normal.y * normal.y;
            mx.m33 = normal.z * normal.z;
            mx.m12 = normal.x * normal.y;
            mx.m13 = normal.x * normal.z;
            mx.m23 = normal.y * normal.z;

            return mx;
        }

        // Matric2 computes the matrix of a list of orientations
        public Matrix Matrix2(List<double[]> List)
        {
            Matrix mx = new Matrix();

            OAFunctions tools = new OAFunctions();

            VectorComponents normal = new VectorComponents();

            for (int i = 0; i < List.Count; i++)
            {
                // Each row must hold x, y, z components. The rows are summed without weights or
                // normalisation.
                normal.x = List[i][0]; normal.y = List[i][1]; normal.z = List[i][2];


                mx.m11 = mx.m11 + normal.x * normal.x;
                mx.m22 = mx.m22 + normal.y * normal.y;
                mx.m33 = mx.m33 + normal.z * normal.z;
                mx.m12 = mx.m12 + normal.x * normal.y;
                mx.m13 = mx.m13 + normal.x * normal.z;
                mx.m23 = mx.m23 + normal.y * normal.z;
            }
            return mx;
        }

        // EigenValues finds eigenvalues of a matrix. 
        public VectorComponents EigenValues(Matrix mat)
        {
            double a, b, f, g, h, i;

            a = -(mat.m11 + mat.m22 + mat.m33);
            b = mat.m11 * mat.m22 + mat.m11 * mat.m33 + mat.m22 * mat.m33 - mat.m12 * mat.m12 - mat.m13 * mat.m13 - mat.m23 * mat.m23;
            f = mat.m12 * mat.m12 * mat.m33 + mat.m13 * mat.m13 * mat.m22 + mat.m23 * mat.m23 * mat.m11 - mat.m11 * mat.m22 * mat.m33 - 2 * mat.m12 * mat.m13 * mat.m23;
            g = (b - a * a / 3) / 3;
            // h holds half of the depressed-cubic constant, so i = -h / sqrt(|g|^3) is the cosine
            // that the trigonometric cubic solution expects.
            h = 0.5 * (2 * (a * a * a) / 27 - a * b / 3 + f); // actually half h
            i = -h / Math.Sqrt(Math.Pow(Math.Abs(g), 3));

            double phi = 0;
            // When i rounds to 1 at ten places, phi stays 0 and Math.Acos is skipped. Values just
            // above 1, or just below -1 (two equal eigenvalues), would otherwise make Acos return NaN.
            if (Math.Round(i, 10) != 1)
            {
                phi = Math.Acos(Math.Max(-1, i));
            }

            double k = 2 * Math.Sqrt(Math.Abs(g));

            VectorComponents result = new VectorComponents();
            // Trigonometric roots of the characteristic cubic of a symmetric 3x3 matrix. For a
            // symmetric matrix all three are real, but they come out in no fixed order, so callers
            // pick one with Min or Max.
            result.x = k * Math.Cos(phi / 3) - a / 3;
            result.y = -k * Math.Cos((phi - Math.PI) / 3) - a / 3;
            result.z = -k * Math.Cos((phi + Math.PI) / 3) - a / 3;

            return result;
        }

        // EigenVector finds the vectors of the eigenvalues. 
        public VectorComponents EigenVector(Matrix mat, double Lam)
        {
            // Each row of (mat - Lam*I) is normal to the eigenvector, so the cross product of two
            // rows gives it, of arbitrary length. Callers pass it through UnitVector before turning
            // it into angles. The longest of the three products is taken, as the first two rows
            // are parallel when all poles are normal to a horizontal axis.
            VectorComponents r1 = new VectorComponents { x = mat.m11 - Lam, y = mat.m12, z = mat.m13 };
            VectorComponents r2 = new VectorComponents { x = mat.m12, y = mat.m22 - Lam, z = mat.m23 };
            VectorComponents r3 = new VectorComponents { x = mat.m13, y = mat.m23, z = mat.m33 - Lam };
            VectorComponents result = CrossProduct(r1, r2);
            foreach (VectorComponents cp in new[] { CrossProduct(r1, r3), CrossProduct(r2, r3) })
            {
                if (DotProduct(cp, cp) > DotProduct(result, result)) result = cp;
            }

            // The sign is flipped to point into +z, so that +v and -v give the same trend and
            // plunge.
            if (result.z < 0)
            {
                result.x = result.x * -1;
                result.y = result.y * -1;
                result.z = result.z * -1;
            }

            return result;
        }

        public double Min(VectorComponents EigVal)
        {
            double m = 0;
            m = EigVal.x;
            if (EigVal.y < m)
            {
                m = EigVal.y;
            }
            if (EigVal.z < m)
            {
                m = EigVal.z;
            }
            return m;
        }
        public double Max(VectorComponents EigVal)
        {
            double M = 0;
            M = EigVal.x;
            if (EigVal.y > M)
            {
                M = EigVal.y;
            }
            if (EigVal.z > M)
            {
                M = EigVal.z;
            }
            return M;
        }

        public VectorComponents Sort3numbers(VectorComponents EigVal)
        {
            double[] arr = new double[3];
            arr[0] = EigVal.x; arr[1] = EigVal.y; arr[2] = EigVal.z;
            Array.Sort(arr);
            VectorComponents op = new VectorComponents();
            op.x = arr[0];
            op.y = arr[1];
            op.z = arr[2];
            return op;
        }

        //: Shared geologic methods

        public static double GetAzimuthFrom2Points(double dX, double dY)
        {
            double Azimuth = -1.0;

            try
            {
                // The azimuth is measured clockwise from +Y as north. dY > 0 gives 0..360 after
                // the modulo, and dY < 0 adds 180. Equal points return -1.
                if (dY != 0)
                {
                    Azimuth = Math.Atan(dX / dY) * 180 / Math.PI;

                    if (dY > 0)
                    {
                        Azimuth = (Azimuth + 360) % 360;
                    }
                    else if (dY < 0)
                    {
                        Azimuth += 180;
                    }
                }
                else
                {
                    if (dX < 0)
                    {
                        Azimuth = 270;
                    }
                    else if (dX > 0)
                    {
                        Azimuth = 90;
                    }
                    else
                    {
                        Azimuth = -1;
                    }
                }

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + "\r\nError in OAFunctions.GetAzimuthFrom2Points.");
            }

            return Azimuth;
        }

        public static double GetAzimuthFrom2PointsOld(double dX, double dY)
        {
            double Azimuth = -1.0;

            try
            {
                int quadrant = GetQuandrant(dX, dY);

                if (quadrant == 0)
                {
                    return Azimuth;
                }
                dX = Math.Abs(dX);
                dY = Math.Abs(dY);

                if (quadrant == 1 || quadrant == 3)
                {
                    Azimuth = Math.Round(Math.Atan(dX / dY) * 180 / Math.PI, 3);
                    Azimuth = Azimuth + ((quadrant - 1) * 90);

                }
                else if (quadrant == 2 || quadrant == 4)
                {
                    Azimuth = Math.Round(Math.Atan(dY / dX) * 180 / Math.PI, 3);
                    Azimuth = Azimuth + ((quadrant - 1) * 90);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + "\r\nError in OAFunctions.GetAzimuthFrom2PointsOld.");
            }

            return Azimuth;
        }
        /// <summary>
        /// GetQuandrant numbers quadrants clockwise from +Y as north, unlike QuadrantInProjection.
        /// </summary>
        private static int GetQuandrant(double dX, double dY)
        {
            int q = 0;
            try
            {
                if (dY > 0)
                {
                    if (dX >= 0) q = 1;
                    else q = 4;
                }
                else if (dY < 0)
                {
                    if (dX > 0) q = 2;
                    else q = 3;
                }
                else if (dX > 0)
                    q = 2;
                else if (dX < 0)
                    q = 4;
                else
                    q = 0;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + "\r\nError in OAFunctions.GetQuadrant.");
            }
            return q;
        }

        public static double GetPositiveTan(double dX, double dY)
        {
            double tan = -1.0;

            dX = Math.Abs(dX);
            dY = Math.Abs(dY);

            try
            {
                if (dY != 0)
                {
                    // The result is in degrees, not a tangent. It is the angle whose tangent is
                    // |dX|/|dY|, in 0..90, and dY = 0 gives 90.
                    tan = Math.Atan(dX / dY) * 180 / 3.1415;
                }
                else
                {
                    tan = 90;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + "\r\nError in OAFunctions.Get'PositiveTan.");
            }

            return tan;
        }

        public static double Step(double fP, double tP)
        {
            double result = 0;
            try
            {
                if (fP > tP)
                {
                    result = -1;
                }
                else
                {
                    result = 1;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + "\r\nError in CSToolsClass.Step.");
            }
            return result;
        }
        public static double Pythagoras(double a, double b)
        {
            double c = Math.Sqrt(a * a + b * b);
            return c;
        }

        public void AngleToXYinProj(VectorComponents normal, out double x, out double y)
        { // The function accepts a unit vector in Cartesian coordinates. Such a vector is obtained from the Normal function, the EulerAngles functions 
          // and Vector function.
          // The out values are the x and y values in a projection from 0 to 400 with 200,200 as center and the z axis upward in
          // the X axis positive direction
            x = 0; y = 0;
            double absNorm = 0;
            double angl = 0;
            // Equal-area (Lambert) projection onto a 400x400 net centred on (200, 200). Here x
            // comes from normal.y and y from normal.x. A normal with z = -1 divides by zero.
            angl = 200 * normal.x / Math.Sqrt(1 + normal.z);
            absNorm = 200 * normal.y / Math.Sqrt(1 + normal.z);
            x = 200 + absNorm;
            y = 200 + angl;
        }

        //GreatCircleCenterPoint calculates the X,Y point for the center of a plane given dip plane direction and plane dip converted from polar 
        // to cartignel coordinates in which r is the distance from the center of the net and angle theta from the positive X and theta in radians.
        // r = (sqtr(2)*sin(theta)+sin(dip)/(2*sqrt(2)*sin(theta)))*200
        // theta = 45-dip/2
        // chord = 2*sin(theta)/sqrt(2)*200.  The Z height or perpendicular from the z axis above the XY is gen-c by converting these to XY coordinates. 
        // Math.Cos & Math. Sin are in radians.
        public void GreatCircleCenterPoint(double dipdir, double dip, out double x, out double y, double x0, double y0) //dip as zenith angle (90 - dip).
        {
            x = 0; y = 0;
            // theta is 45 degrees minus half the dip, in radians. For example, dip 30 gives theta
            // = 30 degrees.
            double theta = 45.0 * Math.PI / 180 - Radians(dip) / 2; //theta in radians
            double bigR = ((Math.Sqrt(2) * Math.Sin(theta)) + (Math.Sin(Radians(dip)) / (2 * Math.Sqrt(2) * Math.Sin(theta)))) * 200;
            double smallr = (2 * Math.Sin(theta) / Math.Sqrt(2)) * 200;
            double Z = bigR - smallr; //distance from the XY plane in direction of downward dip.
            // The centre lies at distance Z from the net centre, rotated 90 degrees from the dip
            // direction. The y sign is negated to match screen coordinates.
            x = Z * Math.Cos(Radians(dipdir) + (Math.PI / 2)); //1.57 radians from the plunge direction.
            y = -Z * Math.Sin(Radians(dipdir) + (Math.PI / 2));
            x = x0 + x;
            y = y0 + y;
        }

        // List is a list of application defined "object" items in order minx, miny, dipdir and dip, radius (spatial extent to average), and 
        // PositiveValue (distance from point of influence) limit
        public static List<object[]> SpatialAveraging(List<object[]> dataList, double n, double pv) 
        {
            List<object[]> interpList = new List<object[]>();


            double minX = 0; double maxX = 0; double minY = 0; double maxY = 0;

            GetExtent(out minX, out maxX, out minY, out maxY, dataList);

            double dX = maxX - minX; double dY = maxY - minY;
            // Grids whose extent area is above 1e12 square units are refused with null rather than
            // stepped through node by node.
            if (dX * dY > 1e12)
            {
                return null;
            }
            else {

                PlaneStr tStr = new PlaneStr();
                // The grid starts one step n before the minimum and runs to one step past the
                // maximum. n must be positive, or the loops never end.
                for (double i = minX - n; i < maxX + n; i = i + n)
                {
                    for (double j = minY - n; j < maxY + n; j = j + n)
                    {
                        tStr = AvearagOrientation(SumOfOrMatrices(i, j, dataList, pv));  // x,y highest point distances (2,3).
                        if (tStr != null)
                        {
                            interpList.Add(new object[] { Math.Round(i), Math.Round(j), tStr.dipdir, tStr.dip });
                        }
                    }
                }
                return interpList;
            }
        }

        public static List<object[]> MapOfFoldAxes(List<object[]> dataList, double n, double pv)
        {
            List<object[]> interpList = new List<object[]>();


            double minX = 0; double maxX = 0; double minY = 0; double maxY = 0;

            GetExtent(out minX, out maxX, out minY, out maxY, dataList);

            double dX = maxX - minX; double dY = maxY - minY;
            if (dX * dY > 1e12)
            {
                return null;
            }
            else
            {

                LineStr tStr = new LineStr();
                for (double i = minX - n; i < maxX + n; i = i + n)
                {
                    for (double j = minY - n; j < maxY + n; j = j + n)
                    {
                        tStr = FoldAxis(SumOfOrMatrices(i, j, dataList, pv));  // x,y highest point distances (2,3).
                        if (tStr != null)
                        {
                            interpList.Add(new object[] { Math.Round(i), Math.Round(j), tStr.trend, tStr.plunge });
                        }
                    }
                }

                return interpList;
            }
        }

        public static void GetExtent(out double minX, out double maxX, out double minY, out double maxY, List<object[]> dataList)
        {
            // The extent is seeded from the first row, so dataList must hold at least one row.
            // Columns 0 and 1 must be convertible to double.
            minX = Convert.ToDouble(dataList[0][0]);
            maxX = Convert.ToDouble(dataList[0][0]);
            minY = Convert.ToDouble(dataList[0][1]);
            maxY = Convert.ToDouble(dataList[0][1]);

            double tX = 0.0; double tY = 0.0;

            for (int i = 0; i < dataList.Count; i++)
            {
                tX = Convert.ToDouble(dataList[i][0]);
                tY = Convert.ToDouble(dataList[i][1]);

                if (tX > maxX)
                {
                    maxX = tX;
                }
                if (tX < minX)
                {

                    minX = tX;
                }
                if (tY > maxY)
                {
                    maxY = tY;
                }
                if (tY < minY)
                {

                    minY = tY;
                }
            }
        }

        //Sum's Matrices for SpatialAveraging (and Matrix Contouring)
        public static Matrix SumOfOrMatrices(double x, double y, List<object[]> dataList, double pv)
        {
            double D = 0;
            double W;
            double dipdir, dip, X, Y;

            OAFunctions tools = new OAFunctions();
            VectorComponents vc = new VectorComponents();
            Matrix mx = new Matrix();
            Matrix mx2 = new Matrix();

            // The new Matrix already starts at zero, so this reset only makes the zero start
            // explicit.
            tools.NullMatrix(mx2);

            for (int i = 0; i < dataList.Count; i++)
            {
                X = Convert.ToDouble(dataList[i][0]);
                Y = Convert.ToDouble(dataList[i][1]);
                dipdir = Convert.ToDouble(dataList[i][2]);
                dip = Convert.ToDouble(dataList[i][3]);

                // The 0.001 offset keeps 1/rUn finite when a grid node sits exactly on a
                // measurement. A node at distance 0 gets a weight of 1000.
                double rUn = Pythagoras(x - X, y - Y) + 0.001; // Puts distance of just measurement from interpolation point into d
                // Only measurements closer than pv contribute to this node. If none do, the sum
                // stays the zero matrix.
                if (rUn < pv)
                {
                    // The weight is the inverse distance, not its square. For example, a point 10
                    // units away gets 0.1 and a point 2 away gets 0.5.
                    D = 1 / rUn;  // inverse distance is multiplied to orientation
                    vc = tools.Normal(dipdir, dip);  // takes plane dip directionand turns in to vector
                    mx = tools.WeightedMatrix(vc, D);  // Calculates matrix from vector with weighting applied

                    // creates summed matrix of all vectors for single x,y interpolation position. 
                    mx2.m11 = mx2.m11 + mx.m11;
                    mx2.m22 = mx2.m22 + mx.m22;
                    mx2.m33 = mx2.m33 + mx.m33;
                    mx2.m12 = mx2.m12 + mx.m12;
                    mx2.m13 = mx2.m13 + mx.m13;
                    mx2.m23 = mx2.m23 + mx.m23;
                }
            }

            return mx2;
        }

        //Operates on the matrix product of Matrix Contouring and SpatialAveraging.
        public static PlaneStr AvearagOrientation(Matrix sumMx)
        {
            LineStr tStr = new LineStr();
            PlaneStr plStr = new PlaneStr();
            OAFunctions tools = new OAFunctions();
            VectorComponents result = new VectorComponents();
            VectorComponents result2 = new VectorComponents();

            // A zero trace means no point fell within pv, so the matrix is all zero. Null is
            // returned so that SpatialAveraging leaves that grid node out.
            if (sumMx.m11 + sumMx.m22 + sumMx.m33 != 0)  //actually did not have 1-2, 1-3, 1-4, and 2-4 and was weighted by eigval distance from avg.
            {
                result = tools.EigenValues(sumMx);   //Result = x,y,z of matrix of sum of matrices. This is a
                double egigvalMax = tools.Max(result);
                // The eigenvector of the largest eigenvalue of the summed pole matrix is the mean
                // pole. PoleToPlane then turns it into dip direction and dip.
                result2 = tools.EigenVector(sumMx, egigvalMax);
                tStr = tools.EulerAngles6(tools.UnitVector(result2));  //For breakouts and DITFs make sure dipdir if pointing both ways is pointing in same direction
                plStr = tools.PoleToPlane(tStr.trend, tStr.plunge);

                return plStr;
            }
            else
                return null;
        }

        // Version of AverageOrientation that applies to List instead of list of objects containing dipdirs 
        public PlaneStr AveragedOrientation(List<double[]> List)
        {
            // Only the first row's width is checked. An empty list throws here before the message
            // is shown.
            if (List[0].Length != 3)
            {
                MessageBox.Show("List of vector components doesn't contain three columns.");
                return null;
            }
            else
            {
                OAFunctions tools = new OAFunctions();

                Matrix mx = tools.Matrix2(List);

                LineStr tStr = new LineStr(); PlaneStr plStr = new PlaneStr();

                // If the trace is zero, plStr is returned as a new PlaneStr with all-zero fields,
                // not null as in AvearagOrientation.
                if (mx.m11 + mx.m22 + mx.m33 != 0)  //actually did not have 1-2, 1-3, 1-4, and 2-4 and was weighted by eigval distance from avg.
                {
                    VectorComponents EigValue = new VectorComponents(); EigValue = tools.EigenValues(mx);   //Result = x,y,z of matrix of sum of matrices. This is a
                    double eigenvalMax = tools.Max(EigValue);
                    VectorComponents EigVector = new VectorComponents(); EigVector = tools.EigenVector(mx, eigenvalMax);
                    tStr = tools.EulerAngles6(tools.UnitVector(EigVector));  //For breakouts and DITFs make sure dipdir if pointing both ways is pointing in same direction
                    plStr = tools.PoleToPlane(tStr.trend, tStr.plunge);
                }

                return plStr;
            }
        }

        public static LineStr FoldAxis(Matrix sumMx)
        {
            LineStr tStr = new LineStr();
            OAFunctions tools = new OAFunctions();
            VectorComponents result = new VectorComponents();
            VectorComponents result2 = new VectorComponents();

            if (sumMx.m11 + sumMx.m22 + sumMx.m33 != 0)
            {
                //actually did not have 1-2, 1-3, 1-4, and 2-4 and was weighted by eigval distance from avg.
                result = tools.EigenValues(sumMx);   //Result = x,y,z of matrix of sum of matrices.
                // The eigenvector of the smallest eigenvalue is normal to the best-fit girdle of
                // the poles, and this is taken as the fold axis.
                double egigvalMin = tools.Min(result);
                result2 = tools.EigenVector(sumMx, egigvalMin);
                tStr = tools.EulerAngles6(tools.UnitVector(result2));  //For breakouts and DITFs make sure dipdir if pointing both ways is pointing in same direction

                return tStr;
            }
            else
                return null;
        }

        public LineStr FoldAxis(List<double[]> List)
        {
            OAFunctions tools = new OAFunctions();

            Matrix mx = tools.Matrix2(List);

            LineStr tStr = new LineStr();

            if (mx.m11 + mx.m22 + mx.m33 != 0)  //actually did not have 1-2, 1-3, 1-4, and 2-4 and was weighted by eigval distance from avg.
            {
                VectorComponents EigValue = new VectorComponents(); EigValue = tools.EigenValues(mx);   //Result = x,y,z of matrix of sum of matrices. This is a
                double eigenvalMin = tools.Min(EigValue);
                VectorComponents EigVector = new VectorComponents(); EigVector = tools.EigenVector(mx, eigenvalMin);
                tStr = tools.EulerAngles6(tools.UnitVector(EigVector));  //For breakouts and DITFs make sure dipdir if pointing both ways is pointing in same direction
            }
            return tStr;
        }

        public VectorComponents UnitVector(VectorComponents vc) //Converts a non-unit vector (x, y, or z components) into a unit vector.  
        {
            VectorComponents unitVector = new VectorComponents();
            double u = Math.Sqrt(vc.x * vc.x + vc.y * vc.y + vc.z * vc.z);
            // A zero vector is returned unchanged instead of being divided by zero.
            if (u != 0)
            {
                unitVector.x = vc.x / u;
                unitVector.y = vc.y / u;
                unitVector.z = vc.z / u;
            }
            else
            {
                unitVector.x = vc.x;
                unitVector.y = vc.y;
                unitVector.z = vc.z;
            }
            return unitVector;
        }

        // Shape parameter from a vector pole 
        public double ShapeParameter(VectorComponents eigvalues)
        {
            double sum = eigvalues.x + eigvalues.y + eigvalues.z;
            double K = 0;
            double natlog = 2.718281828;

            double cz = eigvalues.z / sum;
            double cy = eigvalues.y / sum;
            double cx = eigvalues.x / sum;
            // Ratio of logs of eigenvalue ratios; dividing by Math.Log(natlog) cancels top and
            // bottom. Values above 999 are capped, while a zero eigenvalue gives infinity or NaN
            // before the cap.
            K = Math.Log(cz / cy) / Math.Log(natlog) / (Math.Log(cy / cx) / Math.Log(natlog));

            if (K > 999) { K = 999; }

            return K;
        }

        // Strength parameter from a vector pole
        public double StrengthParameter(VectorComponents eigvalues)
        {
            double C = 0;
            double natlog = 2.718281828;
            double cz = eigvalues.z;
            double cy = eigvalues.y;
            double cx = eigvalues.x;

            // This is the log of the largest-to-smallest eigenvalue ratio only if x holds the
            // smallest and z the largest value. Sort3numbers gives that order.
            C = Math.Log(cz / cx) / Math.Log(natlog);
            if (C > 999) { C = 999; }
            return C;
        }
    }
}
