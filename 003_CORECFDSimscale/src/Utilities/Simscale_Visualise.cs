using CORE.CFD.Kernel.EnsightGold;

namespace CORE.CFD.Simscale.Utilities
{
    public class Simscale_Visualise
    {
        public static bool VisualiseCase(string file, string folder)
        {
            bool returnbool = true;
            string overallerrormessage = "";

            EnsightGoldCase VisualiseCase = new EnsightGoldCase(file, folder);
            VisualiseCase.ReadCase(out overallerrormessage);

            // Always returns true; the error text filled in by ReadCase is not passed back to the
            // caller.
            return returnbool;
        }


    }
}
