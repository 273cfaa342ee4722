/*
 * Records a geometry by name and id, together with the name and id of the project it was created
 * from, which are copied at construction. ToString shows it as "project - geometry".
 */
using System;

namespace CORE.CFD.Simscale.SimScale_Project
{
  [Serializable]
  public class SimScaleSimulationGeometry
  {
    private string name;
    private Guid? id;
    private string projectName;
    private string projectId;

    public string Name { get { return this.name; } }
    public Guid? Id { get { return this.id; } }
    public string ProjectName { get { return this.projectName; } }
    public string ProjectId { get { return this.projectId; } }

    public SimScaleSimulationGeometry(string Name, Guid? Id, SimScaleProject Project)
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
