/*
 * Describes one mesh refinement region: its kind, its refinement parameters and the shape data
 * that kind needs. The main constructor reads the kind and stores only the fields that kind uses.
 * Box, GeometryBoundingBox and LevelAboveGround regions get a Box built from a centre point,
 * height, width and the length split in two. Cylinder and Sphere regions keep a cloned centre and
 * a radius, and SurfaceMesh regions keep a mesh reference. Id and Name are restored from JSON
 * through the private constructor, and are otherwise changed only by SetName.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CORE.Library.Geometries;

namespace CORE.CFD.Kernel
{
    [Serializable]
    public class RefinementGeometry
    {
        /// <summary>
        /// -1 marks a region that SetName has not yet numbered.
        /// </summary>
        private int _id = -1;

        [Newtonsoft.Json.JsonProperty]
        public int Id
        {
            get { return _id; }
            private set { _id = value; }
        }

        /// <summary>
        /// The "-1" suffix is the text SetName replaces with the id.
        /// </summary>
        private string _name = "RefinementGeometry-1";

        [Newtonsoft.Json.JsonProperty]
        public string Name
        {
            get { return _name; }
            private set { _name = value; }
        }
        
        private Utilities.RefinementGeometryType _type;

        public Utilities.RefinementGeometryType Type
        {
            get { return _type; }
            set { _type = value; }
        }


        private double _width;

        public double Width
        {
            get { return _width; }
            set { _width = value; }
        }

        private double _length;

        public double Length
        {
            get { return _length; }
            set { _length = value; }
        }

        private double _height;

        public double Height
        {
            get { return _height; }
            set { _height = value; }
        }

        private double _radius;

        public double Radius
        {
            get { return _radius; }
            set { _radius = value; }
        }


        private List<string> _includeGeometry = new List<string>();
        /// <summary>
        /// The setter copies the given items into a new list, so later changes to the caller's list
        /// do not reach this object. The getter returns the live list. Passing null to the setter
        /// throws from AddRange.
        /// </summary>
        public List<string> GeometryToInclude
        {
            get => _includeGeometry;
            set
            {
                _includeGeometry = new List<string>();
                _includeGeometry.AddRange(value);
            }
        }

        private RefinementInfo _refinementInfo;

        public RefinementInfo RefinementInfo
        {
            get { return _refinementInfo; }
            set { _refinementInfo = value; }
        }

        private CORE.Library.Geometries.Vertex _centrePoint;

        public CORE.Library.Geometries.Vertex CentrePoint
        {
            get { return _centrePoint; }
            set { _centrePoint = value; }
        }

        private CORE.Library.Geometries.Mesh _surfaceMesh;
        public Mesh SurfaceMesh
        {
            get { return _surfaceMesh; }
            set { _surfaceMesh = value; }
        }

        private Box _box;

        public Box Box
        {
            get { return _box; }
            set { _box = value; }
        }


        /// <summary>
        /// For the case JSON, which then sets the members.
        /// </summary>
        [Newtonsoft.Json.JsonConstructor]
        private RefinementGeometry()
        {
        }

        /// <summary>
        /// Refinement Box constructor
        /// </summary>
        /// <param name="geometryType">Geometry type of the refinement</param>
        /// <param name="refinementInfo">the refinement parameters for the box</param>
        /// <param name="height">height of the refinement box from the base point</param>
        /// <param name="width">width of the refinement box(along X axis if lenth=0)</param>
        /// <param name="length">length of the refinement box(along y axis)</param>
        /// <param name="radius">radius of the refinement cylindrical geometry</param>
        /// <param name="centrePoint">vertex providing the central point</param>
        /// <param name="geometryToInclude"></param>
        public RefinementGeometry(Utilities.RefinementGeometryType geometryType, RefinementInfo refinementInfo, double height = 0, double width = 0, double length = 0,
            double radius = 0, CORE.Library.Geometries.Vertex centrePoint = null, CORE.Library.Geometries.Mesh surfaceMesh = null, List<string> geometryToInclude = null)
        {
            _type = geometryType;
            _refinementInfo = refinementInfo;
            // The centre is stored as the caller's own reference, not a clone. The Box gets the
            // length as two equal halves; for example, length 10 passes 5 and 5.
            if (geometryType == Utilities.RefinementGeometryType.Box)
            {
                _centrePoint = centrePoint;
                _width = width;
                _length = length;
                _height = height;
                //cretate a box;
                _box = new Box(centrePoint, height, width, length / 2, length / 2);
            }
            else if (geometryType == Utilities.RefinementGeometryType.GeometryBoundingBox)
            {
                // A null centre is replaced only for building the Box. _centrePoint is not set in
                // this branch, so CentrePoint stays null.
                if (centrePoint == null) centrePoint = new Vertex();
                _width = width;
                _length = length;
                _height = height;
                _box = new Box(centrePoint, height, width, length / 2, length / 2);
                if (geometryToInclude != null && geometryToInclude.Count > 0)
                {
                    // The caller's list is kept by reference here, unlike the property setter,
                    // which copies. A null or empty argument leaves the default empty list.
                    _includeGeometry = geometryToInclude;
                }
            }
            else if (geometryType == Utilities.RefinementGeometryType.LevelAboveGround)
            {
                // Only the height is stored. Width and length reach the Box alone, so the Width
                // and Length properties stay 0 for this kind.
                if (centrePoint == null) centrePoint = new Vertex();
                _height = height;
                _box = new Box(centrePoint, height, width, length / 2, length / 2);
            }
            else if (geometryType == Utilities.RefinementGeometryType.Cylinder)
            {
                // CloneVertex is called on centrePoint, so Cylinder and Sphere regions need a
                // non-null centre.
                _centrePoint = centrePoint.CloneVertex();
                _height = height;
                _radius = radius;
            }
            else if (geometryType == Utilities.RefinementGeometryType.Sphere)
            {
                _centrePoint = centrePoint.CloneVertex();
                _radius = radius;
            }
            else if (geometryType == Utilities.RefinementGeometryType.SurfaceMesh)
            {
                // No Box and no centre are made for a surface mesh, so Box and CentrePoint stay
                // null.
                if (surfaceMesh != null) _surfaceMesh = surfaceMesh;
            }
        }

        /// <summary>
        /// Copy constructor. The refinement info, centre point, surface mesh and include list are
        /// shared with the source, and only the box is rebuilt. Cylinder, Sphere and SurfaceMesh
        /// regions have no box, and their copies have none either.
        /// </summary>
        public RefinementGeometry(RefinementGeometry refGeo)
        {
            _id = refGeo.Id;
            _name = refGeo.Name;
            _type = refGeo.Type;
            _width = refGeo.Width;
            _length = refGeo.Length;
            _height = refGeo.Height;
            _radius = refGeo.Radius;
            _refinementInfo = refGeo.RefinementInfo;

            _centrePoint = refGeo.CentrePoint;
            if (refGeo.SurfaceMesh != null) _surfaceMesh = refGeo.SurfaceMesh;
            if (refGeo.Box != null) _box = new Box(refGeo.Box);
            // When the source list is empty, the copy keeps its own new empty list instead of
            // sharing the source's list.
            if (refGeo.GeometryToInclude != null && refGeo.GeometryToInclude.Count > 0)
            {
                _includeGeometry = refGeo.GeometryToInclude;
            }
        }

        public bool SetName(int id)
        {
            _id = id;
            // Replace swaps the "-1" text for the id digits, so id 3 turns "RefinementGeometry-1"
            // into "RefinementGeometry3". After that the name no longer holds "-1", so a later
            // call changes only the id.
            _name = _name.Replace("-1", id.ToString());
            return true;
        }
    }
}
