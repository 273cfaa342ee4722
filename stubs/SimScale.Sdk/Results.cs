// Stand-in for SimScale's solver behind the SDK's API classes, written from the plug-in's callers:
// the results of a finished run, computed from its spec and the uploads (inflow profile from the
// inlet table or the log law, buildings ignored) and written as the CSV tables and the ZIPs of a
// VTK multiblock file with ASCII unstructured-grid pieces that the download code reads.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security;
using System.Text;
using SimScale.Sdk.Model;

namespace SimScale.Sdk.Api
{
    /// <summary>The undisturbed inflow of one wind direction.</summary>
    internal class Flow
    {
        /// <summary>Wind rose direction in degrees (wind comfort), null for a one-direction spec.</summary>
        public decimal? Direction;
        /// <summary>Unit vector the wind blows along.</summary>
        public double[] Along;
        public double Ground;
        /// <summary>Simulated time in seconds.</summary>
        public double EndTime;
        /// <summary>Height above ground to speed.</summary>
        public Func<double, double> Profile;

        /// <summary>Speed 10 m above ground.</summary>
        public double Reference
        {
            get { return Profile(10); }
        }

        /// <summary>
        /// The inflows of a spec: for an LBM analysis one, blowing along the flow domain's x axis
        /// with the inlet's speed and turbulence functions; for wind comfort one per wind rose
        /// sector with a log law over the sector's terrain and its mean speed at 10 m.
        /// </summary>
        public static List<Flow> Of(ProjectRecord project, SimulationSpec spec)
        {
            var flows = new List<Flow>();
            if (spec.Model is IncompressiblePacefish lbm && Store.Primitive(project, lbm.BoundingBoxUuid) is RotatableCartesianBox box)
            {
                double angle = (double)box.Angles.Value.Z * Math.PI / 180;
                var inlet = lbm.FlowDomainBoundaries?.XMin as VelocityInletBC;
                var roughness = ((lbm.FlowDomainBoundaries?.ZMin as WallBC)?.Velocity as NoSlipVBC)?.NoSlipWallRoughnessType as NoSlipWallAerodynamicRoughness;
                double z0 = roughness == null ? 0.1 : Math.Max(1e-4, (double)roughness.SurfaceRoughness.Value);
                Func<double, double> speed = Function(project, inlet?.Velocity?.Value?.Value, z0);
                if (speed != null)
                {
                    flows.Add(new Flow
                    {
                        Along = new[] { Math.Cos(angle), Math.Sin(angle), 0 },
                        Ground = ResultBuilder.Vec(box.Min)[2],
                        EndTime = (double)(lbm.SimulationControl?.EndTime?.Value ?? 0),
                        Profile = h => h < 0 ? 0 : speed(h)
                    });
                }
            }
            else if (spec.Model is WindComfort comfort && comfort.WindConditions?.WindRose != null && comfort.RegionOfInterest != null)
            {
                WindRose rose = comfort.WindConditions.WindRose;
                RegionOfInterest region = comfort.RegionOfInterest;
                WindTunnelSizeCustom tunnel = region.AdvancedSettings?.WindTunnelSize;
                double length = (tunnel == null ? 0 : (double)(tunnel.InflowLength.Value + tunnel.OutflowLength.Value)) + 2 * (double)region.DiscRadius.Value;
                int sectors = Math.Max(1, rose.NumDirections);
                double overall = MeanSpeed(rose, -1);
                for (int k = 0; k < sectors && !double.IsNaN(overall); k++)
                {
                    double z0 = Roughness(rose, k);
                    double mean = MeanSpeed(rose, k);
                    double reference = double.IsNaN(mean) ? overall : mean;
                    double angle = (360.0 * k / sectors + (double)(region.NorthAngle?.Value ?? 0)) * Math.PI / 180;
                    flows.Add(new Flow
                    {
                        Direction = Math.Round((decimal)(360.0 * k / sectors), 4),
                        Along = new[] { -Math.Sin(angle), -Math.Cos(angle), 0 },
                        Ground = (double)region.GroundHeight.Value,
                        EndTime = (double)comfort.SimulationControl.NumberOfFluidPasses * length / reference,
                        Profile = h => h < 0 ? 0 : reference * LogLaw(h, z0) / LogLaw(10, z0)
                    });
                }
            }
            return flows;
        }

        static double LogLaw(double height, double z0)
        {
            return Math.Log((Math.Max(height, 0) + z0) / z0);
        }

        /// <summary>
        /// A function of height above ground: a table column interpolated by the height column
        /// (held at its ends), or a constant; a constant speed is taken at 10 m and carried over
        /// the height by the log law of the ground's roughness z0.
        /// </summary>
        static Func<double, double> Function(ProjectRecord project, OneOfDimensionalFunctionValue value, double z0)
        {
            if (value is ConstantFunction constant)
            {
                double c = (double)constant.Value;
                return h => c * LogLaw(h, z0) / LogLaw(10, z0);
            }
            if (value is TableDefinedFunction function && Store.Table(project, function.TableId) is TableRecord table)
            {
                int x = (function.IndependentVariables?.FirstOrDefault()?.Reference ?? 1) - 1;
                int y = (function.ResultIndex?.FirstOrDefault() ?? 2) - 1;
                double[][] rows = table.Rows.OrderBy(r => r[x]).ToArray();
                return h =>
                {
                    int i = 0;
                    while (i < rows.Length - 1 && rows[i + 1][x] < h)
                    {
                        i++;
                    }
                    if (i == rows.Length - 1 || h <= rows[0][x])
                    {
                        return h <= rows[0][x] ? rows[0][y] : rows[i][y];
                    }
                    double t = (h - rows[i][x]) / (rows[i + 1][x] - rows[i][x]);
                    return rows[i][y] + t * (rows[i + 1][y] - rows[i][y]);
                };
            }
            return null;
        }

        /// <summary>Aerodynamic roughness of a sector's exposure category (EC1 roughest to EC6 smoothest).</summary>
        static double Roughness(WindRose rose, int sector)
        {
            var categories = rose.ExposureCategories ?? new List<WindRose.ExposureCategoriesEnum>();
            var category = categories.Count == 0 ? WindRose.ExposureCategoriesEnum.EC5 : categories[Math.Min(sector, categories.Count - 1)];
            return new[] { 2.0, 1.0, 0.3, 0.05, 0.01, 0.003 }[(int)category];
        }

        /// <summary>Frequency of a speed bucket in a sector (0 if not given).</summary>
        public static double Fraction(WindRoseVelocityBucket bucket, int sector)
        {
            return bucket.Fractions != null && sector < bucket.Fractions.Count ? (double)(bucket.Fractions[sector] ?? 0) : 0;
        }

        /// <summary>Frequency-weighted mean of the bucket mid speeds in a sector (all sectors for -1); NaN without data.</summary>
        static double MeanSpeed(WindRose rose, int sector)
        {
            double weight = 0;
            double sum = 0;
            foreach (WindRoseVelocityBucket bucket in rose.VelocityBuckets ?? new List<WindRoseVelocityBucket>())
            {
                double middle = (double)((bucket.From ?? bucket.To ?? 0) + (bucket.To ?? bucket.From ?? 0)) / 2;
                IEnumerable<int> sectors = sector >= 0 ? new[] { sector } : Enumerable.Range(0, Math.Max(1, rose.NumDirections));
                double f = sectors.Sum(s => Fraction(bucket, s));
                weight += f;
                sum += f * middle;
            }
            return weight > 0 && sum > 0 ? sum / weight : double.NaN;
        }
    }

    /// <summary>A surface piece of a solution field: points, cells and each point's height above ground.</summary>
    internal class Block
    {
        public string Name;
        public List<double[]> Points = new List<double[]>();
        public List<int[]> Cells = new List<int[]>();
        public List<double> Heights = new List<double>();
    }

    /// <summary>Computes the result files of a finished run.</summary>
    internal static class ResultBuilder
    {
        static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        public static double[] Vec(DimensionalVectorLength v)
        {
            return new[] { (double)v.Value.X, (double)v.Value.Y, (double)v.Value.Z };
        }

        /// <summary>
        /// Per inflow: probe plots and statistics, force plots, a convergence plot and the solution
        /// fields the result controls ask for; for wind comfort also the comfort surfaces per
        /// direction and, last, the combined Lawson LDDC comfort map.
        /// </summary>
        public static List<ResultRecord> Build(ProjectRecord project, SimulationSpec spec)
        {
            GeometryRecord geometry = Store.Geometry(project, spec.GeometryId, "StartSimulationRun");
            if (Store.Check(project, spec).Any(e => e.Severity == LogSeverity.ERROR))
            {
                throw new InvalidOperationException("The simulation setup has errors");
            }
            List<Flow> flows = Flow.Of(project, spec);
            if (flows.Count == 0)
            {
                throw new InvalidOperationException("The spec defines no inflow");
            }
            var lbm = spec.Model as IncompressiblePacefish;
            var comfort = spec.Model as WindComfort;
            FluidResultControls controls = (lbm != null ? lbm.ResultControl : comfort.AdditionalResultExport) ?? new FluidResultControls(null, null, null, null, null, null, null, null, null);
            var probes = (controls.ProbePoints ?? new List<ProbePointsResultControl>()).Select(c => new { Control = c, Table = Store.Table(project, c.ProbeLocations?.TableId) }).ToList();
            List<Block> surfaces = comfort == null ? null : ComfortBlocks(comfort, geometry);
            var results = new List<ResultRecord>();
            foreach (Flow flow in flows)
            {
                flow.EndTime = Math.Max(flow.EndTime, 1);
                foreach (var probe in probes)
                {
                    Probe(results, flow, probe.Control, probe.Table);
                }
                foreach (ForcesMomentsResultControl force in (controls.ForcesMoments ?? new List<OneOfFluidResultControlsForcesMoments>()).OfType<ForcesMomentsResultControl>())
                {
                    Forces(results, flow, force, geometry, lbm == null ? 1.2 : (double)lbm.Material.Density.Value);
                }
                double[] times = Times(flow, 50);
                // The velocity residual here is the relative change of the spin-up curve 1 -
                // exp(-8t/T) between neighbouring samples, not a residual of any solved equations
                // as SimScale reports for a real run, so it depends only on the end time and never
                // on the setup.
                Add(results, "CONVERGENCE_PLOT", null, "RESIDUALS", null, flow, Csv("Time (s),Velocity residual", times,
                    times.Select((t, i) => new[] { Math.Abs(Spin(flow, t) - (i == 0 ? 0 : Spin(flow, times[i - 1]))) / Spin(flow, t) }).ToArray()));

                Func<List<Guid?>, object, List<Block>> blocks;
                if (lbm != null)
                {
                    var box = (RotatableCartesianBox)Store.Primitive(project, lbm.BoundingBoxUuid);
                    double height = probes.Where(p => p.Table != null).SelectMany(p => p.Table.Rows).Select(r => r[3] - flow.Ground).DefaultIfEmpty(1.5).Average();
                    blocks = (planes, resolution) => DomainBlocks(box, (planes ?? new List<Guid?>()).Select(id => Store.Primitive(project, id)).OfType<LocalHalfSpace>(),
                        height, Cells(resolution));
                }
                else
                {
                    blocks = (planes, resolution) => surfaces;
                }
                if (controls.StatisticalAveragingResultV2 != null)
                {
                    StatisticalAveragingResultControlV2 averaging = controls.StatisticalAveragingResultV2;
                    Field(results, "AVERAGED_SOLUTION", flow, blocks(averaging.GeometryPrimitiveUuids, averaging.SamplingInterval), b => Velocity(b, flow));
                }
                if (controls.TransientResult != null)
                {
                    Field(results, "TRANSIENT_SOLUTION", flow, blocks(controls.TransientResult.GeometryPrimitiveUuids, controls.TransientResult.WriteControl), b => Velocity(b, flow));
                }
                if (controls.SnapshotResult != null)
                {
                    Field(results, "SNAPSHOT_SOLUTION", flow, blocks(controls.SnapshotResult.GeometryPrimitiveUuids, null), b => Velocity(b, flow));
                }
                if (comfort != null)
                {
                    Field(results, "STATISTICAL_SURFACE_SOLUTION", flow, blocks(null, null), b =>
                    {
                        var arrays = Velocity(b, flow);
                        arrays.Add(new KeyValuePair<string, double[][]>("VelocityRatio", arrays[1].Value.Select(u => new[] { u[0] / flow.Reference }).ToArray()));
                        return arrays;
                    });
                }
            }
            if (comfort != null)
            {
                Field(results, "STATISTICAL_SURFACE_SOLUTION", new Flow(), surfaces, b => Comfort(b, flows, comfort.WindConditions.WindRose));
            }
            return results;
        }

        // ------------------------------------------------------------ plots and tables

        static double Spin(Flow flow, double time)
        {
            return 1 - Math.Exp(-8 * time / flow.EndTime);
        }

        static double[] Times(Flow flow, int samples)
        {
            return Enumerable.Range(1, samples).Select(i => flow.EndTime * i / samples).ToArray();
        }

        static int Samples(object writeControl)
        {
            return writeControl is HighResolution ? 100 : writeControl is ModerateResolution ? 50 : 20;
        }

        static int Cells(object resolution)
        {
            return resolution is HighResolution ? 64 : resolution is ModerateResolution ? 40 : 24;
        }

        /// <summary>
        /// Velocity at each probe point (columns label, X, Y, Z): the inflow speed at its height,
        /// growing from rest as the flow spins up.
        /// One plot per component and magnitude; with statistics, a table over the averaging window.
        /// </summary>
        static void Probe(List<ResultRecord> results, Flow flow, ProbePointsResultControl control, TableRecord table)
        {
            if (table == null)
            {
                return;
            }
            double[] times = Times(flow, Samples(control.WriteControl));
            string[] quantities = { "Ux", "Uy", "Uz", "Umag" };
            var series = new double[4][][];
            for (int q = 0; q < 4; q++)
            {
                series[q] = times.Select(t => new double[table.Rows.Count]).ToArray();
            }
            for (int p = 0; p < table.Rows.Count; p++)
            {
                double speed = flow.Profile(table.Rows[p][3] - flow.Ground);
                for (int i = 0; i < times.Length; i++)
                {
                    double u = speed * Spin(flow, times[i]);
                    for (int k = 0; k < 3; k++)
                    {
                        series[k][i][p] = u * flow.Along[k];
                    }
                    series[3][i][p] = Math.Abs(u);
                }
            }
            string header = "Time (s)," + string.Join(",", table.Rows.Select(r => Number(r[0])));
            for (int q = 0; q < 4; q++)
            {
                Add(results, "PLOT", control.Name, "PROBE_POINT_PLOT", quantities[q], flow, Csv(header, times, series[q]));
            }
            if (control.ExportStatistics)
            {
                int[] window = Enumerable.Range(0, times.Length).Where(i => times[i] >= (1 - (double)control.FractionFromEnd) * flow.EndTime).DefaultIfEmpty(times.Length - 1).ToArray();
                var text = new StringBuilder("Label,X,Y,Z,Umag mean,Umag min,Umag max,Umag std dev,Ux mean,Uy mean,Uz mean\n");
                for (int p = 0; p < table.Rows.Count; p++)
                {
                    double[] magnitude = window.Select(i => series[3][i][p]).ToArray();
                    double mean = magnitude.Average();
                    var cells = table.Rows[p].Take(4).Concat(new[] { mean, magnitude.Min(), magnitude.Max(), Math.Sqrt(magnitude.Average(m => (m - mean) * (m - mean))) })
                        .Concat(Enumerable.Range(0, 3).Select(k => window.Average(i => series[k][i][p])));
                    text.Append(string.Join(",", cells.Select(Number))).Append('\n');
                }
                Add(results, "TABLE", control.Name, "PROBE_POINT_PLOT_STATISTICAL_DATA", null, flow, Encoding.UTF8.GetBytes(text.ToString()));
            }
        }

        /// <summary>
        /// Forces and moments on the referenced faces from a quasi-steady pressure: Cp 0.8·cos² on
        /// faces turned to the wind, -0.4 suction on the others, dynamic pressure at each triangle's
        /// height; scaled by the square of the spin-up.
        /// </summary>
        static void Forces(List<ResultRecord> results, Flow flow, ForcesMomentsResultControl control, GeometryRecord geometry, double density)
        {
            var entities = control.TopologicalReference?.Entities ?? new List<string>();
            double[] center = Vec(control.CenterOfRotation);
            var force = new double[3];
            var moment = new double[3];
            foreach (double[] t in geometry.Faces.Where(f => entities.Contains(f.Name)).SelectMany(f => f.Triangles))
            {
                double[] a = { t[3] - t[0], t[4] - t[1], t[5] - t[2] };
                double[] b = { t[6] - t[0], t[7] - t[1], t[8] - t[2] };
                double[] cross = { a[1] * b[2] - a[2] * b[1], a[2] * b[0] - a[0] * b[2], a[0] * b[1] - a[1] * b[0] };
                double twice = Math.Sqrt(cross.Sum(c => c * c));
                if (twice == 0)
                {
                    continue;
                }
                double[] normal = cross.Select(c => c / twice).ToArray();
                double[] centroid = Enumerable.Range(0, 3).Select(k => (t[k] + t[k + 3] + t[k + 6]) / 3).ToArray();
                double facing = normal.Zip(flow.Along, (n, d) => n * d).Sum();
                // The pressure comes from fixed coefficients that depend only on each triangle's
                // orientation to the wind, not from a solved pressure field, so a face shielded by
                // other geometry is loaded the same as an exposed one; in SimScale the forces come
                // from the computed flow.
                double cp = facing < 0 ? 0.8 * facing * facing : -0.4;
                double speed = flow.Profile(centroid[2] - flow.Ground);
                double[] df = normal.Select(n => -cp * 0.5 * density * speed * speed * twice / 2 * n).ToArray();
                double[] r = Enumerable.Range(0, 3).Select(k => centroid[k] - center[k]).ToArray();
                for (int k = 0; k < 3; k++)
                {
                    force[k] += df[k];
                    moment[k] += r[(k + 1) % 3] * df[(k + 2) % 3] - r[(k + 2) % 3] * df[(k + 1) % 3];
                }
            }
            double[] times = Times(flow, Samples(control.WriteControl));
            Func<double[], double[][]> series = total => times.Select(time => total.Select(v => v * Math.Pow(Spin(flow, time), 2)).ToArray()).ToArray();
            Add(results, "PLOT", control.Name, "FORCE_PLOT", "Forces", flow, Csv("Time (s),Fx (N),Fy (N),Fz (N)", times, series(force)));
            Add(results, "PLOT", control.Name, "FORCE_PLOT", "Moments", flow, Csv("Time (s),Mx (N m),My (N m),Mz (N m)", times, series(moment)));
        }

        static byte[] Csv(string header, double[] times, double[][] rows)
        {
            var text = new StringBuilder(header).Append('\n');
            for (int i = 0; i < times.Length; i++)
            {
                text.Append(Number(times[i])).Append(',').Append(string.Join(",", rows[i].Select(Number))).Append('\n');
            }
            return Encoding.UTF8.GetBytes(text.ToString());
        }

        static string Number(double value)
        {
            return value.ToString("G10", Invariant);
        }

        static void Add(List<ResultRecord> results, string type, string name, string category, string quantity, Flow flow, byte[] bytes, string contentType = "text/csv")
        {
            results.Add(new ResultRecord
            {
                Type = type,
                Name = name,
                Category = category,
                Quantity = quantity,
                Direction = flow.Direction,
                ContentType = contentType,
                Bytes = bytes
            });
        }

        // ------------------------------------------------------------ solution fields

        /// <summary>
        /// Pieces over the flow domain: a horizontal slice at the probe (or pedestrian) height and
        /// one per cutting plane, each spanning the domain box in its two other axes.
        /// </summary>
        static List<Block> DomainBlocks(RotatableCartesianBox box, IEnumerable<LocalHalfSpace> planes, double height, int cells)
        {
            double[] min = Vec(box.Min);
            double[] max = Vec(box.Max);
            double[] center = Vec(box.Center);
            double angle = (double)box.Angles.Value.Z * Math.PI / 180;
            Func<double[], double, double[]> turn = (p, a) => new[]
            {
                center[0] + Math.Cos(a) * (p[0] - center[0]) - Math.Sin(a) * (p[1] - center[1]),
                center[1] + Math.Sin(a) * (p[0] - center[0]) + Math.Cos(a) * (p[1] - center[1]),
                p[2]
            };
            var blocks = new List<Block> { Plane("Slice at " + Number(Math.Round(height, 2)) + " m", min, max, 2, min[2] + height, cells, q => turn(q, angle), min[2]) };
            foreach (LocalHalfSpace plane in planes)
            {
                double[] normal = Vec(plane.Normal).Select(Math.Abs).ToArray();
                int axis = Array.IndexOf(normal, normal.Max());
                double[] point = turn(Vec(plane.Point), -angle);
                blocks.Add(Plane(plane.Name, min, max, axis, point[axis], cells, q => turn(q, angle), min[2]));
            }
            return blocks;
        }

        /// <summary>A quad grid over a box face-parallel plane (axis fixed at a value), mapped to global coordinates.</summary>
        static Block Plane(string name, double[] min, double[] max, int axis, double at, int cells, Func<double[], double[]> toGlobal, double ground)
        {
            var block = new Block { Name = name };
            int a = axis == 0 ? 1 : 0;
            int b = axis == 2 ? 1 : 2;
            for (int i = 0; i <= cells; i++)
            {
                for (int j = 0; j <= cells; j++)
                {
                    var q = new double[3];
                    q[axis] = at;
                    q[a] = min[a] + (max[a] - min[a]) * i / cells;
                    q[b] = min[b] + (max[b] - min[b]) * j / cells;
                    block.Points.Add(toGlobal(q));
                    block.Heights.Add(q[2] - ground);
                    if (i < cells && j < cells)
                    {
                        int k = i * (cells + 1) + j;
                        block.Cells.Add(new[] { k, k + cells + 1, k + cells + 2, k + 1 });
                    }
                }
            }
            return block;
        }

        /// <summary>
        /// One disc per comfort surface over the region of interest: triangles round the centre,
        /// quads outside, at the surface's height above the ground (the highest referenced ground
        /// face under each point, else the region's ground height).
        /// </summary>
        static List<Block> ComfortBlocks(WindComfort comfort, GeometryRecord geometry)
        {
            RegionOfInterest region = comfort.RegionOfInterest;
            object fineness = comfort.MeshSettings?.WindComfortFineness;
            int rings = fineness is PacefishFinenessFine ? 32 : fineness is PacefishFinenessModerate ? 24 : 16;
            int sectors = 4 * rings;
            double radius = (double)region.DiscRadius.Value;
            double cx = (double)region.CenterPoint.Value.X;
            double cy = (double)region.CenterPoint.Value.Y;
            var blocks = new List<Block>();
            foreach (PedestrianComfortSurface surface in comfort.PedestrianComfortMap ?? new List<PedestrianComfortSurface>())
            {
                List<string> entities = (surface.Ground as GroundRelative)?.TopologicalReference?.Entities ?? new List<string>();
                List<double[]> ground = geometry.Faces.Where(f => entities.Contains(f.Name)).SelectMany(f => f.Triangles).ToList();
                double height = (double)surface.Height.Value;
                var block = new Block { Name = surface.Name };
                Action<double, double> add = (x, y) =>
                {
                    block.Points.Add(new[] { x, y, GroundAt(ground, x, y, (double)region.GroundHeight.Value) + height });
                    block.Heights.Add(height);
                };
                add(cx, cy);
                for (int r = 1; r <= rings; r++)
                {
                    for (int s = 0; s < sectors; s++)
                    {
                        double angle = 2 * Math.PI * s / sectors;
                        add(cx + radius * r / rings * Math.Cos(angle), cy + radius * r / rings * Math.Sin(angle));
                        int here = 1 + (r - 1) * sectors + s;
                        int next = 1 + (r - 1) * sectors + (s + 1) % sectors;
                        block.Cells.Add(r == 1 ? new[] { 0, here, next } : new[] { here - sectors, here, next, next - sectors });
                    }
                }
                blocks.Add(block);
            }
            return blocks;
        }

        /// <summary>Height of the highest triangle above (x, y), or the fallback if none covers it.</summary>
        static double GroundAt(List<double[]> triangles, double x, double y, double fallback)
        {
            double best = double.NegativeInfinity;
            foreach (double[] t in triangles)
            {
                double det = (t[4] - t[7]) * (t[0] - t[6]) + (t[6] - t[3]) * (t[1] - t[7]);
                if (det == 0)
                {
                    continue;
                }
                double l1 = ((t[4] - t[7]) * (x - t[6]) + (t[6] - t[3]) * (y - t[7])) / det;
                double l2 = ((t[7] - t[1]) * (x - t[6]) + (t[0] - t[6]) * (y - t[7])) / det;
                double l3 = 1 - l1 - l2;
                if (l1 >= 0 && l2 >= 0 && l3 >= 0)
                {
                    best = Math.Max(best, l1 * t[2] + l2 * t[5] + l3 * t[8]);
                }
            }
            return double.IsNegativeInfinity(best) ? fallback : best;
        }

        /// <summary>
        /// "U" and "Umag" at a block's points: the inflow at their heights.
        /// </summary>
        static List<KeyValuePair<string, double[][]>> Velocity(Block block, Flow flow)
        {
            // Each point gets the undisturbed inflow speed at its own height, blowing along the
            // inflow direction, so buildings and other geometry leave this field unchanged;
            // SimScale instead solves the flow around the uploaded geometry, where obstacles
            // change both speed and direction.
            var speeds = block.Heights.Select((h, i) =>
            {
                return flow.Profile(h);
            }).ToArray();
            return new List<KeyValuePair<string, double[][]>>
            {
                new KeyValuePair<string, double[][]>("U", speeds.Select(s => flow.Along.Select(d => s * d).ToArray()).ToArray()),
                new KeyValuePair<string, double[][]>("Umag", speeds.Select(s => new[] { Math.Abs(s) }).ToArray())
            };
        }

        /// <summary>
        /// Over all sectors, weighted by their frequencies: the mean velocity "U", the mean speed
        /// "Umag", and the Lawson LDDC comfort class (4 sitting, 3 standing, 2 strolling, 1 business
        /// walking, 0 uncomfortable) from how often 4, 6, 8 and 10 m/s are exceeded (5 % limit),
        /// each bucket's speeds spread evenly between its bounds and scaled to the point's height.
        /// </summary>
        static List<KeyValuePair<string, double[][]>> Comfort(Block block, List<Flow> flows, WindRose rose)
        {
            var buckets = rose.VelocityBuckets ?? new List<WindRoseVelocityBucket>();
            double total = buckets.Sum(b => flows.Select((f, k) => Flow.Fraction(b, k)).Sum());
            double[] weights = flows.Select((f, k) => total > 0 ? buckets.Sum(b => Flow.Fraction(b, k)) / total : 1.0 / flows.Count).ToArray();
            var mean = new double[block.Points.Count][];
            var speed = new double[block.Points.Count][];
            var lawson = new double[block.Points.Count][];
            for (int i = 0; i < block.Points.Count; i++)
            {
                double h = block.Heights[i];
                double[] local = flows.Select(f => f.Profile(h)).ToArray();
                mean[i] = Enumerable.Range(0, 3).Select(c => flows.Select((f, k) => weights[k] * local[k] * f.Along[c]).Sum()).ToArray();
                speed[i] = new[] { flows.Select((f, k) => weights[k] * local[k]).Sum() };
                Func<double, double> exceeded = threshold => total <= 0 ? 0 : buckets.Sum(b => flows.Select((f, k) =>
                {
                    double ratio = local[k] / f.Reference;
                    double from = (double)(b.From ?? b.To ?? 0);
                    double to = (double)(b.To ?? b.From ?? 0);
                    double needed = ratio > 0 ? threshold / ratio : double.PositiveInfinity;
                    double part = to > from ? Math.Min(1, Math.Max(0, (to - needed) / (to - from))) : (to > needed ? 1 : 0);
                    return Flow.Fraction(b, k) * part;
                }).Sum()) / total;
                int level = 4;
                foreach (double threshold in new[] { 4.0, 6.0, 8.0, 10.0 })
                {
                    if (exceeded(threshold) <= 0.05)
                    {
                        break;
                    }
                    level--;
                }
                lawson[i] = new double[] { level };
            }
            return new List<KeyValuePair<string, double[][]>>
            {
                new KeyValuePair<string, double[][]>("U", mean),
                new KeyValuePair<string, double[][]>("Umag", speed),
                new KeyValuePair<string, double[][]>("LAWSON_LDDC_comfort", lawson)
            };
        }

        /// <summary>
        /// Adds a SOLUTION_FIELD: a ZIP holding "&lt;category&gt;.vtm" at its root and one ASCII
        /// ".vtu" per block in the folder "&lt;category&gt;/", which the .vtm names relative to itself.
        /// </summary>
        static void Field(List<ResultRecord> results, string category, Flow flow, List<Block> blocks, Func<Block, List<KeyValuePair<string, double[][]>>> arrays)
        {
            string stem = category.ToLowerInvariant();
            var vtm = new StringBuilder("<?xml version=\"1.0\"?>\n")
                .Append("<VTKFile type=\"vtkMultiBlockDataSet\" version=\"1.0\" byte_order=\"LittleEndian\" header_type=\"UInt64\">\n  <vtkMultiBlockDataSet>\n");
            var data = new MemoryStream();
            using (var zip = new ZipArchive(data, ZipArchiveMode.Create, true))
            {
                for (int i = 0; i < blocks.Count; i++)
                {
                    string file = stem + "/" + stem + "_" + i + ".vtu";
                    string name = SecurityElement.Escape(blocks[i].Name ?? "block " + i);
                    vtm.AppendFormat(Invariant, "    <Block index=\"{0}\" name=\"{1}\">\n      <DataSet index=\"0\" name=\"{1}\" file=\"{2}\"/>\n    </Block>\n", i, name, file);
                    Entry(zip, file, Vtu(blocks[i], arrays(blocks[i])));
                }
                vtm.Append("  </vtkMultiBlockDataSet>\n</VTKFile>\n");
                Entry(zip, stem + ".vtm", vtm.ToString());
            }
            Add(results, "SOLUTION_FIELD", null, category, null, flow, data.ToArray(), "application/zip");
        }

        static void Entry(ZipArchive zip, string name, string text)
        {
            using (var writer = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false)))
            {
                writer.Write(text);
            }
        }

        /// <summary>A VTK XML UnstructuredGrid with ASCII point data, points and quad or triangle cells.</summary>
        static string Vtu(Block block, List<KeyValuePair<string, double[][]>> arrays)
        {
            var text = new StringBuilder("<?xml version=\"1.0\"?>\n<VTKFile type=\"UnstructuredGrid\" version=\"1.0\" byte_order=\"LittleEndian\" header_type=\"UInt64\">\n  <UnstructuredGrid>\n");
            text.AppendFormat(Invariant, "    <Piece NumberOfPoints=\"{0}\" NumberOfCells=\"{1}\">\n      <PointData>\n", block.Points.Count, block.Cells.Count);
            foreach (var array in arrays)
            {
                DataArray(text, "Float64", array.Key, array.Value[0].Length, array.Value.SelectMany(v => v).Select(Number));
            }
            text.Append("      </PointData>\n      <Points>\n");
            DataArray(text, "Float64", null, 3, block.Points.SelectMany(p => p).Select(Number));
            text.Append("      </Points>\n      <Cells>\n");
            DataArray(text, "Int64", "connectivity", 1, block.Cells.SelectMany(c => c).Select(i => i.ToString(Invariant)));
            int offset = 0;
            DataArray(text, "Int64", "offsets", 1, block.Cells.Select(c => (offset += c.Length).ToString(Invariant)));
            DataArray(text, "UInt8", "types", 1, block.Cells.Select(c => c.Length == 3 ? "5" : "9"));
            text.Append("      </Cells>\n    </Piece>\n  </UnstructuredGrid>\n</VTKFile>\n");
            return text.ToString();
        }

        static void DataArray(StringBuilder text, string type, string name, int components, IEnumerable<string> values)
        {
            text.Append("        <DataArray type=\"").Append(type).Append('"');
            if (name != null)
            {
                text.Append(" Name=\"").Append(name).Append('"');
            }
            if (components > 1)
            {
                text.Append(" NumberOfComponents=\"").Append(components.ToString(Invariant)).Append('"');
            }
            text.Append(" format=\"ascii\">\n          ").Append(string.Join(" ", values)).Append("\n        </DataArray>\n");
        }
    }
}
