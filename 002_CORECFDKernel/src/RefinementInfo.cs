/*
 * Holds how a region is refined: a mode, a minimum and a maximum refinement level, and two
 * distances. The distances are kept only in distance mode. RefinementGeometry keeps one of these
 * per region, and so does each copy made from it.
 */
using System;

namespace CORE.CFD.Kernel
{
    [Serializable]
    public class RefinementInfo
    {
        private Utilities.RefinementMode _mode;

        private int _minRefinementLevel;

        private int _maxRefinementLevel;

        private double _distanceMinLevel;

        private double _distanceMaxLevel;

        public Utilities.RefinementMode Mode
        {
            get { return _mode; }
            set { _mode = value; }
        }

        public int MinRefinementLevel
        {
            get { return _minRefinementLevel; }
            set { _minRefinementLevel = value; }
        }

        public int MaxRefinementLevel
        {
            get { return _maxRefinementLevel; }
            set { _maxRefinementLevel = value; }
        }

        public double DistanceForMinLevel
        {
            get { return _distanceMinLevel; }
            set { _distanceMinLevel = value; }
        }

        public double DistanceForMaxLevel
        {
            get { return _distanceMaxLevel; }
            set { _distanceMaxLevel = value; }
        }
        public RefinementInfo(Utilities.RefinementMode refinementMode, int minRefinementLevel, int maxRefinementLevel, double distanceMinLevel = 0, double distanceMaxLevel = 0)
        {
            _mode = refinementMode;
            _minRefinementLevel = minRefinementLevel;
            _maxRefinementLevel = maxRefinementLevel;
            // Outside distance mode, both distances stay 0 whatever values are passed.
            if (refinementMode == Utilities.RefinementMode.distance)
            {
                _distanceMinLevel = distanceMinLevel;
                _distanceMaxLevel = distanceMaxLevel;
            }
        }
    }
}
