/*
 * Splits a triangle mesh into colour bands from one scalar value per vertex, returning one
 * coloured mesh per legend band that received faces. Each face is given to the first band whose
 * half-open value range holds all three of its vertex values. Every band mesh shares the full
 * vertex and normal lists of the input, so face indices carry over unchanged. Band meshes are
 * converted to g3 meshes to receive a colour, then converted back.
 */
using CORE.Library.Geometries;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using g3;

namespace CORE.CFD.Kernel.Meshing
{
    public class Meshing
    {

        public static List<Library.Geometries.Mesh> Contour(Library.Geometries.Mesh mesh, List<double> vertexValues,
            List<System.Drawing.Color> legendColours, List<double> legendValues)
        {
            List<Library.Geometries.Mesh> contoured = new List<Library.Geometries.Mesh>();
            //Check
            if (legendColours.Count != legendValues.Count + 1) {
                throw new Exception("Ensure that the length of legend Values is always 1 less then the number of Colours!");
            }
            Color[] legcolours = legendColours.ToArray();
            double[] legValues = legendValues.ToArray();

            //Initialise Meshes
            CORE.Library.Geometries.Mesh[] meshes = new CORE.Library.Geometries.Mesh[legcolours.Length];
            // Copying every vertex and normal into each band keeps the face indices valid. Normals
            // must have at least as many entries as Vertices.
            for (int i = 0; i < meshes.Length; i++)
            {
                meshes[i] = new Library.Geometries.Mesh();
                for (int j = 0; j < mesh.Vertices.Count; j++) {
                    meshes[i].AddVertex(mesh.Vertices[j]);
                    meshes[i].AddNormal(mesh.Normals[j]);
                }
            }

            //Do contouring
            List<MeshFace> faces = mesh.Faces;
            List<Vertex> vertices = mesh.Vertices;
            for (int i = 0; i < faces.Count; i++)
            {
                double min=double.MaxValue;
                double max= double.MinValue;
                // Band 0 has no lower bound and the last band has no upper bound. minrange carries
                // over between iterations until it is reassigned at j > 0.
                double minrange = double.MinValue;
                double maxrange = double.MaxValue;

                MeshFace f = faces[i];
                int a = f.A;
                int b = f.B;
                int c = f.C;
                Vertex v1 = vertices[a];
                Vertex v2 = vertices[b];
                Vertex v3 = vertices[c];

                // vertexValues is indexed by vertex index, so it must cover every index that any
                // face uses.
                double v1Value = vertexValues[a];
                double v2Value = vertexValues[b];
                double v3Value = vertexValues[c];
                if (v1Value<min) {
                    min = v1Value;
                }
                if (v2Value < min)
                {
                    min = v2Value;
                }
                if (v3Value < min)
                {
                    min = v3Value;
                }


                if (v1Value > max)
                {
                    max = v1Value;
                }
                if (v2Value > max)
                {
                    max = v2Value;
                }
                if (v3Value > max)
                {
                    max = v3Value;
                }

                bool added = false;
                for (int j = 0; j < legcolours.Length; j++)
                {
                    // Band j spans [legValues[j-1], legValues[j]). With legend values {10, 20},
                    // band 1 is [10, 20).
                    if (j>0) {
                        minrange = legValues[j - 1];
                    }
                    if (j<legcolours.Length-1) {
                        maxrange = legValues[j];
                    } else if (j == legcolours.Length - 1) {
                        maxrange = double.MaxValue;
                    }
                    // The face must lie entirely inside the band. With legend values {10, 20},
                    // values 12, 15 and 18 pass at j = 1. Values 5, 12 and 15 match no band.
                    if(min>=minrange && max<maxrange)
                    {
                        meshes[j].AddFace(f);
                        added = true;
                        break;
                    }
                }

                if (added==false)
                {
                    // Each edge pairs two of the face's vertices with their values. For every
                    // legend boundary, an interpolated value is then looked up on all three edges.
                    Edge e1 = new Edge(v1, v2, v1Value, v2Value);
                    Edge e2 = new Edge(v2, v3, v2Value, v3Value);
                    Edge e3 = new Edge(v3, v1, v3Value, v1Value);

                    double[] e1newVertex = new double[legValues.Length];
                    double[] e2newVertex = new double[legValues.Length];
                    double[] e3newVertex = new double[legValues.Length];

                    for (int j = 0; j < legValues.Length; j++)
                    {
                        e1newVertex[j] = e1.Interval.GetInterpolatedValue(legValues[j]);
                        e2newVertex[j] = e2.Interval.GetInterpolatedValue(legValues[j]);
                        e3newVertex[j] = e3.Interval.GetInterpolatedValue(legValues[j]);
                    }
                    
                }


            }
            //Colour and convert meshes
            for (int i = 0; i < meshes.Length; i++)
            {
                DMesh3 bandMesh = Utilities.ToDMesh(meshes[i]);
                // The colour's R, G and B bytes are passed unscaled, so each component lies in 0
                // to 255.
                bandMesh.EnableVertexColors(new Vector3f(legcolours[i].R, legcolours[i].G, legcolours[i].B));
                // Bands with no faces are left out. This means a result's position can differ from
                // its colour's index.
                if (bandMesh.TriangleCount > 0)
                {
                    contoured.Add(Utilities.ToCoreMesh(bandMesh));
                }

            }

            return contoured;
        }





    }
}
