/*
 * Reads the offers configuration from the sandbox copy of offers.json, copying the file from the
 * bundle when it is missing, and turns its JSON into OfferModel arrays. The JSON is an object
 * whose ver field selects a parser from a static table and whose data field is handed to that
 * parser. The table is filled once, in the static constructor, with a parser for version 1. Each
 * failure detected here is logged and surfaces as null.
 */
using System;
using System.Collections.Generic;
using Assets.Modules.utils.FileUtils;
using Assets.modules.utils.Json;
using UnityEngine;

namespace Sales
{
    public static class OfferModelVersionUtility
    {
        public const string JSON_FILE_NAME = "offers.json";
        public const string JSON_VERSION_KEY = "ver";
        public const string JSON_DATA_KEY = "data";

        static OfferModelVersionUtility()
        {
            // The keys are boxed ints. The lookup in FromJson also boxes an int version, so keys
            // match by value.
            var parseMethodsByVersion = new Dictionary<object, object>();
            parseMethodsByVersion.Add(1, new OffersJsonParser_v1());
        
            OfferModelVersionUtility.parseMethodsByVersion = parseMethodsByVersion;
        }

        private static readonly Dictionary<object, object> parseMethodsByVersion;

        public static void ReadFromSandBox(Action<object> onRead)
        {
            string filePath = FileUtils.GetSandBoxPathToFile(JSON_FILE_NAME);
            if (!System.IO.File.Exists(filePath))
            {
                // After a successful copy the method calls itself, so the second pass takes the
                // branch where the file exists and reads it.
                CopyToSandBox((bool result) =>
                {
                    if (!result)
                    {
                        LogError("Failed to copy offers json to sandbox");
                        onRead(null);
                    }
                    else
                    {
                        ReadFromSandBox(onRead);
                    }
                });
            }
            else
            {
                var args = new FileUtils.FileUtilsOpArgs(FileUtils.StorageType.sandbox, string.Empty, JSON_FILE_NAME, FileUtils.FileContentType.textData);
                FileUtils.ReadFile(args, onRead);
            }
        }
        
        public static void CopyToSandBox(Action<bool> onCopied)
        {
            var pathFromBundle = FileUtils.GetBundlePathToFile(JSON_FILE_NAME);
            var savePathToSandBox = FileUtils.GetSandBoxPathToFile(JSON_FILE_NAME);
            FileUtils.CopyFileFromBundleToSandbox(pathFromBundle, savePathToSandBox, true, onCopied);
        }
        
        public static OfferModel[] FromJson(string jsonString)
        {
            var jsonNode = JSON.Parse(jsonString);
            if (jsonNode == null)
            {
                LogError("Failed to parse json");
                return null;
            }
            
            return FromJson(jsonNode);
        }
        
        public static OfferModel[] FromJson(JSONNode json)
        {
            // A missing ver field, or one whose integer value is 0, is rejected, so usable
            // versions are nonzero.
            if (!json.ContainsKey(JSON_VERSION_KEY) || json[JSON_VERSION_KEY].AsInt == 0)
            {
                LogError("json doesnt have version");
                return null;
            }

            if (!json.ContainsKey(JSON_DATA_KEY) || json[JSON_DATA_KEY] == null)
            {
                LogError("json doesnt have data");
                return null;
            }
            
            int version = json[JSON_VERSION_KEY].AsInt;
            // For example, ver 1 dispatches the data node to OffersJsonParser_v1, while ver 2 is
            // logged as unsupported and yields null.
            if (!parseMethodsByVersion.ContainsKey(version))
            {
                LogError("unsupported json version " + version);
                return null;
            }
            
            // Registered values have to be OffersJsonParser instances, because the as cast gives
            // null for anything else.
            OfferModel[] result = (parseMethodsByVersion[version] as OffersJsonParser).JsonToModelsArray(json[JSON_DATA_KEY]);
            
            return result;
        }
        
        private static void LogError(string errorString)
        {
            DebugConsole.Log(errorString, LogType.Error, false);
        }
    }
}
