/*
 * Names two loading targets, projects central and project view, with fixed integers.
 */
namespace CORE.CFD.ViewModels
{
    public enum LoadingID
    {
        ProjectsCentral = 0,
        ProjectView = 1
    }
}
