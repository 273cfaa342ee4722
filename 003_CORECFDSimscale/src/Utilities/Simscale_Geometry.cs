/*
 * Moves the merged STL geometry of a compiled case, and of each additional scenario, into a
 * SimScale project in four stages. UploadGeometry puts the zip files into new storage slots.
 * ImportGeometry turns those storage IDs into project geometries and waits for each import to end.
 * ReadGeometry fetches each geometry and writes it back, and GetGeometryEntities maps the case's
 * geometry and vegetation names to the face names SimScale reports. Each stage's out values are
 * the next stage's inputs, with the base case handled first and then one dictionary entry per
 * scenario name; every method reports through a bool and an out message and stops at its first
 * failure.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using RestSharp;

using SimScale.Sdk.Api;
using SimScale.Sdk.Client;
using SimScale.Sdk.Model;

using NLog;

using CORE.CFD.Kernel;

namespace CORE.CFD.Simscale.Utilities
{
    /// <summary>
    /// All members are static and there are no fields, so state passes between calls only through
    /// parameters and out values.
    /// </summary>
    class Simscale_Geometry
    {

        /// <summary>
        /// Returns true only when the base zip and every scenario zip were uploaded. A scenario's
        /// zip is found by its key alone: a key of "B" needs Geometry/mergedGeometry-B.zip beside
        /// the base file. The values of AdditionalScenarios are not read here.
        /// </summary>
        public static bool UploadGeometry(CaseCompiled caseCompiled, StorageApi storageApi, RestClient restClient, Logger logger, out string storageId, out string message, out Dictionary<string, string> scenarioStorageIDs )
        {
            var casePath = caseCompiled.ExportPath;
            var geometrySTLFolder = Path.Combine(casePath, "Geometry");
            var geoTopoSTL = Path.Combine(geometrySTLFolder, "mergedGeometry.zip");
            // Created before any early return so the out parameter is set on every path; it stays
            // empty when there are no scenarios or when the base upload fails.
            scenarioStorageIDs = new Dictionary<string, string>();

            storageId = "";
            // A missing base file ends the method before any storage slot is created.
            if (!File.Exists(geoTopoSTL))
            {
                message = "stl Geometry doesn't exist!";
                var e = new FileNotFoundException(message);
                logger.Error(e);
                storageId = "";
                return false;
            }
           
            // Upload file.
            try
            {
                // Each upload takes two steps. CreateStorage reserves a slot and returns its ID
                // and URL, then the raw bytes are PUT to that URL through the RestClient.
                var storage = storageApi.CreateStorage();
                storageId = storage.StorageId;
                var request = new RestRequest(storage.Url, Method.PUT);
                // The whole zip is read into memory and sent as the request body.
                request.AddParameter("application/octet-stream", File.ReadAllBytes(geoTopoSTL), ParameterType.RequestBody);
                // As in UploadCSV, a PUT that fails (an HTTP error or no answer) fails the upload
                // like an ApiException from CreateStorage.
                var response = restClient.Execute(request);
                if (!response.IsSuccessful)
                {
                    message = string.Format("Geometry upload failed: {0}", response.ErrorMessage ?? response.StatusDescription);
                    logger.Error(message);
                    storageId = "";
                    return false;
                }
                logger.Info("storageId: {id}", storageId);
            }
            catch (ApiException e)
            {
                // Only ApiException is caught here, so an exception of another type, for example
                // from reading the file, leaves the method.
                message = Utilities.FormatSimscaleError(e.Message);
                logger.Error(message);
                storageId = "";
                return false;
            }
            message = "Successfully uploaded geometry";
            logger.Info(message);

            //check if addiotnal scenarios, then upload those geometries
            string scenarioName = string.Empty;
            string scenarioPath = string.Empty;
            string scenarioStorageId = string.Empty;
            // Scenarios are uploaded one after another after the base file. A failure returns
            // false at once, with storageId still holding the base slot and scenarioStorageIDs
            // holding the scenarios already finished.
            foreach (var items in caseCompiled.AdditionalScenarios)
            {
                scenarioName = items.Key;
                scenarioPath = Path.Combine(geometrySTLFolder, "mergedGeometry-" + scenarioName + ".zip");

                if (!File.Exists(scenarioPath))
                {
                    message = string.Format("stl Geometry for Scenario {0} doesn't exist!", scenarioName);
                    var e = new FileNotFoundException(message);
                    logger.Error(e);
                    return false;
                }

                try
                {
                    var storage = storageApi.CreateStorage();
                    scenarioStorageId = storage.StorageId;
                    var request = new RestRequest(storage.Url, Method.PUT);
                    request.AddParameter("application/octet-stream", File.ReadAllBytes(scenarioPath), ParameterType.RequestBody);
                    var response = restClient.Execute(request);
                    if (!response.IsSuccessful)
                    {
                        message = string.Format("Geometry upload for Scenario {0} failed: {1}", scenarioName, response.ErrorMessage ?? response.StatusDescription);
                        logger.Error(message);
                        return false;
                    }
                    // An entry is stored only after its PUT succeeded, so each entry names a slot
                    // whose upload completed.
                    scenarioStorageIDs[scenarioName] = scenarioStorageId;
                    logger.Info("storageId for Scenario {1}: {0}", scenarioStorageId, scenarioName);
                }
                catch (ApiException e)
                {
                    message = Utilities.FormatSimscaleError(e.Message);
                    logger.Error(message);
                    scenarioStorageId = "";
                    return false;
                }
                message = string.Format("Successfully uploaded geometry for Scenario {0}", scenarioName);
                logger.Info(message);
            }
            return true;
        }

        /// <summary>
        /// Import the Geometry
        /// </summary>
        /// <param name="caseCompiled"></param>
        /// <param name="geometryImportApi"></param>
        /// <param name="geometryId"></param>
        /// <returns></returns>
        public static bool ImportGeometry(CaseCompiled caseCompiled, GeometryImportsApi geometryImportApi, string storageId, Dictionary<string, string> scenarioStorageIDs, string projectId, Logger logger, out Guid? geometryId, out Dictionary<string, Guid?> scenarioGeometryIDs, out string message)
        {
            // The base geometry is imported first, then one geometry per entry of
            // scenarioStorageIDs, so only scenarios that were uploaded are imported. Imports are
            // named "mergedGeometry" or "mergedGeometry-<scenario>", use STL and metres, and take
            // the same option flags.
            scenarioGeometryIDs = new Dictionary<string, Guid?>();

            var geometryImportRequest = new GeometryImportRequest(
                      "mergedGeometry",
                      new GeometryImportRequestLocation(
                          storageId: storageId
                          ),
                      GeometryImportRequest.FormatEnum.STL,
                      GeometryUnit.M,
                      new GeometryImportRequestOptions(
                          false,
                          true,
                          true,
                          true
                          )
                      );
            try
            {
                // ImportGeometry only starts the job. The loop tests the returned status before
                // any sleep, so an import that is already terminal needs no polling.
                var geometryImport = geometryImportApi.ImportGeometry(projectId, geometryImportRequest);
                var geometryimportId = geometryImport.GeometryImportId;
                var stopwatch = new System.Diagnostics.Stopwatch();
                // The clock starts once the job has been accepted, so the time limit covers only
                // the waiting.
                stopwatch.Restart();
                // Polls every 10 seconds until the status is in Simscale_Launch.terminalStatuses.
                // A terminal status other than FINISHED fails the import.
                while (!Simscale_Launch.terminalStatuses.Contains(geometryImport.Status))
                {
                    var timer = stopwatch.Elapsed;
                    // 3600 seconds is one hour. The check runs before each 10-second sleep, so
                    // about 360 status reads happen before giving up.
                    if (timer.TotalSeconds > 3600)
                    {
                        message = "The geometry import timed out!";
                        logger.Error(message);
                        geometryId = null;
                        return false;
                    }
                    System.Threading.Thread.Sleep(10000);
                    geometryImport = geometryImportApi.GetGeometryImport(projectId, geometryimportId);
                    logger.Info("Geometry import status: {status}", geometryImport.Status);
                }
                if (geometryImport.Status != Status.FINISHED)
                {
                    message = "The geometry import failed!";
                    logger.Error(message);
                    geometryId = null;
                    return false;
                }
                // GeometryId is the value passed on to the geometry calls; geometryimportId served
                // only for polling the job.
                geometryId = geometryImport.GeometryId;
                logger.Info("geometryId: {id}", geometryId);
            }
            catch (ApiException e)
            {
                message = Utilities.FormatSimscaleError(e.Message);
                logger.Error(message);
                geometryId = null;
                return false;
            }

            message = "Successfully imported Geometry into the Project";
            logger.Info(message);


            //check if addiotnal scenarios, then import those geometries
            string scenarioName = string.Empty;
            string scenarioStorageId = string.Empty;
            Guid? scenarioGeomId = Guid.Empty;
            // Scenario imports begin only after the base import finished. A failure returns false
            // with geometryId already set and scenarioGeometryIDs holding the scenarios done so
            // far.
            foreach (var items in scenarioStorageIDs)
            {
                scenarioName = items.Key;
                scenarioStorageId = items.Value;
                var scenarioGeometryImportRequest = new GeometryImportRequest(
                                       "mergedGeometry-" + scenarioName,
                                       new GeometryImportRequestLocation(
                                           storageId: scenarioStorageId
                                           ),
                                       GeometryImportRequest.FormatEnum.STL,
                                       GeometryUnit.M,
                                       new GeometryImportRequestOptions(
                                           false,
                                           true,
                                           true,
                                           true
                                           )
                                       );
                try
                {
                    var scenarioGeometryImport = geometryImportApi.ImportGeometry(projectId, scenarioGeometryImportRequest);
                    var scenarioGeometryImportId = scenarioGeometryImport.GeometryImportId;
                    var stopwatch = new System.Diagnostics.Stopwatch();
                    stopwatch.Restart();
                    // This uses the same one-hour limit and 10-second polling as the base
                    // geometry, with a new stopwatch for each scenario. The total wait can
                    // therefore reach one hour for the base plus one hour per scenario.
                    while (!Simscale_Launch.terminalStatuses.Contains(scenarioGeometryImport.Status))
                    {
                        var timer = stopwatch.Elapsed;
                        if (timer.TotalSeconds > 3600)
                        {
                            message = "The geometry import timed out!";
                            logger.Error(message);
                            scenarioGeomId = null;
                            return false;
                        }
                        System.Threading.Thread.Sleep(10000);
                        scenarioGeometryImport = geometryImportApi.GetGeometryImport(projectId, scenarioGeometryImportId);
                        logger.Info("Geometry import status: {status}", scenarioGeometryImport.Status);
                    }
                    if (scenarioGeometryImport.Status != Status.FINISHED)
                    {
                        message = String.Format("The geometry import for Scenario {0} failed!", scenarioName);
                        logger.Error(message);
                        scenarioGeomId = null;
                        return false;
                    }
                    scenarioGeomId = scenarioGeometryImport.GeometryId;
                    // Keyed by the same scenario name used in scenarioStorageIDs, so the two
                    // dictionaries line up by key.
                    scenarioGeometryIDs[scenarioName] = scenarioGeomId;
                    logger.Info("geometryId: {id}", scenarioGeomId);
                }
                catch (ApiException e)
                {
                    message = Utilities.FormatSimscaleError(e.Message);
                    logger.Error(message);
                    scenarioGeomId = null;
                    return false;
                }

                message = String.Format("Successfully imported Geometry into the Project for Scenario {0}", scenarioName);
                logger.Info(message);
            }

            return true;
        }

        /// <summary>
        /// Fetches the base geometry, then each scenario geometry, and sends each back unchanged
        /// through UpdateGeometry; either a rejected read or a rejected write fails the call.
        /// geometryApiOut is always the same object passed in as geometryApi.
        /// </summary>
        public static bool ReadGeometry(GeometriesApi geometryApi, out GeometriesApi geometryApiOut, string projectId, Guid? geometryId, Dictionary<string, Guid?> scenarioGeometryIDs, Logger logger, out string message)
        {
            geometryApiOut = geometryApi;
            try
            {
                // Read and Update Geometry
                var geo = geometryApi.GetGeometry(projectId, geometryId);
                geometryApi.UpdateGeometry(projectId, geometryId, geo);
                geometryApiOut = geometryApi;
            }
            catch (ApiException e)
            {
                message = Utilities.FormatSimscaleError(e.Message);
                logger.Error(message);
                return false;
            }

            message = "Successfully read geometry";
            logger.Info(message);

            string scenarioName = String.Empty;
            Guid? scenarioGeoId = Guid.Empty;
            // Runs only once the base geometry succeeded. The first scenario that fails stops the
            // loop, and scenarios after it are not touched.
            foreach (var item in scenarioGeometryIDs)
            {
                scenarioName = item.Key;
                scenarioGeoId = item.Value;
                try
                {
                    // Read and Update Geometry
                    var scenarioGeo = geometryApi.GetGeometry(projectId, scenarioGeoId);
                    geometryApi.UpdateGeometry(projectId, scenarioGeoId, scenarioGeo);
                    geometryApiOut = geometryApi;
                }
                catch (ApiException e)
                {
                    message = Utilities.FormatSimscaleError(e.Message);
                    logger.Error(message);
                    return false;
                }

                message = String.Format("Successfully read geometry for Scenario {0}", scenarioName);
                logger.Info(message);
            }

            return true;
        }

        /// <summary>
        /// Fills entities for the base geometry from every geometry and vegetation name in the
        /// case, then fills scenarioEntities with one inner dictionary per entry of
        /// scenarioGeometryIDs.
        /// </summary>
        public static bool GetGeometryEntities( CaseCompiled caseCompiled,  GeometriesApi geometryApi, string projectId, Guid? geometryId, Dictionary<string, Guid?> scenarioGeometryIDs, Logger logger, out Dictionary<string,string> entities, 
            out Dictionary<string, Dictionary<string, string>> scenarioEntities, out string message)
        {
            scenarioEntities = new Dictionary<string, Dictionary<string, string>>();
            //get the names of geometry and vegetation
            var combinedGeometries = new List<string>();
            // Geometries are listed before vegetations. A name that appears in both lists is
            // looked up twice but ends as one key in entities.
            foreach (CORE.CFD.Kernel.Geometry geomItem in caseCompiled.Geometries)
            {
                combinedGeometries.Add(geomItem.Attributes.Name);
            }
            foreach (Vegetation vegMItem in caseCompiled.Vegetations)
            {
                combinedGeometries.Add(vegMItem.Attributes.Name);
            }
            var simscaleGeometries = new List<string>();
            entities = new Dictionary<string, string>();

            try
            {
                foreach (var geomItemName in combinedGeometries)
                {
                    List<string> geomsToGet = new List<string> { geomItemName };


                    // Makes one mappings call per case name, filtered to that single name and to
                    // faces, and collects the names of the mappings it returns.
                    simscaleGeometries = (geometryApi.GetGeometryMappings(projectId, geometryId, 100, 1, "face", geomsToGet))
                        .Embedded.Select(mapping => mapping.Name).ToList();


                    // Every index writes the same key, so the entry ends with the last mapping's
                    // name, with its index appended when there is more than one. Mappings [wall,
                    // roof] give wall0 and then roof1, and roof1 is kept. A name with no mappings
                    // gets no entry.
                    for (int idx = 0; idx < simscaleGeometries.Count; idx++)
                    {
                        var currentGeo = simscaleGeometries[idx];
                        if (simscaleGeometries.Count > 1)
                        {
                            currentGeo += (idx).ToString();
                        }
                        entities[geomItemName] = currentGeo;
                    }
                }
                logger.Info("entities: " + String.Join(",", entities.Values.ToList()));
            }
            catch (ApiException e)
            {
                // Partial results are dropped, so a failure in the base pass returns an empty
                // entities map.
                entities = new Dictionary<string, string>();
                message = Utilities.FormatSimscaleError(e.Message);
                logger.Error(message);
                return false;
            }

            message = "Successfully read Geometry Entities";
            logger.Info(message);

            //repeat for each addiotnal scenario
            foreach (var items in scenarioGeometryIDs)
            {
                string scenarioName = items.Key;
                Guid? scenarioGeometryId = items.Value;

                var scenarioCombinedGeometries = new List<string>();
                var scenarioEnts = new Dictionary<string, string>();
                //get the names of geometry and vegetation
                foreach (CORE.CFD.Kernel.Geometry geomItem in caseCompiled.Geometries)
                {
                    // Items whose Type contains the first entry of the Kernel's TypeNames are left
                    // out of the scenario's list; the scenario's own items are added after the
                    // shared ones.
                    if (!geomItem.Attributes.Type.Contains(CORE.CFD.Kernel.Utilities.TypeNames[0]) && !geomItem.Attributes.Type.Contains(CORE.CFD.Kernel.Utilities.TypeNames[0]))
                    {
                        scenarioCombinedGeometries.Add(geomItem.Attributes.Name);
                    }
                }
                foreach (Vegetation vegMItem in caseCompiled.Vegetations)
                {
                    if (!vegMItem.Attributes.Type.Contains(CORE.CFD.Kernel.Utilities.TypeNames[0]) && !vegMItem.Attributes.Type.Contains(CORE.CFD.Kernel.Utilities.TypeNames[0]))
                    {
                        scenarioCombinedGeometries.Add(vegMItem.Attributes.Name);
                    }
                }
                // A scenario ID whose name is missing from AdditionalScenarios still gets the
                // filtered shared items.
                if (caseCompiled.AdditionalScenarios.ContainsKey(scenarioName))
                {
                    foreach (var geomItems in caseCompiled.AdditionalScenarios[scenarioName])
                    {
                        scenarioCombinedGeometries.Add(geomItems.Attributes.Name);
                    }
                }

                var scenarioSimscaleGeometries = new List<string>();
                try
                {
                    foreach (var geomItemName in scenarioCombinedGeometries)
                    {
                        // The export names the scenario's own bodies "<scenario>-<name>", the
                        // shared ones "<name>"; the entity stays keyed by the case name.
                        List<string> geomsToGet = new List<string> { geomItemName, scenarioName + "-" + geomItemName };

                        scenarioSimscaleGeometries = (geometryApi.GetGeometryMappings(projectId, scenarioGeometryId, 100, 1, "face", geomsToGet))
                            .Embedded.Select(mapping => mapping.Name).ToList();


                        for (int idx = 0; idx < scenarioSimscaleGeometries.Count; idx++)
                        {
                            var currentGeo = scenarioSimscaleGeometries[idx];
                            if (scenarioSimscaleGeometries.Count > 1)
                            {
                                currentGeo += (idx).ToString();
                            }
                            // This follows the same last-write rule as the base pass, so each case
                            // name keeps one face name.
                            scenarioEnts[geomItemName] = currentGeo;
                        }
                        // The same dictionary object is stored again for every name. A scenario
                        // with an empty name list therefore gets no entry in scenarioEntities.
                        scenarioEntities[scenarioName] = scenarioEnts;
                    }
                    logger.Info("entities: " + String.Join(",", scenarioEnts.Values.ToList()));
                }
                catch (ApiException e)
                {
                    message = Utilities.FormatSimscaleError(e.Message);
                    logger.Error(message);
                    return false;
                }

                message = String.Format("Successfully read Geometry Entities for Scenario {0}", scenarioName);
                logger.Info(message);
            }

            return true;
        }
    }
        
}
