using System;
using System.Collections.Generic;
using System.Linq;

namespace CORE.CFD.Kernel
{
    /// <summary>
    /// Settings that drive domain sizing. WindDirections also decides how many tunnels and
    /// refinement sets are built.
    /// </summary>
    [System.Serializable]
    public class DomainABLSettings
    {

        #region variables
        private double _heightMultiplier;
        private double _blockageRatio;

        private double _minRadius;
        private string _exiProp;

        private Utilities.Resolution _resolution;
        private double _cellSize;
        private bool _isSummerVegetation;

        private List<WindDirection> _windDirs;

        /// <summary>
        /// Tuple keys compare by value, so equal bounds map to the same bucket.
        /// </summary>
        private Dictionary<Tuple<double, double>, List<double>> windspeedBuckets
            = new Dictionary<Tuple<double, double>, List<double>>();

        private double regionOfInterest;
        private double relativeHeight;
        #endregion

        #region properties

        /// <summary>
        /// Factor by which domain is more extended in height compared to effective length.
        /// </summary>
        public double HeightMultiplier
        {
            get { return _heightMultiplier; }
            set { _heightMultiplier = value; }
        }

        public double RegionOfInterest
        {
            get { return regionOfInterest; }
            set { regionOfInterest = value; }
        }
        public double RelativeHeight
        {
            get { return relativeHeight; }
            set { relativeHeight = value; }
        }

        /// <summary>
        /// Ratio of building frontal area vs the cross sectional area of the domain.
        /// </summary>
        public double BlockageRatio
        {
            get { return _blockageRatio; }
            set { _blockageRatio = value; }
        }
        /// <summary>
        /// Minimum distance to search from the building centroid to look around for proximity between buildings.
        /// </summary>
        public double MinimumSearchRadius
        {
            get { return _minRadius; }
            set { _minRadius = value; }
        }

        /// <summary>
        /// Exclusion Prop.
        /// </summary>
        public string ExiProp
        {
            get { return _exiProp; }
            set { _exiProp = value; }
        }

        /// <summary>
        /// Tet equivalent element size of the domain - 40m for Coarse, 30m for Medium, 25m for Fine.
        /// Will be used by solver for building meshes at the backend.
        /// </summary>
        public Utilities.Resolution Resolution
        {
            get { return _resolution; }
            set { _resolution = value; }
        }

        public double CellSize
        {
            get { return _cellSize; }
            set { _cellSize = value; }
        }

        /// <summary>
        /// Not Being Used Currently.
        /// </summary>
        public bool IsSummerVegetation
        {
            get { return _isSummerVegetation; }
            set { _isSummerVegetation = value; }
        }

        public List<WindDirection> WindDirections
        {
            get { return _windDirs; }
            set 
            { 
                // The incoming list is copied, so later changes to the caller's list do not alter
                // the wind directions.
                _windDirs = new List<WindDirection>();
                _windDirs.AddRange(value);
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public Dictionary<Tuple<double, double>, List<double>> WindSpeedBuckets
        {
            get { return windspeedBuckets; }
            set { windspeedBuckets = value; }
        }

        /// <summary>
        /// The buckets as the case JSON holds them: a tuple key has no text form that reads back as
        /// a dictionary key, so they are written as key-value pairs.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("WindSpeedBuckets")]
        private KeyValuePair<Tuple<double, double>, List<double>>[] WindSpeedBucketPairs
        {
            get { return windspeedBuckets.ToArray(); }
            set { windspeedBuckets = value.ToDictionary(p => p.Key, p => p.Value); }
        }
        #endregion


        #region Constructors
        public DomainABLSettings()
        {

        }

        public DomainABLSettings(string exiProp, Utilities.Resolution resolution, bool isSummerVegetation, 
            double heightMultiplier, double blockageRatio, double minRadius, List<WindDirection> windDirections)
        {
            _exiProp = exiProp;
            _resolution = resolution;
            // Fine and any other resolution keep 25, Coarse uses 40 and Medium uses 30.
            _cellSize = 25;
            if (resolution == Utilities.Resolution.Low)
            {
                _cellSize = 40;
            }
            if (resolution == Utilities.Resolution.Medium)
            {
                _cellSize = 30;
            }

            _isSummerVegetation = isSummerVegetation;
            _heightMultiplier = heightMultiplier;
            _blockageRatio = blockageRatio;
            _minRadius = minRadius;

            // The region of interest starts equal to the search radius, and the relative height
            // defaults to 1.5.
            regionOfInterest = minRadius;
            relativeHeight = 1.5;
            _windDirs = new List<WindDirection>();
            _windDirs.AddRange(windDirections);
        }
        #endregion
    }
}
