/*
 * Describes one result field: its source file, time set, time range, name, type, description,
 * value range and units. ToString builds the display label from the name, the time set and the
 * type.
 */
using System;

namespace CORE.CFD.Kernel
{
    [Serializable]
    public class Variable
    {
        private string fileName = "";
        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        /// <summary>
        /// -1 means the variable has no time set, and ToString then leaves the time set out of the
        /// label.
        /// </summary>
        private int timeSet = -1;
        public int TimeSet
        {
            get { return timeSet; }
            set { timeSet = value; }
        }

        private int currentTime;
        public int CurrentTime
        {
            get { return currentTime; }
            set { currentTime = value; }
        }

        private int maxTime;
        public int MaxTime
        {
            get { return maxTime; }
            set { maxTime = value; }
        }

        private string name = "";
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        private string type = "";
        public string Type
        {
            get { return type; }
            set { type = value; }
        }

        private string description = "";
        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        private double min;
        public double Min
        {
            get { return min; }
            set { min = value; }
        }

        private double max;
        public double Max
        {
            get { return max; }
            set { max = value; }
        }

        private string units = "";
        public string Units
        {
            get { return units; }
            set { units = value; }
        }

        public Variable()
        {
        }

        public Variable(string name, string type, string units, string file)
        {
            fileName = file;
            this.name = name;
            this.type = type;
            this.units = units;
        }

        /// <summary>
        /// Runs the four-argument constructor first, then sets the time set.
        /// </summary>
        public Variable(string name, string type, string units, string file, int timeSet)
            : this(name, type, units, file)
        {
            this.timeSet = timeSet;
        }

        /// <summary>
        /// For example, Name "U", TimeSet 2 and Type "vector" give "U - 2 [vector]". With TimeSet
        /// -1 the result is "U [vector]".
        /// </summary>
        public override string ToString()
        {
            string text = Name;
            if (TimeSet != -1)
            {
                text = text + " - " + TimeSet.ToString();
            }
            text = text + " [" + Type + "]";
            return text;
        }
    }
}
