/*
 * Holds the identifying details of one SimScale project as read-only values set once through the
 * constructor. Setups and geometries copy its Id and Name when they are built, so they keep those
 * values without holding the project itself.
 */
using CORE.CFD.Simscale.Utilities;
using SimScale.Sdk.Api;
using SimScale.Sdk.Client;
using System;
using System.Collections.Generic;

namespace CORE.CFD.Simscale.SimScale_Project
{
  [Serializable]
  public class SimScaleProject
  {
    private string name;
    private string id;
    private string description;
    private DateTimeOffset? createdAt;
    private DateTimeOffset? lastModified;
    private string measurementSystem;
    private string owner;

    public string Name { get { return this.name; } }
    public string Id { get { return this.id; } }
    public string Description { get { return this.description; } }
    public string Owner { get { return this.owner; } }
    public DateTimeOffset? CreatedAt { get { return this.createdAt; } }
    public DateTimeOffset? LastModified { get { return this.lastModified; } }
    public string MeasurementSystem { get { return this.measurementSystem; } }
    public List<string> Tags { get { return this.tags; } }
    /// <summary>
    /// The constructor replaces this initial empty list with the caller's list, so Tags returns
    /// whatever was passed in, including null.
    /// </summary>
    private List<string> tags = new List<string>(); //Undefined in API, can be used in the future

    public SimScaleProject(string name, string id, string description, DateTimeOffset? createdAt, string measurementSystem, List<string> tags)
    {
      this.name = name;
      this.id = id;
      this.description = description;
      this.createdAt = createdAt;
      this.measurementSystem = measurementSystem;
      this.tags = tags;
      // Owner is not taken from any argument; every instance gets this same fixed value.
      this.owner = "ExampleUserAPI";
    }

    public override string ToString()
    {
      return name + " - " + description;
    }
  }
}
