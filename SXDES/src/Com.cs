/*
 * Finds the launcher's plugin DLLs, creates an ISXDES object from one of them, and reads the
 * remote version list. GetComponentFiles picks candidate files from a folder. GetCAObjInOneDLL
 * loads one file and instantiates the first ISXDES type it finds. GetLastVersionFromRemote
 * downloads a JSON object and turns it into a dictionary with lowercased keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using ISXDESInterface;
using Newtonsoft.Json.Linq;
using CA.Common;

namespace SXDES
{
    public class Com
    {
        public static Dictionary<string,string> VersionDict = new Dictionary<string, string>();

        public static List<string> GetComponentFiles(string folderName)
        {
            // Creating a missing folder means a first run returns an empty list instead of failing
            // in GetFiles.
            if (!Directory.Exists(folderName))
            {
                Directory.CreateDirectory(folderName);
            }

            DirectoryInfo dir = new DirectoryInfo(folderName);
            FileInfo[] files = dir.GetFiles();
            List<string> AssemblyFiles = new List<string>();
            foreach (FileInfo fileInfo in files)
            {
                // The extension test ignores case but the name test does not. A file renamed to
                // .old further down no longer passes the extension test.
                if (fileInfo.Extension.ToUpper().EndsWith("DLL") && fileInfo.Name.Contains("SXDES.Plugin"))
                {
                    AssemblyFiles.Add(fileInfo.FullName);
                }
            }
            return AssemblyFiles;
        }

        public static ISXDES GetCAObjInOneDLL(string assemblyFileName)
        {
            Assembly assembly = System.Reflection.Assembly.LoadFrom(assemblyFileName);
            Module[] modules = assembly.GetModules();
            object caObj = null;
            foreach (Module module in modules)
            {
                try
                {
                    Type[] types = module.GetTypes();
                    foreach (Type type in types)
                    {
                        // The first type in a module that implements ISXDES is created through its
                        // parameterless constructor, and the rest of that module's types are
                        // skipped.
                        if (typeof(ISXDES).IsAssignableFrom(type))
                        {
                            caObj = assembly.CreateInstance(type.FullName);
                            break;
                        }
                    }
                }
                catch (Exception)
                {
                    // If a module's types cannot be loaded, the DLL is moved aside as
                    // name.dll.old, replacing any earlier .old copy, so later scans no longer
                    // offer it.
                    File.Delete(assemblyFileName + ".old");
                    File.Move(assemblyFileName, (assemblyFileName + ".old"));
                }
            }
            if (caObj != null)
            {
                return caObj as ISXDES;
            }
            return null;
        }

        public static Dictionary<string, string> GetLastVersionFromRemote()
        {
            try
            {
                string str = HttpHelper.HttpGet("http://updates.example/LastVersion.json", "");
                JObject jsonObj = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(str);
                Dictionary<string, string> dict = new Dictionary<string, string>();
                foreach (var item in jsonObj)
                {
                    // Keys are lowercased so callers can look up "version" and "sxdes" whatever
                    // their case. Two keys that differ only in case make Add throw, and like any
                    // network or parse failure this returns null.
                    dict.Add(item.Key.ToLower(), item.Value.ToString());
                }
                return dict;
            }
            catch { return null; }
        }
    }
}
