using System;
using CORE.Library;
using CORE.Library.Geometries;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Newtonsoft.Json;

namespace CORE.CFD.Kernel.ExportCaseFiles
{
    public class ImportCFD
    {
        /// <summary>
        /// Deserialises a binary file or a .json (Json) file for swift reading in an app
        /// </summary>
        /// <returns>CaseCompiled cfd object</returns>
        public static CaseCompiled Deserialise(string path)
        {
            // Both branches overwrite this instance, so it comes back only if the chosen
            // deserialiser itself returns it; an empty JSON file yields null.
            CaseCompiled caseComp = new CaseCompiled();
            try
            {
                //Json file
                if (path.EndsWith(".json"))
                {
                    using (StreamReader file = File.OpenText(path))
                    {
                        var serializer = new JsonSerializer();
                        caseComp = (CaseCompiled)serializer.Deserialize(file, typeof(CaseCompiled));
                    }
                }
                else //use default binary serialisation, bound to the types a case is made of
                {
                    var formatter = new BinaryFormatter { Binder = new CaseTypesBinder() };
                    // FileShare.None holds the file exclusively while reading, so another process
                    // opening it at the same time fails.
                    using (Stream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None))
                    {
                        caseComp = (CaseCompiled)formatter.Deserialize(stream);
                    }
                }
            }
            catch
            {
                // Every failure ends up as this one exception carrying only the path, without the
                // original exception attached: a missing file, malformed content, or a type
                // refused by CaseTypesBinder.
                throw new Exception(string.Format("Deserialisation didn't succeed... for file: {0}", path));
            }

            return caseComp;
        }

        /// <summary>
        /// Binds only the types a case is made of: the kernel's and the geometry library's own types,
        /// colours, and lists, dictionaries and tuples of them. Any other type stops the read before
        /// an object of it is made.
        /// </summary>
        private class CaseTypesBinder : SerializationBinder
        {
            /// <summary>
            /// Entries are open generic definitions in FullName form, with the backtick arity. The
            /// equality comparers are here because a serialised Dictionary carries its comparer.
            /// </summary>
            private static readonly string[] Generics =
            {
                "System.Collections.Generic.List`1", "System.Collections.Generic.Dictionary`2", "System.Collections.Generic.KeyValuePair`2",
                "System.Collections.Generic.GenericEqualityComparer`1", "System.Collections.Generic.ObjectEqualityComparer`1", "System.Tuple`2"
            };

            public override Type BindToType(string assemblyName, string typeName)
            {
                // A name that cannot be resolved gives null and is refused the same way as a
                // foreign type.
                Type type = Type.GetType(typeName + ", " + assemblyName);
                if (type == null || !IsCaseType(type))
                {
                    throw new SerializationException(string.Format("Not a type of a case: {0}", typeName));
                }
                return type;
            }

            private static bool IsCaseType(Type type)
            {
                if (type.IsArray)
                {
                    // Arrays are judged by their element type: Vertex[] passes, object[] does not.
                    return IsCaseType(type.GetElementType());
                }
                if (type.IsGenericType)
                {
                    // Both the definition and every type argument must pass: List<Vertex> is
                    // accepted, List<object> is refused.
                    return Generics.Contains(type.GetGenericTypeDefinition().FullName) && type.GetGenericArguments().All(IsCaseType);
                }
                return type.IsPrimitive || type == typeof(string) || type == typeof(System.Drawing.Color)
                    || type.Assembly == typeof(CaseCompiled).Assembly || type.Assembly == typeof(Vertex).Assembly;
            }
        }
    }

}
