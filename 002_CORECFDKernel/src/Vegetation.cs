/*
 * Holds a vegetation region: its attributes, its meshes, a merged mesh, a merged top surface and
 * its edge curves. The mesh members and the edges are marked to be left out of JSON, so only
 * Attributes is written to it.
 */
using CORE.Library.Geometries;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace CORE.CFD.Kernel
{
    [Serializable]
    public class Vegetation
    {
        private VegetationAttributes _vegetationAttributes;
        public VegetationAttributes Attributes
        {
            get { return _vegetationAttributes; }
            set { _vegetationAttributes = value; }
        }

        private List<Mesh> _meshes;
        [JsonIgnore]
        public List<Mesh> Meshes
        {
            get { return _meshes; }
        }
        private Mesh _mergedMesh;

        [JsonIgnore]
        public Mesh MergedMesh
        {
            get { return _mergedMesh; }
        }
        private Mesh _topSurface;
        [JsonIgnore]
        public Mesh TopSurfaceMesh
        {
            get { return _topSurface; }
        }

        private List<Polyline> _edgeCurves;
        [JsonIgnore]
        public List<Polyline> Edges
        {
            get { return _edgeCurves; }
            // The setter copies the items into a new list. The constructor, by contrast, keeps the
            // caller's list.
            set { _edgeCurves = new List<Polyline>(); _edgeCurves.AddRange(value); }
        }

        public Vegetation(VegetationAttributes vegAttributes, List<Mesh> meshes, List<Polyline> edgeCurves, List<Mesh> topSurfaces, Mesh mergedMesh, Mesh mergedTopSurface)
        {
            _vegetationAttributes = vegAttributes;
            _meshes = new List<Mesh>();
            // This assignment replaces the list made on the line above, so _meshes is the caller's
            // own list. The same happens to _edgeCurves below.
            _meshes = meshes;
            _mergedMesh = mergedMesh;
            _topSurface = mergedTopSurface;
            _edgeCurves = new List<Polyline>();
            _edgeCurves = edgeCurves;
        }

        /// <summary>
        /// Leaves every member null.
        /// </summary>
        public Vegetation()
        {
        }

    }

}
