using CORE.MVVM.Template.ViewModels;

namespace CORE.CFD.ViewModels
{
  /// <summary>
  /// View model for the header.
  /// This view will just show the project name, number and description
  /// </summary>
  public class ProjectHeaderViewModel : BaseViewModel
  {
    /// <summary>
    /// Gets the name of the project.
    /// </summary>
    public string ProjectName
    {
      get
      {
        // Values are read from the shared main case on every get. This class raises no change
        // notification, so the view only shows what the case held when the binding read it.
        return IoC.Application.CFDMainCase.ProjectName;
      }
    }

    /// <summary>
    /// Gets the number of the project.
    /// </summary>
    public string ProjectNr
    {
      // Like ProjectName, this reads the shared case directly and is never refreshed by this view
      // model.
      get
      {
        return IoC.Application.CFDMainCase.ProjectNr;
      }
    }

    /// <summary>
    /// Gets the description of the project.
    /// </summary>
    public string Description
    {
      get
      {
        return IoC.Application.CFDMainCase.Description;
      }
    }
  }
}
