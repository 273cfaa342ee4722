/*
 * Groups the parts of a geometry with a list of description strings, and starts both lists empty.
 */
using System;
using System.Collections.Generic;

namespace CORE.CFD.Kernel
{
    [Serializable]
    public class UIGeometry
    {
        private List<Part> parts = new List<Part>();
        public List<Part> GeometryParts
        {
            get { return parts; }
            // The setter stores the given list by reference, so null can be assigned.
            set { parts = value; }
        }

        private List<string> description = new List<string>();
        public List<string> Description
        {
            get { return description; }
            set { description = value; }
        }
        public UIGeometry()
        {

        }
    }
}
