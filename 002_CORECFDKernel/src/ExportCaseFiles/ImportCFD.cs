using System;
using CORE.Library;
using CORE.Library.Geometries;
using System.IO;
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
                else //use default binary serialisation
                {
                    var formatter = new BinaryFormatter();
                    Stream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None);
                    caseComp = (CaseCompiled)formatter.Deserialize(stream);
                    stream.Close();
                }
            }
            catch
            {
                throw new Exception(string.Format("Deserialisation didn't succeed... for file: {0}", path));
            }

            return caseComp;
        }
    }

}
