/*
 * Holds the location of a case's results and their format, which defaults to OpenFOAM. The path is
 * stored as given, and a private check only tests whether a file exists there.
 */
using System;
using System.IO;

namespace CORE.CFD.Kernel
{
    /// <summary>
    /// Holds the path and the result type of a case's results
    /// </summary>
    [Serializable]
    public class CaseResults
    {
        private string casePath;
        private Utilities.CaseResultType resultType = Utilities.CaseResultType.OpenFOAM;

        public Utilities.CaseResultType ResultType { get => resultType; set => resultType = value; }
        public string CasePath
        {
            get
            {
                return casePath;
            }

            set
            {
                casePath = value;
            }
        }

        public CaseResults(string path)
        {
            casePath = path;
        }
        /// <summary>
        /// Returns false for a null path or one with no file behind it, else true; the file is
        /// never opened.
        /// </summary>
        private bool ReadCase()
        {
            bool result = true;
            if (casePath == null || !File.Exists(casePath))
            {
                result = false;
                return result;
            }
            
            return result;
        }
    }
}
