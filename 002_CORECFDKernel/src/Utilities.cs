using CORE.Library.Geometries;
using g3;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using CORE.Library;


namespace CORE.CFD.Kernel
{
    /// <summary>
    /// Wind comfort and safety rating, log-law profiles, enums and mesh conversion helpers.
    /// </summary>
    [Serializable]
    public static class Utilities
    {
        //Functions for Comfort and Safety criteria
        #region Functions for Wind Comfort and Safety Criteria Calculation

        /// <summary>
        /// This method is used to read the resource of the files.
        /// </summary>
        /// <param name="name">file name</param>
        /// <returns></returns>
        public static string ReadResource(string name)
        {
            // Determine path
            var assembly = Assembly.GetExecutingAssembly();

            // Single throws when no resource name ends with the given name, or when more than one
            // does. Because it matches on the ending, a short name such as "a.txt" also matches
            // "data.txt".
            string resourcePath = assembly.GetManifestResourceNames()
                .Single(str => str.EndsWith(name));

            using (Stream stream = assembly.GetManifestResourceStream(resourcePath))
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// This method is used to write the content into a file.
        /// </summary>
        /// <param name="content">file to be written</param>
        /// <param name="location">location of the file</param>
        /// <returns></returns>
        public static bool WriteFile(string content, string location)
        {
            // Overwrites any existing file, and returns true whenever no exception is thrown.
            using (StreamWriter writer = new StreamWriter(location, false))
            {
                writer.Write(content);
            }
            return true;
        }
        /// <summary>
        /// Log Law formulations used in various wind standards
        /// </summary>
        /// <param name="z0"> surface roughness</param>
        /// <param name="z">height above ground</param>
        /// <returns></returns>
        public static double LogLawEq(double z0, double z)
        {
            double vstar = 0.6862745098039216; // least ugly way of getting this number

            double Kref = 0.03;// turbulent intensity
            double ka = 0.4;//Von Karmon constant
            // Scales the profile by the ratio of log(1e5/Kref) to log(1e5/z0). When z0 equals Kref
            // (0.03) the ratio is 1.
            double alpha = Math.Log(100000.0 / Kref) / Math.Log(100000.0 / z0);

            // Gives a negative value below z0 and zero at z equal to z0. A z0 of zero or less
            // gives NaN or infinity.
            double vel = vstar * alpha / ka * Math.Log(z / z0);

            return vel;

        }
        /// <summary>
        /// This method returns the K-e profile values for CFD.
        /// double vel, double kProf, double epsProf, double ustar, double log10ke
        /// </summary>
        /// <param name="z0">Surface roughness</param>
        /// <param name="z">z height</param>
        /// <param name="vref">wind speed at reference height</param>
        /// <param name="zref">reference height</param>
        /// <param name="z0ref">terrain class reference roughness</param>
        /// <returns>Return list of values to define k-e values in CFD</returns>
        public static double[] LogLawKE(double z0, double z, double vref, double zref, double z0ref)
        {
            // The height is shifted by z0 so that the ground itself (z = 0) gives log(1) = 0
            // rather than an undefined log.
            z += z0;
            double ka = 0.4; //Von Karmon constant
            double betak = vref * ka / Math.Log(zref / z0ref);
            // Holds the roughness ratio, not a friction velocity, and it is returned at index 3.
            double ustar = Math.Log(100000.0 / z0ref) / Math.Log(100000.0 / z0);
            double vel = betak * ustar;

            //Wind tunnel data
            double Cm14 = 0.09;
            double C1 = 1.44;
            double vardel = 1.9200;
            double fk1 = 1.1100;
            double prandt = Math.Sqrt((vardel - C1) * fk1 * Math.Sqrt(Cm14));
            double vel2 = vel / prandt * Math.Log(z / z0);
            double ktemp = vel * vel / Math.Sqrt(Cm14);
            double eps = vel * vel * vel / z / prandt;
            // Computed but never included in the returned array.
            double log10ke = -Cm14 * ktemp * ktemp / eps;
            double vel3 = 0.0;
            // A zero velocity leaves vel3 at 0, so there is no divide by zero. A negative velocity
            // is clamped only after vel3 has already been skipped.
            if (vel2 > 0)
            {
                vel3 = Math.Sqrt(2.0 / 3.0 * ktemp) / vel2;
            }
            if (vel2 < 0)
            {
                vel2 = 0.00;
            }
            vel3 /= 100.00;
            // The order is velocity, k, epsilon, roughness ratio, betak, then vel3 divided by 100.
            // Callers index into this order.
            return new double[] { vel2, ktemp, eps, ustar, betak, vel3 };

        }

        /// <summary>
        /// The Exponential function
        /// </summary>
        /// <param name="V">velocity</param>
        /// <param name="A">distribution function</param>
        /// <param name="k">shape constant</param>
        /// <returns></returns>
        public static double Func(double V, double A, double k)
        {
            // Weibull exceedance probability, the chance that the speed is above V. For example
            // with V equal to A it gives e^-1 ≈ 0.368.
            return Math.Exp(-Math.Pow(V / A, k));
        }

        /// <summary>
        /// Comfort criteria used in LawsonBristol
        /// </summary>
        /// <param name="pSect">probability of an occurrence</param>
        /// <param name="ASect">threshold wind speed</param>
        /// <param name="kS">shape constant</param>
        /// <param name="nh">wind speeds used for exceedance</param>
        /// <returns></returns>
        public static int comfortLawsonBristol(double[] pSect, List<double> ASect, double[] kS, int nh)
        {

            int comfortClass = 0;
            double sum = 0.0;
            double Thres = 0;
            for (int l = 0; l < nh; l++)
            {
                sum += pSect[l] * Func(10.95, ASect[l], kS[l]);

            }
            if (sum < 0.02) Thres = 1;

            sum = 0.0;
            for (int l = 0; l < nh; l++)
            {
                sum += pSect[l] * Func(8.25, ASect[l], kS[l]);

            }
            if (sum < 0.04) Thres = 2;

            sum = 0.0;
            for (int l = 0; l < nh; l++)
            {
                sum += pSect[l] * Func(5.6, ASect[l], kS[l]);

            }
            if (sum < 0.06) Thres = 3;

            // This reuses the 5.6 m/s sum, so class 4 needs the exceedance at 5.6 m/s to be below
            // 1%.
            if (sum < 0.01) Thres = 4;

            comfortClass = (int)Thres;
            return comfortClass;
        }

        /// <summary>
        /// Safety criteria used in LawsonBristol
        /// </summary>
        public static int safetyLawsonBristol(double[] pSect, List<double> ASect, double[] kS, int nh)
        {

            int safetyClass = 2;

            double sum = 0.0;
            for (int l = 0; l < nh; l++)
            {
                sum += pSect[l] * Func(14.1, ASect[l], kS[l]);

            }
            // Anything other than 2 means that 14.1 m/s is exceeded more than 0.01% of the time.
            // This standard never returns 1.
            if (sum > 0.0001) safetyClass = 0;

            return safetyClass;
        }

        /// <summary>
        /// Comfort criteria used in LawsonLDDC
        /// </summary>
        public static int comfortLawsonLDDC(double[] pSect, List<double> ASect, double[] kS, int nh)
        {
            double sum = 0;

            for (int l = 0; l < nh; l++)
            {
                sum += pSect[l] * Func(4.0, ASect[l], kS[l]);

            }
            int Thres = 4;

            // Each faster speed is checked only when the slower one was exceeded more than 5% of
            // the time. Each step down lowers the class by one, from 4 to 0.
            if (sum > 0.05)
            {
                Thres = 3;
                sum = 0;
                for (int l = 0; l < nh; l++)
                {
                    sum += pSect[l] * Func(6.0, ASect[l], kS[l]);

                }

                if (sum > 0.05)
                {
                    Thres = 2;
                    sum = 0;
                    for (int l = 0; l < nh; l++)
                    {
                        sum += pSect[l] * Func(8.0, ASect[l], kS[l]);

                    }

                    if (sum > 0.05)
                    {
                        Thres = 1;
                        sum = 0;
                        for (int l = 0; l < nh; l++)
                        {
                            sum += pSect[l] * Func(10.0, ASect[l], kS[l]);
                        }

                        if (sum > 0.05)
                        {
                            Thres = 0;
                        }
                    }
                }
            }

            int comfortClass = Thres;
            return comfortClass;
        }

        /// <summary>
        /// Safety criteria used in LawsonLDDC
        /// </summary>
        public static int safetyLawsonLDDC(double[] pSect, List<double> ASect, double[] kS, int nh)
        {

            int safetyClass = 2;
            double sum = 0.0;

            for (int l = 0; l < nh; l++)
            {
                sum += pSect[l] * Func(20.0, ASect[l], kS[l]);
            }

            // The 15 m/s check runs only when 20 m/s passes. The result is 0, 1 or 2.
            if (sum > 0.00025) safetyClass = 0;

            if (safetyClass != 0)
            {
                sum = 0.0;
                for (int l = 0; l < nh; l++)
                {
                    sum += pSect[l] * Func(15.0, ASect[l], kS[l]);

                }
                if (sum > 0.00025) safetyClass = 1;

            }
            return safetyClass;
        }

        /// <summary>
        /// Comfort criteria used in LawsonCityOfLondon
        /// </summary>
        public static int comfortLawsonCityOfLondon(double[] pSect, List<double> ASect, double[] kS, int nh)
        {
            double sum = 0;

            for (int l = 0; l < nh; l++)
            {
                sum += pSect[l] * Func(2.5, ASect[l], kS[l]);

            }
            int Thres = 4;

            if (sum > 0.05)
            {
                Thres = 3;
                sum = 0;
                for (int l = 0; l < nh; l++)
                {
                    sum += pSect[l] * Func(4.0, ASect[l], kS[l]);

                }

                if (sum > 0.05)
                {
                    Thres = 2;
                    sum = 0;
                    for (int l = 0; l < nh; l++)
                    {
                        sum += pSect[l] * Func(6.0, ASect[l], kS[l]);

                    }

                    if (sum > 0.05)
                    {
                        Thres = 1;
                        sum = 0;
                        for (int l = 0; l < nh; l++)
                        {
                            sum += pSect[l] * Func(8.0, ASect[l], kS[l]);

                        }

                        if (sum > 0.05)
                        {
                            Thres = 0;
                        }
                    }
                }
            }
            int comfortClass = Thres;
            return comfortClass;
        }

        /// <summary>
        /// Safety criteria used in LawsonCityOfLondon
        /// </summary>
        public static int safetyLawsonCityOfLondon(double[] pSect, List<double> ASect, double[] kS, int nh)
        {

            int safetyClass = 2;
            double sum = 0.0;

            for (int l = 0; l < nh; l++)
            {
                sum += pSect[l] * Func(15.0, ASect[l], kS[l]);
            }

            // Only 0 or 2 can come back, because this standard has no middle class.
            if (sum > 0.00025) safetyClass = 0;
            return safetyClass;
        }

        /// <summary>
        /// Comfort criteria used in Davenport
        /// </summary>
        public static int comfortDavenport(double[] pSect, List<double> ASect, double[] kS, int nh)
        {
            int comfortClass = 0;
            double sum = 0.0;
            for (int l = 0; l < nh; l++)
            {
                sum += pSect[l] * Func(10.0, ASect[l], kS[l]);

            }
            // The checks go from fast to slow, and each one that passes at 5% or less raises the
            // class. So 4 means even 4 m/s is exceeded at most 5% of the time.
            if (sum <= 0.05) comfortClass = 1;

            sum = 0.0;
            for (int l = 0; l < nh; l++)
            {
                sum += pSect[l] * Func(8.0, ASect[l], kS[l]);

            }
            if (sum <= 0.05) comfortClass = 2;

            sum = 0.0;
            for (int l = 0; l < nh; l++)
            {
                sum += pSect[l] * Func(6.0, ASect[l], kS[l]);

            }
            if (sum <= 0.05) comfortClass = 3;

            sum = 0.0;
            for (int l = 0; l < nh; l++)
            {
                sum += pSect[l] * Func(4.0, ASect[l], kS[l]);

            }
            if (sum <= 0.05) comfortClass = 4;


            return comfortClass;
        }

        /// <summary>
        /// safety criteria used in Davenport
        /// </summary>
        public static int safetyDavenport(double[] pSect, List<double> ASect, double[] kS, int nh)
        {
            int safetyClass = 2;
            double sum = 0.0;
            for (int l = 0; l < nh; l++)
            {
                sum += pSect[l] * Func(15.0, ASect[l], kS[l]);

            }
            if (sum > 0.0001) safetyClass = 1;
            sum = 0.0;
            for (int l = 0; l < nh; l++)
            {
                sum += pSect[l] * Func(20.0, ASect[l], kS[l]);

            }
            // The 20 m/s check comes second, so it overrides the class 1 from 15 m/s.
            if (sum > 0.0001) safetyClass = 0;

            return safetyClass;
        }

        /// <summary>
        /// Comfort criteria used in DutchNEN8100
        /// </summary>
        public static int comfortDutchNEN8100(double[] pSect, List<double> ASect, double[] kS, int nh)
        {
            double sum = 0;

            for (int l = 0; l < nh; l++)
            {
                sum += pSect[l] * Func(5.0, ASect[l], kS[l]);

            }
            int Thres = 0;
            // These are banded exceedances of 5 m/s. For example a sum of 0.07 gives class 2.
            if (sum < 0.2) Thres = 1;
            if (sum < 0.1) Thres = 2;
            if (sum < 0.05) Thres = 3;
            if (sum < 0.025) Thres = 4;

            int comfortClass = Thres;
            return comfortClass;
        }

        /// <summary>
        /// Safety criteria used in DutchNEN8100
        /// </summary>
        public static int safetyDutchNEN8100(double[] pSect, List<double> ASect, double[] kS, int nh)
        {

            int safetyClass = 2;
            double sum = 0.0;

            for (int l = 0; l < nh; l++)
            {
                sum += pSect[l] * Func(15.0, ASect[l], kS[l]);
            }

            // Only 0 or 2 can come back.
            if (sum > 0.003) safetyClass = 0;
            return safetyClass;
        }
        #endregion


        //ENUMS
        #region Enums
        /// <summary>
        /// Type of the selected solver
        /// </summary>
        public enum Solver
        {
            simpleFoam,
            Incompressible_LBM
        }

        /// <summary>
        /// Enum for various post processing types
        /// </summary>
        public enum PostProcessingType
        {
            ComfortProjected,
            ComfortRoof,
            CuttingPlane,
            SurfaceExtractResults,
            Streamlines,
            ProbePoints,
            VolumeBox,
            ForcesMoments
        }
        /// <summary>
        /// Turbulence models used in CFD simulations
        /// </summary>
        public enum TurbulenceModel
        {
            kEpsilon,
            kOmegaSST,
            kEpsilonLopesdaCostaCoeffs
        }
        /// <summary>
        /// Mesh resolution level
        /// </summary>
        public enum Resolution
        {
            Low,
            Medium,
            High,
            VeryHigh
        }

        /// <summary>
        /// Wind engineering standards enum
        /// </summary>
        public enum ComfortCriteria
        {
            Davenport,
            LawsonBristol,
            LawsonLDDC,
            LawsonCityOfLondon,
            DutchNEN8100
        }

        /// <summary>
        /// Result types
        /// </summary>
        public enum ResultType
        {
            Transient,
            Averaged,
            Snapshot
        }

        /// <summary>
        /// Output Result type
        /// </summary>
        public enum CaseResultType
        {
            EnsightGold,
            OpenFOAM
        }

        /// <summary>
        /// Boundary types
        /// </summary>
        public enum BoundaryType
        {
            atmBoundaryLayerInlet,
            atmBoundaryLayerInletWithTerrain,
            atmRoughWallFunction,
            inletOutlet,
            slip,
            uniformFixedValue,
            zeroGradient,
            symmetryPlane,
            UnSet
        }

        /// <summary>
        /// Options for refinement geometry
        /// </summary>
        public enum RefinementGeometryType
        {
            Box,
            LevelAboveGround,
            GeometryBoundingBox,
            Cylinder,
            Sphere,
            SurfaceMesh
        }

        /// <summary>
        /// Options for refinement
        /// </summary>
        public enum RefinementMode
        {
            inside,
            outside,
            distance,
            surface
        }
        #endregion


        /// <summary>
        /// Converts the Vector to string with separator
        /// </summary>
        /// <param name="vec"></param>
        /// <returns></returns>
        public static string VecToString(Vector vec)
        {
            return vec.X + " " + vec.Y + " " + vec.Z;
        }

        /// <summary>
        /// Converts string to Core Vector type.
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        public static Vector StrToVector3d(string line)
        {
            string[] args = line.Split(' ');
            // Expects three values separated by single spaces. It parses with the current culture,
            // so a comma decimal separator changes the result.
            return new Vector(Convert.ToDouble(args[0]), Convert.ToDouble(args[1]), Convert.ToDouble(args[2]));
        }

        /// <summary>
        /// Convert g3 DMesh to Core Mesh.
        /// </summary>
        /// <param name="input">g3 mesh DMesh3</param>
        /// <returns></returns>
        public static Mesh ToCoreMesh(this DMesh3 input)
        {
            Mesh result = new Mesh();

            //add vertices and normals
            for (int i = 0; i < input.VertexCount; i++)
            {
                Vector3d pt = input.GetVertex(i);
                // The g3 colour components are cast straight to ints for Color.FromArgb, which
                // throws when a component falls outside 0 to 255.
                if (input.HasVertexColors)
                {
                    Vector3f normCol = input.GetVertexColor(i);
                    Color col = Color.FromArgb((int)normCol.x, (int)normCol.y, (int)normCol.z);
                    result.AddVertex(new Vertex(pt.x, pt.y, pt.z), col);
                }
                else
                {
                    result.AddVertex(new Vertex(pt.x, pt.y, pt.z));
                }
                // A normal is always added, so the Core mesh gets one normal per vertex.
                Vector3d norm = input.GetVertexNormal(i);
                result.AddNormal(new Vector(norm.x, norm.y, norm.z));
            }

            //add faces
            for (int j = 0; j < input.TriangleCount; j++)
            {
                Index3i face = input.GetTriangle(j);
                // Uses triangle index j and vertex indices as they are. This assumes the DMesh3 is
                // compact with no deleted gaps.
                result.AddFace(new MeshFace(face.a, face.b, face.c));
            }
            return result;
        }

        /// <summary>
        /// Convert Core Mesh to g3 Mesh.
        /// </summary>
        /// <param name="input">Core Mesh</param>
        /// <returns></returns>
        public static DMesh3 ToDMesh(this Mesh input)
        {
            DMesh3 result = new DMesh3(true, false, false, false);

            //add vertices and normals
            for (int i = 0; i < input.Vertices.Count; i++)
            {
                Vertex pt = input.Vertices[i];
                // Expects Normals to have at least as many entries as Vertices, otherwise it
                // throws.
                Vector norm = input.Normals[i];
                NewVertexInfo vert = new NewVertexInfo
                {
                    v = new Vector3d(pt.X, pt.Y, pt.Z),
                    n = new Vector3f(norm.X, norm.Y, norm.Z)
                };
                // A zero normal is treated as having no normal.
                if (vert.n != Vector3f.Zero) vert.bHaveN = true;

                result.AppendVertex(vert);

                // if mesh has color add vertex colors.
                if (input.VertexColors.Count > i)
                {
                    Vector3f color = new Vector3f(input.VertexColors[i].R, input.VertexColors[i].G, input.VertexColors[i].B);
                    result.SetVertexColor(i, color);
                }
            }

            foreach (var item in input.Faces)
            {
                result.AppendTriangle(item.A, item.B, item.C);
            }
            return result;
        }

        /// <summary>
        /// Convert List of Core Mesh to g3 DMesh.
        /// </summary>
        /// <param name="input">List of Core Mesh </param>
        /// <returns></returns>
        public static List<DMesh3> ToDMesh(this List<Mesh> input)
        {
            List<DMesh3> output = new List<DMesh3>();
            foreach (var item in input)
            {
                output.Add(ToDMesh(item));
            }
            return output;
        }


        /// <summary>
        /// Method to Deep Copy the Core Mesh.
        /// </summary>
        /// <param name="mesh"></param>
        /// <returns></returns>
        public static Mesh DuplicateMesh(Mesh mesh)
        {
            Mesh dupMesh = new Mesh();

            for (int i = 0; i < mesh.Vertices.Count; i++)
            {
                Vertex vertex = mesh.Vertices[i];
                // Colours are copied only when the colour count matches the vertex count exactly,
                // and faces follow the same rule. The Vertex, MeshFace and UV objects are added as
                // they are, not cloned.
                if (mesh.Vertices.Count == mesh.VertexColors.Count)
                {
                    Color vCol = mesh.VertexColors[i];
                    dupMesh.AddVertex(vertex, vCol);
                }
                else
                {
                    dupMesh.AddVertex(vertex);
                }
            }
            for (int j = 0; j < mesh.Faces.Count; j++)
            {
                MeshFace face = mesh.Faces[j];
                if (mesh.Faces.Count == mesh.FaceColors.Count)
                {
                    Color fCol = mesh.FaceColors[j];
                    dupMesh.AddFace(face, fCol);
                }
                else
                {
                    dupMesh.AddFace(face);
                }
            }
            for (int k = 0; k < mesh.Normals.Count; k++)
            {
                Vector norm = mesh.Normals[k];
                dupMesh.AddNormal(norm);
            }
            for (int l = 0; l < mesh.UVs.Count; l++)
            {
                UV uv = mesh.UVs[l];
                dupMesh.UVs.Add(uv);
            }

            return dupMesh;
        }

        public static string[] TypeNames = new string[] { "Existing", "Proposed", "Context", "Ground" };
    }
}
