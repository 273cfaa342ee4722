using System;
using System.Collections.Generic;

namespace CORE.CFD.Kernel
{
    /// <summary>
    /// Class to simplify the management of sets and surfaces files post processing input files between the Geometry and Simulation Services handlers
    /// </summary>
    [Serializable]
    public class PostProcessingFiles
    {
        /// <summary>
        /// There is no setter, so callers can change the list's contents but cannot replace the
        /// list itself.
        /// </summary>
        public List<double> Directions { get { return _directions; } }
        public Dictionary<double, List<string>> StreamLineFiles { get { return _streamLineFiles; } set { _streamLineFiles = value; } }
        public Dictionary<double, List<string>> SetsFiles { get { return _setsFiles; } set { _setsFiles = value; } }
        public Dictionary<double, List<string>> SurfacesFiles { get { return _surfacesFiles; } set { _surfacesFiles = value; } }

        private List<double> _directions = new List<double>();
        private Dictionary<double, List<string>> _streamLineFiles = new Dictionary<double, List<string>>();
        private Dictionary<double, List<string>> _setsFiles = new Dictionary<double, List<string>>();
        private Dictionary<double, List<string>> _surfacesFiles = new Dictionary<double, List<string>>();

        public PostProcessingFiles() { _directions = new List<double>(); }

        /// <summary>
        /// Add post-processing files for a given direction
        /// </summary>
        /// <param name="direction"></param>
        /// <param name="setsFiles"></param>
        /// <param name="surfacesFiles"></param>
        /// <param name="streamLineFiles"></param>
        /// <returns></returns>
        public bool AddPostProcessingFiles(
            double direction,
            List<string> setsFiles = null,
            List<string> surfacesFiles = null,
            List<string> streamLineFiles = null
            )
        {
            // Check if directions list already has information to add to
            if (_directions == null || _directions.Count == 0)
            {
                // This also swaps an empty list for a new one. That is harmless, but any outside
                // reference to the old list stops seeing additions.
                _directions = new List<double>();
            }
            // The direction is appended before the dictionary inserts. If an insert below throws,
            // the direction is still listed, and any earlier dictionaries have already been
            // updated. Repeated directions are appended again.
            _directions.Add(direction);

            // Check if contains sets files
            if (setsFiles != null && setsFiles.Count > 0)
            {
                // Dictionary.Add throws ArgumentException when the direction key already exists.
                // Keys are doubles compared exactly, so 90.0 and 90.0000001 count as different
                // directions.
                _setsFiles.Add(direction, setsFiles);
            }

            // Check if contains surfaces files
            if (surfacesFiles != null && surfacesFiles.Count > 0)
            {
                // A null or empty list adds no key, so a direction can appear in Directions
                // without an entry in some of the dictionaries.
                _surfacesFiles.Add(direction, surfacesFiles);
            }

            // Check if contains streamline files
            if (streamLineFiles != null && streamLineFiles.Count > 0)
            {
                _streamLineFiles.Add(direction, streamLineFiles);
            }

            // This always returns true. Failures only show up as exceptions from the dictionary
            // inserts.
            return true;
        }
    }
}
