/*
 * Carries one input object: its attributes, whose type string sorts it into a group when the
 * domain is built, the separate meshes, a merged mesh and edge polylines. The meshes and edges are
 * left out of JSON.
 */
using System;
using System.Collections.Generic;
using CORE.Library.Geometries;
using Newtonsoft.Json;

namespace CORE.CFD.Kernel
{
    [System.Serializable]
    public class Geometry
    {
        private GeometryAttributes _geometryAttributes;

        private List<Mesh> _meshes;
        private Mesh _mergedMesh;
        private List<Polyline> _edgeCurves;

        public GeometryAttributes Attributes { get { return _geometryAttributes; } set { _geometryAttributes = value; } }
        [JsonIgnoreAttribute]
        public List<Mesh> Meshes { get { return _meshes; } }
        [JsonIgnoreAttribute]
        public Mesh MergedMesh { get { return _mergedMesh; } }
        [JsonIgnoreAttribute]
        public List<Polyline> Edges 
        { 
            get { return _edgeCurves; }
            // The setter copies the given polylines into a new list.
            set 
            { 
                _edgeCurves = new List<Polyline>();
                _edgeCurves.AddRange(value);
            }
        }

        public Geometry(GeometryAttributes geoAttributes, List<Mesh> meshes, List<Polyline> edgeCurves, Mesh mergedMesh)
        {

            _geometryAttributes = geoAttributes;
            _meshes = new List<Mesh>();
            // The list made on the line above is replaced by the caller's list itself, so the
            // caller's list is shared; the edges below work the same way.
            _meshes = meshes;
            _mergedMesh = mergedMesh;
            _edgeCurves = new List<Polyline>();
            _edgeCurves = edgeCurves;
        }

        public Geometry()
        {

        }
    }
}
