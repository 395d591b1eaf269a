using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace OAToolsLib
{
    /// <summary>
    /// Shared state and helpers of the cross-section tools: the point lists of the current
    /// profile, the sampling steps, and the text output of point lists.
    /// </summary>
    public class CSFunctions
    {
        public static List<double[]> mapPoints = new List<double[]>();      // {x, y, height} sampled on the map
        public static List<double[]> profilePoints = new List<double[]>();  // {distance along the line, height}
        public static List<double[]> bezierPoints = new List<double[]>();   // smoothed profile {distance, height}

        public static double step = 0;
        public static double stepX = 0;
        public static double stepY = 0;

        // When true, the profile tools also write their point lists as text files.
        public static bool txtYes = false;

        private static double segmentStart = 0;  // where along the section line the current segment starts
        private static double lineLength = 0;    // length of the segments passed so far

        public static void ClearLists()
        {
            mapPoints.Clear();
            profilePoints.Clear();
            bezierPoints.Clear();
            segmentStart = 0;
            lineLength = 0;
        }

        /// <summary>
        /// Called once for each segment of the section line, with its |dx| and |dy|: the segment
        /// starts where the earlier ones end.
        /// </summary>
        public static void CSLength(double dx, double dy)
        {
            segmentStart = lineLength;
            lineLength = lineLength + OAFunctions.Pythagoras(dx, dy);
        }

        /// <summary>
        /// Appends {distance along the section line, height} to profilePoints for each map point
        /// {x, y, height} of the current segment, whose start is (fX, fY).
        /// </summary>
        public static void CreateProfilePoints(double fX, double fY, List<double[]> points)
        {
            try
            {
                foreach (double[] p in points)
                {
                    profilePoints.Add(new double[2] { segmentStart + OAFunctions.Pythagoras(p[0] - fX, p[1] - fY), p[2] });
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + "\r\nError in CSFunctions.CreateProfilePoints.");
            }
        }

        /// <summary>
        /// Appends the smoothed profile to bezierPoints: consecutive groups of n points, each
        /// group starting at the last point of the one before, are the control points of Bezier
        /// curves, each evaluated at n evenly spaced parameters from 0 to 1. The last group takes
        /// the points that are left.
        /// </summary>
        public static void CreateBezierPoints6(List<double[]> points, int n)
        {
            try
            {
                for (int first = 0; first < points.Count - 1; first += n - 1)
                {
                    int count = Math.Min(n, points.Count - first);
                    int degree = count - 1;
                    for (int k = 0; k < n; k++)
                    {
                        double t = (double)k / (n - 1);
                        double x = 0, y = 0;
                        for (int i = 0; i <= degree; i++)
                        {
                            double bernstein = Binomial(degree, i) * Math.Pow(t, i) * Math.Pow(1 - t, degree - i);
                            x += bernstein * points[first + i][0];
                            y += bernstein * points[first + i][1];
                        }
                        bezierPoints.Add(new double[2] { x, y });
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + "\r\nError in CSFunctions.CreateBezierPoints6.");
            }
        }

        private static double Binomial(int n, int k)
        {
            double c = 1;
            for (int i = 1; i <= k; i++)
            {
                c = c * (n - k + i) / i;
            }
            return c;
        }

        /// <summary>
        /// Writes the rows to path\name.txt, comma-separated, numbers in the invariant culture,
        /// with a first line of fieldNames when they are given. overwrite replaces the file; append
        /// adds the rows to it; with neither, an existing file is refused. Shows a message and
        /// returns false on a failure.
        /// </summary>
        public static bool WriteTxt3<T>(List<T[]> rows, string path, string name, string[] fieldNames, bool overwrite, bool append)
        {
            string file = Path.Combine(path, name + ".txt");
            try
            {
                if (!append && !overwrite && File.Exists(file))
                {
                    MessageBox.Show("File " + file + " already exists.");
                    return false;
                }
                using (StreamWriter writer = new StreamWriter(file, append))
                {
                    if (fieldNames != null)
                    {
                        writer.WriteLine(string.Join(",", fieldNames));
                    }
                    foreach (T[] row in rows)
                    {
                        string[] cells = new string[row.Length];
                        for (int i = 0; i < row.Length; i++)
                        {
                            cells[i] = row[i] is double ? ((double)(object)row[i]).ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(row[i], CultureInfo.InvariantCulture);
                        }
                        writer.WriteLine(string.Join(",", cells));
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Text file " + file + " couldn't be written.\r\n" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Writes the rows as name.txt in the system's temporary folder, replacing an older file.
        /// </summary>
        public static bool WriteTxt2(List<double[]> rows, string name)
        {
            return WriteTxt3(rows, Path.GetTempPath(), name, null, true, false);
        }

        public static bool FileExists(string path)
        {
            return File.Exists(path);
        }
    }
}
