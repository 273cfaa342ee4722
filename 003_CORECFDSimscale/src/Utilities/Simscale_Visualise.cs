/*
 * Reads an EnSight Gold case from the given file and folder and reports only whether the read
 * succeeded; the error text from ReadCase is not passed back to the caller.
 */
using CORE.CFD.Kernel.EnsightGold;

namespace CORE.CFD.Simscale.Utilities
{
    public class Simscale_Visualise
    {
        public static bool VisualiseCase(string file, string folder)
        {
            bool returnbool = true;
            string overallerrormessage = "";

            EnsightGoldCase ensightCase = new EnsightGoldCase(file, folder);
            returnbool = ensightCase.ReadCase(out overallerrormessage);

            return returnbool;
        }


    }
}
