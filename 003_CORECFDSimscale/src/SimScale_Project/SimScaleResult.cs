/*
 * Describes one result of a simulation run: its category, quantity and wind direction, plus the
 * run, setup and project names and ids copied from the run it belongs to. URL and DownloadPath are
 * the only settable members and are filled after construction, recording where the result is
 * fetched from and where the local copy is stored. ToString builds the label used to show the
 * result.
 */
using System;
using System.Linq;
using static CORE.CFD.Kernel.Utilities;
using CORE.CFD.Simscale.SimScale_Project;

namespace CORE.CFD.Simscale.SimScale_Project
{
  public class SimScaleResult
  {
    private string type;
    private string name;
    private Guid? id;// Simscale internal id
    private string category;
    private string quantity;
    /// <summary>
    /// -1.0 marks a result with no direction, and ToString leaves the direction out of the label
    /// when it holds this value.
    /// </summary>
    private double direction = -1.0;
    private string runName;
    private Guid? runId;// (simscale internal id)
    private string setupName;
    private Guid? setupId; // (simscale internal id)
    private string projectName;
    private string projectId; //(simscale internal id)

    private string url; // download url
    private string downloadPath; // file path of local downloaded file

    public string Name { get { return this.name; } }
    public Guid? Id { get { return this.id; } }
    public string Category { get { return this.category; } }
    public string Quantity { get { return this.quantity; } }
    public double Direction { get { return this.direction; } }
    public string RunName { get { return this.runName; } }
    public Guid? RunId { get { return this.runId; } }
    public string SetupName { get { return this.setupName; } }
    public Guid? SetupId { get { return this.setupId; } }
    public string ProjectName { get { return this.projectName; } }
    public string ProjectId { get { return this.projectId; } }
    public string Type { get { return this.type; } }
    public string URL { get { return this.url; } set { this.url = value; } }
    public string DownloadPath { get { return this.downloadPath; } set { this.downloadPath = value; } }


    public SimScaleResult(SimScaleSimulationRun Run, string Name, Guid? Id, string Type, string Category, string Quantity, double Direction)
    {
      this.name = Name;
      this.id = Id;
      this.category = Category;
      this.type = Type;
      this.quantity = Quantity;
      this.direction = Direction;

      // The run already copied these values from its setup, so the result records the whole
      // project, setup and run chain without keeping a reference to the run.
      this.runName = Run.Name;
      this.runId = Run.Id;
      this.projectId = Run.ProjectId;
      this.projectName = Run.ProjectName;
      this.setupId = Run.SetupId;
      this.setupName = Run.SetupName;
    }

    public override string ToString()
    {
      string returnstring = "";

      // Left-pads with zeros to at least three digits before any decimal point: 5 gives "005", 45
      // gives "045", 22.5 gives "022.5" and 180 stays "180".
      string dir = direction.ToString();
      if (direction < 10)
      {
        dir = "0" + dir;
      }
      if (direction < 100)
      {
        dir = "0" + dir;
      }


      if (direction != -1.0)
      {
        returnstring = returnstring + dir + " - ";
      }

      if (quantity != null)
      {
        returnstring = returnstring + quantity + " - ";
      }

      string forOutput = category;
      // Any category containing this text is shown under the fixed wind comfort label instead of
      // its raw name.
      if (category.Contains("STATISTICAL_SURFACE_SOLUTION")) { forOutput = "Pedestrian Wind Comfort Results"; }
      returnstring += forOutput;

      return returnstring;
    }
  }
}
