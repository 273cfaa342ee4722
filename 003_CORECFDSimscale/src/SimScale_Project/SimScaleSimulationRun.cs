/*
 * Represents one run of a simulation setup, copying the setup's name and id and the project name
 * and id that the setup itself carries. A result built from a run takes these values from it in
 * turn, so each level passes its ancestry down.
 */
using System;
using CORE.CFD.Simscale.Utilities;
using SimScale.Sdk.Api;
using SimScale.Sdk.Client;

namespace CORE.CFD.Simscale.SimScale_Project
{
  [Serializable]
  public class SimScaleSimulationRun
  {
    private string name;
    private Guid? id;
    private string setupName;
    private Guid? setupId;
    private string projectName;
    private string projectId;

    public string Name { get { return this.name; } }
    public Guid? Id { get { return this.id; } }
    public string SetupName { get { return this.setupName; } }
    public Guid? SetupId { get { return this.setupId; } }
    public string ProjectName { get { return this.projectName; } }
    public string ProjectId { get { return this.projectId; } }

    public SimScaleSimulationRun(string Name, Guid? Id, SimScaleSimulationSetup Setup)
    {
      this.name = Name;
      this.id = Id;
      this.setupName = Setup.Name;
      this.setupId = Setup.Id;
      this.projectId = Setup.ProjectId;
      this.projectName = Setup.ProjectName;
    }

    public override string ToString()
    {
      return setupName + " - " + name;
    }
  }
}
