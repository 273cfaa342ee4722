using System;
using System.Collections.Generic;
using System.Linq;
using CORE.Library.Geometries;
using CORE.Library.Units;
using g3;

namespace CORE.CFD.Kernel
{
    /// <summary>
    /// The ComfortGroup class, the group that names the camera
    /// </summary>
    [Serializable]
    public class ComfortGroup
    {
        private string _name;

        /// <summary>
        /// The name of the ComfortGroup
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Constructor for creating a comfort group, only requires a name
        /// </summary>
        /// <param name="name"></param>
        public ComfortGroup(string name)
        {
            _name = name;
        }
    }

    /// <summary>
    /// The class that holds the final comfort height readings and the intermediate velocities
    /// from the standard camera positions / velocities. The directory has a Vertex of the final comfort height which corresponds to the final
    /// velocity and a double then is an aggregated Velocity column which is the velocities in a string format at the corresponding
    /// standard comfort heights. So if the final comfort height is '2.0' - the velocities column string might be "0.0","0.1".
    /// Meaning there's 0.0 velocity a 0.0 height and 0.1 velocity at 1.8 standard comfort height (height is defined further with the comfort constructor)
    /// </summary>
    [Serializable]
    public class ComfortResultsAggregated
    {
        private List<Dictionary<Vertex,double[]>> _velocities = new List<Dictionary<Vertex,double[]>>();
        private List<string> _names = new List<string>();

        /// <summary>
        /// Get / Set Aggregated comfort results directory, the Key is the final comfort height (for velocity report) and the Value is a string that is "," separated of velocities at different aggregated standard comfort heights
        /// </summary>
        public List<Dictionary<Vertex, double[]>> Velocities
        {
            get { return _velocities; }
            set { _velocities = value; }
        }


        /// <summary>
        /// Get / Set the comfort camera Names (a list of names separated by a ",", i.e. find which position in the List "Walks" are)
        /// </summary>
        public List<string> ComfortNames
        {
            get { return _names; }
            set { _names = value; }
        }

        /// <summary>
        /// Constructor for creating a ComfortResultsAggregated object, which holds the velocities through the comfort boxes and attaches the velocities later to the graphs
        /// </summary>
        public ComfortResultsAggregated() { }

        /// <summary>
        /// Constructor for creating a ComfortResultsAggregated object, which holds the velocities through the comfort boxes and attaches the velocities later to the graphs
        /// checks that the velocities directory size is the same as the comfort camera names size
        /// </summary>
        /// <param name="velocities">The velocities dictionary</param>
        /// <param name="names">The comfort camera names used in the cases</param>
        public ComfortResultsAggregated(List<Dictionary<Vertex, double[]>> velocities, List<string> names)
        {
            // The lists match by index, so the velocity list and the names list must be the same
            // length; otherwise this throws.
            if(velocities.Count == names.Count)
            {
                _velocities = velocities;
                _names = names;
                return;
            }
            throw new Exception("Number of velocity directories doesn't match the number of Names for the comfort Planes!");
        }
    }
}
