/*
 * Holds the settings for one vegetation type: name, vegetation type, summer and winter leaf area
 * density, edge thickness, colours and mesh size. Tree type, height and drag are extra values set
 * only by the longer constructor. That constructor chains to the shorter one and is the one JSON
 * uses. Type and VegType have no setters, so only the constructors set them.
 */
using System;
using System.Drawing;

namespace CORE.CFD.Kernel
{
    [Serializable]
    public class VegetationAttributes
    {
        private string _name;
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        private string _type;
        /// <summary>
        /// Read-only with no setter; the case JSON restores it through the constructor marked for
        /// JSON.
        /// </summary>
        public string Type { get => _type; }

        private string _vegtype;
        /// <summary>
        /// VegType has no setter; only the constructor parameter sets it.
        /// </summary>
        public string VegType { get => _vegtype; }

        private double _summerLAD;
        public double SummerLAD
        {
            get { return _summerLAD; }
            set { _summerLAD = value; }
        }

        private double _winterLAD;
        public double WinterLAD
        {
            get { return _winterLAD; }
            set { _winterLAD = value; }
        }

        /// <summary>
        /// EdgeThickness is an int, unlike the other size values, which are doubles.
        /// </summary>
        private int _edgeThickness;
        public int EdgeThickness
        {
            get { return _edgeThickness; }
            set { _edgeThickness = value; }
        }

        private Color _surfaceColour;
        public Color SurfaceColour
        {
            get { return _surfaceColour; }
            set { _surfaceColour = value; }
        }

        private Color _edgeColour;
        public Color EdgeColour
        {
            get { return _edgeColour; }
            set { _edgeColour = value; }
        }

        private double _meshSize;
        public double MeshSize
        {
            get { return _meshSize; }
            set { _meshSize = value; }
        }

        private string _treeType;
        public string TreeType
        {
            get { return _treeType; }
            set { _treeType = value; }
        }
        private double _height;
        public double TreeHeight
        {
            get { return _height; }
            set { _height = value; }
        }

        private double _drag;
        public double DragCoefficient
        {
            get { return _drag; }
            set { _drag = value; }
        }

        /// <summary>
        /// For ParkingAreaVegetation and BuildingVegetation
        /// </summary>
        /// <param name="summerLAD"></param>
        /// <param name="winterLAD"></param>
        /// <param name="edgeThickness"></param>
        /// <param name="surfaceColour"></param>
        /// <param name="edgeColour"></param> 
        /// <param name="meshSize"></param>
        public VegetationAttributes(string name, string vegType, double summerLAD, double winterLAD, int edgeThickness,
            Color surfaceColour, Color edgeColour, double meshSize)
        {
            _name = name;
            // Every constructor fixes Type to "Vegetation"; the name argument does not change it.
            _type = "Vegetation";
            _vegtype = vegType;
            _summerLAD = summerLAD;
            _winterLAD = winterLAD;
            _edgeThickness = edgeThickness;
            _surfaceColour = surfaceColour;
            _edgeColour = edgeColour;
            // With this constructor, TreeType stays null, and TreeHeight and DragCoefficient stay
            // 0.
            _meshSize = meshSize;
        }

        /// <summary>
        /// For SingleTreeVegetation
        /// </summary>
        /// <param name="summerLAD"></param>
        /// <param name="winterLAD"></param>
        /// <param name="treeType"></param>
        /// <param name="height"></param>
        /// <param name="drag"></param>
        /// <param name="edgeThickness"></param>
        /// <param name="surfaceColour"></param>
        /// <param name="edgeColour"></param>
        /// <param name="meshSize"></param>
        [Newtonsoft.Json.JsonConstructor]
        public VegetationAttributes(string name, string vegType, double summerLAD, double winterLAD, string treeType,
                double height, double drag, int edgeThickness, Color surfaceColour, Color edgeColour, double meshSize)
                    : this(name, vegType, summerLAD, winterLAD, edgeThickness, surfaceColour, edgeColour, meshSize)
        {
            // These three are set after the chained constructor has already set the shared values.
            _treeType = treeType;
            _height = height;
            _drag = drag;
        }
    }
}
