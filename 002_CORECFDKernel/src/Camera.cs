using System;
using System.Collections.Generic;
using CORE.Library.Geometries;

namespace CORE.CFD.Kernel
{
    /// <summary>
    /// The Camera class. Name it thus "Name" String. Camera location is a Vertex. Direction is a vector
    /// That makes up the view. Camera's lensLength is a double for how long it's value to use.
    /// </summary>
    [Serializable]
    public class Camera
    {
        private Vertex _location;
        private Vector _direction;
        private double _lensLength;
        private string _viewName = "";
        private List<ComfortGroup> _groups = new List<ComfortGroup>();
        private bool _isComfort;
        private bool _isValid;

        /// <summary>
        /// The location / origin of the camera
        /// </summary>
        public Vertex Location
        {
            get { return _location; }
        }

        /// <summary>
        /// The direction the camera is orientated in / looking at
        /// </summary>
        public Vector Direction
        {
            get { return _direction; }
        }

        /// <summary>
        /// The camera lens length represents how much area the camera can see / how far out their vision goes
        /// </summary>
        public double LensLength
        {
            get { return _lensLength; }
        }

        /// <summary>
        /// The name of the camera (can be a null value)
        /// </summary>
        public string ViewName
        {
            get { return _viewName; }
        }

        /// <summary>
        /// The comfort groups of this camera (can be a null value)
        /// </summary>
        public List<ComfortGroup> ComfortGroups
        {
            get { return _groups; }
        }

        /// <summary>
        /// Whether this camera is a comfort camera, i.e. if it's using comfort groups, like Walk, Stand and Sit grouped into one camera for differing comfort heights
        /// </summary>
        public bool IsComfortCamera
        {
            get { return _isComfort; }
        }

        /// <summary>
        /// Whether or not this camera is valid
        /// </summary>
        public bool IsValid
        {
            get { return _isValid; }
        }

        /// <summary>
        /// Default constructor without specifying a camera
        /// </summary>
        public Camera()
        {
        }

        /// <summary>
        /// To String method for Camera, includes the top string "Camera" then 
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            string name = "";
            if (ViewName != null && ViewName != "")
            {
                name = "Camera " + ViewName + " " + Location + " " + Direction + " " + LensLength;
            }else
            {
                name = "Camera " + Location + " " + Direction + " " + LensLength;
            }
            return name;
        }

        /// <summary>
        /// A constructor for cameras. You can set the location and direction, which is all that is needed, with a set lensLength value
        ///  The names are for making named cameras samples, where you can look at multiple points etc. and name the cameras.
        /// The comfort groups are for using comfort as a sample type and specifying the location of interest within the CFD case.
        /// </summary>
        /// <param name="location"></param>
        /// <param name="direction"></param>
        /// <param name="lensLength"></param>
        /// <param name="viewName"></param>
        /// <param name="comfortGroups"></param>
        public Camera(Vertex location, Vector direction, double lensLength, string viewName = "", List<ComfortGroup> comfortGroups = null)
        {
            _direction = direction;
            _location = location;
            _lensLength = lensLength;
            // The name and groups are kept only when both are given; a name passed without groups
            // is dropped, and ViewName stays empty.
            if(viewName != "" && comfortGroups != null)
            {
                _isComfort = true;
                _viewName = viewName;
                _groups = new List<ComfortGroup>();
                _groups = comfortGroups;
            }
            // Always valid once built through this constructor; the default constructor leaves it
            // invalid.
            _isValid = true;
        }

        /// <summary>
        /// Set the name of the view to make Active (either a Camera or Comfort)
        /// </summary>
        /// <param name="name">The name of the view, e.g. "Comfort" if you want only the Comfort value at exported at the end!"</param>
        public void SetViewName(string name) {
            _viewName = name;
        }
    }
}
