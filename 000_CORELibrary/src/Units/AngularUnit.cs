using System;

namespace CORE.Library.Units
{
    /// <summary>A named angle, its value in degrees.</summary>
    [Serializable]
    public class AngularUnit
    {
        public string Name { get; }
        public double Value { get; }

        public AngularUnit(string name, double value)
        {
            Name = name;
            Value = value;
        }
    }
}
