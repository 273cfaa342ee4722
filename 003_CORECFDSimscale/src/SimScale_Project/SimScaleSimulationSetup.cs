/*
 * Represents a simulation setup within a project and keeps the project's id and name, copied when
 * it is built. Runs created from this setup read ProjectId and ProjectName from here, so these
 * values are what reach runs and their results.
 */
using System;
using CORE.CFD.Simscale.Utilities;
using SimScale.Sdk.Api;
using SimScale.Sdk.Client;

using CORE.CFD.Simscale.SimScale_Project;

namespace CORE.CFD.Simscale.SimScale_Project
{
  [Serializable]
  public class SimScaleSimulationSetup
  {
    private string name;
    private Guid? id;
    private string projectName;
    private string projectId;

    public string Name { get { return this.name; } }
    public Guid? Id { get { return this.id; } }
    public string ProjectName { get { return this.projectName; } }
    public string ProjectId { get { return this.projectId; } }

    public SimScaleSimulationSetup(string Name, Guid? Id, SimScaleProject Project)
    {
      this.name = Name;
      this.id = Id;
      projectId = Project.Id;
      projectName = Project.Name;
    }

    public override string ToString()
    {
      return projectName + " - " + name;
    }
  }
}
