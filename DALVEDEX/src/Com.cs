using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using CA.Common;
using ICA;
using Newtonsoft.Json.Linq;

namespace DALVEDEX
{
    public class Com
    {
        public static Dictionary<string, string> VersionDict = new Dictionary<string, string>();

        /// <summary>
        /// The plug-in DLLs in folderName; the System*.dll files beside them are what FrmCALO's
        /// AssemblyResolve loads from there.
        /// </summary>
        public static List<string> GetComponentFiles(string folderName)
        {
            Directory.CreateDirectory(folderName);
            return new DirectoryInfo(folderName).GetFiles("*.dll")
                .Where(f => !f.Name.StartsWith("System", StringComparison.OrdinalIgnoreCase))
                .Select(f => f.FullName).ToList();
        }

        /// <summary>
        /// The ICAInterface object in the DLL, or null.
        /// </summary>
        public static ICAInterface GetCAObjInOneDLL(string assemblyFileName)
        {
            try
            {
                Assembly assembly = Assembly.LoadFrom(assemblyFileName);
                Type type = assembly.GetTypes().FirstOrDefault(t => typeof(ICAInterface).IsAssignableFrom(t));
                return type == null ? null : assembly.CreateInstance(type.FullName) as ICAInterface;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// LastVersion.json: version, discas, and the version required of each plug-in by its Id.
        /// </summary>
        public static Dictionary<string, string> GetLastVersionDictFromRemote()
        {
            return GetDictFromRemote("LastVersion.json");
        }

        /// <summary>
        /// Config.json: each issuer's allowed plug-in Ids.
        /// </summary>
        public static Dictionary<string, string> GetConfigDictFromRemote()
        {
            return GetDictFromRemote("Config.json");
        }

        private static Dictionary<string, string> GetDictFromRemote(string fileName)
        {
            try
            {
                JObject jsonObj = JObject.Parse(HttpHelper.HttpGet("http://updates.example/" + fileName, ""));
                return jsonObj.Properties().ToDictionary(p => p.Name.ToLower(), p => p.Value.ToString());
            }
            catch { return null; }
        }

        /// <summary>
        /// The name to show for a CA type that is not installed: "&lt;type&gt;_name" in
        /// LastVersion.json, else the type itself.
        /// </summary>
        public static string GetCaNameByType(string type)
        {
            string key = type.ToLower() + "_name";
            return VersionDict != null && VersionDict.ContainsKey(key) ? VersionDict[key] : type;
        }
    }
}
