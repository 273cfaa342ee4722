// Plain stand-in for Rhino (RhinoCommon): only the members the plug-in calls, written from its callers; geometry that feeds the project's data is computed for real.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.Input
{
    /// <summary>
    /// Picks in the views, answered in order from a queue that an example or a test fills with
    /// QueueObjects, QueuePoint and QueueCancel. With the queue empty a pick is cancelled.
    /// Each pick is recorded in <see cref="RhinoApp.Calls"/>.
    /// </summary>
    public static class RhinoGet
    {
        private static readonly Queue<object> answers = new Queue<object>();

        /// <summary>The next object pick selects these objects of the active document.</summary>
        public static void QueueObjects(params Guid[] objectIds)
        {
            answers.Enqueue(objectIds);
        }

        /// <summary>The next point pick gives this point.</summary>
        public static void QueuePoint(Point3d point)
        {
            answers.Enqueue(point);
        }

        /// <summary>The user cancels the next pick.</summary>
        public static void QueueCancel()
        {
            answers.Enqueue(null);
        }

        /// <summary>Forgets the answers not used yet.</summary>
        public static void ClearQueue()
        {
            answers.Clear();
        }

        /// <summary>
        /// Picks objects. Throws when the queued answer is a point, or names an object that is
        /// missing or that the filter does not let through (the filter Brep lets extrusions through).
        /// </summary>
        public static Result GetMultipleObjects(string prompt, bool acceptNothing, ObjectType filter, out ObjRef[] rhObjects)
        {
            rhObjects = null;
            object answer = answers.Count > 0 ? answers.Dequeue() : null;
            if (answer != null && !(answer is Guid[]))
            {
                throw new InvalidOperationException("An object pick (\"" + prompt + "\") was answered with " + answer + ".");
            }
            Result result = answer == null ? Result.Cancel : Result.Success;
            RhinoApp.Record("RhinoGet.GetMultipleObjects \"" + prompt + "\" " + result);
            if (answer == null)
            {
                return result;
            }
            ObjectType allowed = filter.HasFlag(ObjectType.Brep) ? filter | ObjectType.Extrusion : filter;
            foreach (Guid id in (Guid[])answer)
            {
                RhinoObject picked = RhinoDoc.ActiveDoc?.Objects.FindId(id);
                if (picked == null || (filter != ObjectType.None && (picked.ObjectType & allowed) == 0))
                {
                    throw new InvalidOperationException("Object " + id + " cannot be picked for \"" + prompt + "\" (filter " + filter + ").");
                }
            }
            rhObjects = ((Guid[])answer).Select(id => new ObjRef(id)).ToArray();
            return result;
        }

        /// <summary>Picks a point (Unset when cancelled). Throws when the queued answer is objects.</summary>
        public static Result GetPoint(string prompt, bool acceptNothing, out Point3d point)
        {
            point = Point3d.Unset;
            object answer = answers.Count > 0 ? answers.Dequeue() : null;
            if (answer != null && !(answer is Point3d))
            {
                throw new InvalidOperationException("A point pick (\"" + prompt + "\") was answered with objects.");
            }
            Result result = answer == null ? Result.Cancel : Result.Success;
            RhinoApp.Record("RhinoGet.GetPoint \"" + prompt + "\" " + result);
            if (answer != null)
            {
                point = (Point3d)answer;
            }
            return result;
        }
    }
}
