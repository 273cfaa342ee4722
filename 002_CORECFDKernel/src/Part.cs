namespace CORE.CFD.Kernel
{
    using System;

    /// <summary>
    /// Part Type is used to automatically assign Cell Type and Part Owners in the .msh files generated.
    /// This class is also used by the UI to add, remove or choose Parts
    /// </summary>
    [Serializable]
    public class Part
    {
        // Defining the Part Number
        int nr = -1;
        /// <summary>
        /// Access method for Part Number
        /// Part Numbers 0 - 8 are default Parts, so New Part numbers
        /// will begin at 9
        /// </summary>
        public int PartNumber
        {
            get
            {
                // The value is -1 until it is assigned. No range is enforced, so the 0-8 default
                // numbering rests with the callers.
                return nr;
            }
            set
            {
                nr = value;
            }
        }

        // Defining the Part Name
        string description = "";
        /// <summary>
        /// Access method for Part Description - Equivalent to Part Name
        /// </summary>
        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
            }
        }

        /// <summary>
        /// Default constructor for Part Type
        /// </summary>
        public Part()
        {
        }

        /// <summary>
        /// Constructor for Part Type
        /// </summary>
        /// <param name="PartNumber">Defined Part Number</param>
        /// <param name="Description">Part Description - i.e. INNER_FLOW</param>
        public Part(int PartNumber, string Description)
            : this()
        {
            // The fields are written directly, so any logic added to the property setters is
            // bypassed here.
            this.nr = PartNumber;
            this.description = Description;
        }

        /// <summary>
        /// OVerrrides the ToString Method
        /// </summary>
        /// <returns>description (string)</returns>
        public override string ToString()
        {
            // List controls that show Part objects display this text, so an empty description
            // shows as a blank entry.
            return this.description;
        }
    }
}
