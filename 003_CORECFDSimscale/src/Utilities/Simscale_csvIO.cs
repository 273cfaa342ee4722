/*
 * Uploads CSV tables from a case's export folder to SimScale storage and imports them into a
 * project as tables. UploadCSV and ImportCSV handle a single file each. The probe-point pair keys
 * files by the number at the end of each file name, and the ABL inlet pair keys them by the
 * position of each wind direction in the case settings. Each upload method's storage IDs are the
 * input of the matching import method, so uploads must come first. The probe methods skip failed
 * files and still return true, while the ABL methods stop at the first failure.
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
    /// Static members only, with no fields; results pass between calls through out parameters.
    /// </summary>
    class Simscale_csvIO
    {
        /// <summary>
        /// Upload all CSV Probe Points Files
        /// </summary>
        /// <param name="caseCompiled"></param>
        /// <param name="storageApi"></param>
        /// <param name="restClient"></param>
        /// <param name="logger"></param>
        /// <returns></returns>
        public static bool UploadProbePoints(CaseCompiled caseCompiled, StorageApi storageApi, RestClient restClient, Logger logger, out Dictionary<string, string> storageIds, out string message)
        {

            storageIds = new Dictionary<string, string>();
            string storageId = "";
            string probeNumber = "";
            string geometrycsvPath = Path.Combine(caseCompiled.ExportPath, "Geometry");

            int counter = 0;
            // Only files directly in ExportPath/Geometry whose path contains "probeTable" are
            // taken. Subfolders are not searched, and a missing folder makes GetFiles throw.
            foreach (var file in Directory.GetFiles(geometrycsvPath))
            {
                if (file.Contains("probeTable"))
                {
                    // The key is the text after the last underscore of the name before its first
                    // dot: "probeTable_3.csv" gives "3". A name with no underscore yields the
                    // whole stem, so "probeTable.csv" gives "probeTable".
                    string[] probeSplit = Path.GetFileName(file).Split('.')[0].Split('_');
                    probeNumber = probeSplit[probeSplit.Length - 1];
                    if (UploadCSV(caseCompiled, storageApi, restClient, file, "Probe Points " + probeNumber, logger, out storageId, out message))
                    {
                        // Two files that yield the same number share a key, and the later upload's
                        // ID replaces the earlier one.
                        storageIds[probeNumber] = storageId;
                        counter++;
                    }
                }
            }

            // Returns true whatever the count and overwrites the message of any failed file, so
            // skipped files show only in the count and in the keys missing from storageIds.
            message = String.Format("Succesfully uploaded {0} Probe Files", counter);
            logger.Info(message);

            return true;
        }

        /// <summary>
        /// Import into project all CSV Probe Points Files
        /// </summary>
        /// <param name="tableImportApi"></param>
        /// <param name="projectId"></param>
        /// <param name="storageIds"></param>
        /// <param name="logger"></param>
        /// <returns></returns>
        public static bool ImportProbePoints(TableImportsApi tableImportApi, string projectId, Dictionary<string, string> storageIds, Logger logger, out Dictionary<string, Guid?> tableIds, out string message)
        {
            tableIds = new Dictionary<string, Guid?>();
            Guid? tableId = null;
            int counter = 0;
            foreach (var kvp in storageIds)
            {
                // Failed imports are skipped, so tableIds can hold fewer keys than storageIds,
                // with the same keys where present.
                if (ImportCSV(tableImportApi, projectId, kvp.Value, "Probe Points " + kvp.Key, logger, out tableId, out message))
                {
                    tableIds[kvp.Key] = tableId;
                    counter++;
                }
            }

            message = String.Format("Succesfully imported {0} Probe Files", counter);
            return true;
        }

        /// <summary>
        /// Upload ABL Inlet Velocity and Turbulent Intensities
        /// </summary>
        /// <param name="caseCompiled"></param>
        /// <param name="storageApi"></param>
        /// <param name="restClient"></param>
        /// <param name="logger"></param>
        /// <param name="storageIdsVelocity"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public static bool UploadABLinlet(CaseCompiled caseCompiled, StorageApi storageApi, RestClient restClient, Logger logger, out List<string> storageIdsVelocity, out string message)
        {
            string abl_dir = Path.Combine(caseCompiled.ExportPath, "ABLinlet");
            string filePath = "";
            string storageId = "";
            storageIdsVelocity = new List<string>();

            // File names follow the wind direction names: a direction named N needs
            // ABLinlet/inletABL_N.csv. The first missing or failed file returns false, with
            // storageIdsVelocity holding only the earlier IDs.
            for (int i = 0; i < caseCompiled.Domain.Settings.WindDirections.Count; i++)
            {
                var dir = caseCompiled.Domain.Settings.WindDirections[i].Name;
                filePath = Path.Combine(abl_dir, "inletABL_" + dir + ".csv");
                if (!UploadCSV(caseCompiled, storageApi, restClient, filePath, "Inlet Velocity " + dir, logger, out storageId, out message))
                {
                    return false;
                }
                storageIdsVelocity.Add(storageId);
            }

            message = "Successfully uploaded all ABL inlet velocity and turbulent intensities";
            logger.Info(message);
            return true;
        }

        /// <summary>
        /// Import ABL Inlet Velocity and Turbulent Intensities
        /// </summary>
        /// <param name="caseCompiled"></param>
        /// <param name="tableImportApi"></param>
        /// <param name="projectId"></param>
        /// <param name="storageIdsVelocity"></param>
        /// <param name="logger"></param>
        /// <param name="velocityTableIds"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public static bool ImportABLinlet(CaseCompiled caseCompiled, TableImportsApi tableImportApi, string projectId, List<string> storageIdsVelocity, Logger logger, out List<Guid?> velocityTableIds, out string message)
        {
            string storageId = "";
            Guid? tableId = null;
            velocityTableIds = new List<Guid?>();

            for (int i = 0; i < caseCompiled.Domain.Settings.WindDirections.Count; i++)
            {
                var dir = caseCompiled.Domain.Settings.WindDirections[i].Name;
                // The i-th ID is taken to belong to the i-th wind direction, so the list must come
                // from UploadABLinlet for the same case and direction order. A shorter list throws
                // ArgumentOutOfRangeException.
                storageId = storageIdsVelocity[i];
                if (!ImportCSV(tableImportApi, projectId, storageId, "Inlet Velocity " + dir, logger, out tableId, out message))
                {
                    return false;
                }
                velocityTableIds.Add(tableId);
            }

            message = "Successfully imported all ABL inlet velocity and turbulent intensities";
            logger.Info(message);
            return true;
        }

        /// <summary>
        /// caseCompiled is not read here. dataType only labels the log lines and the message, and
        /// storageId is empty on every failure path.
        /// </summary>
        public static bool UploadCSV(CaseCompiled caseCompiled, StorageApi storageApi, RestClient restClient, string csvFile, string dataType, Logger logger,out string storageId, out string message )
        {
            // Checked first so that a missing file uses up no storage slot.
            if (!File.Exists(csvFile))
            {
                message = String.Format("No {0} found.", dataType);
                var e = new FileNotFoundException(message);
                logger.Error(e);
                storageId = "";
                return false;
            }

            try
            {
                var storage = storageApi.CreateStorage();
                storageId = storage.StorageId;
                var request = new RestRequest(storage.Url, Method.PUT);
                request.AddParameter("application/octet-stream", File.ReadAllBytes(csvFile), ParameterType.RequestBody);
                // RestSharp reports transport and HTTP failures on the response rather than as
                // ApiException, so a failed byte upload is turned into a failure here.
                var response = restClient.Execute(request);
                if (!response.IsSuccessful)
                {
                    message = String.Format("Upload of {0} failed: {1}", dataType, response.ErrorMessage ?? response.StatusDescription);
                    logger.Error(message);
                    storageId = "";
                    return false;
                }
                logger.Info("{data} storageId: {id}", dataType, storageId);
            }
            catch (ApiException e)
            {
                message = Utilities.FormatSimscaleError(e.Message);
                logger.Error(message);
                storageId = "";
                return false;
            }
            message = String.Format("Successfully uploaded {0}", dataType);
            logger.Info(message);

            return true;
        }

        public static bool ImportCSV(TableImportsApi tableImportApi, string projectId, string storageId, string dataType, Logger logger, out Guid? tableId, out string message)
        {
            // Import Resource
            var tableImportRequest = new TableImportRequest(new TableImportRequestLocation(storageId));
            try
            {
                var tableImport = tableImportApi.ImportTable(projectId, tableImportRequest);
                tableId = tableImport.TableId;
            }
            catch (ApiException e)
            {
                message = Utilities.FormatSimscaleError(e.Message);
                logger.Error(message);
                tableId = null;
                return false;
            }
            message = String.Format("Successfully imported {0}", dataType);
            logger.Info(message);

            return true;
        }
    }
}
