// Stand-in for the maker's SDK config files (CP_SDK.Config.JsonConfig): one JSON file a config under
// UserData/, read on first use, written by Save.
using System;
using System.IO;
using Newtonsoft.Json;

namespace CP_SDK.Config
{
    public abstract class JsonConfig<T> where T : JsonConfig<T>, new()
    {
        private static T m_Instance;

        public static T Instance
        {
            get
            {
                if (m_Instance == null)
                {
                    T l_Config = new T();
                    bool l_OnCreation = !File.Exists(l_Config.FilePath);
                    if (!l_OnCreation)
                        JsonConvert.PopulateObject(File.ReadAllText(l_Config.FilePath), l_Config);

                    m_Instance = l_Config;
                    l_Config.OnInit(l_OnCreation);
                    if (l_OnCreation)
                        l_Config.Save();
                }
                return m_Instance;
            }
        }

        public abstract string GetRelativePath();

        protected virtual void OnInit(bool p_OnCreation) { }

        private string FilePath => Path.Combine(Environment.CurrentDirectory, "UserData", GetRelativePath() + ".json");

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(this, Formatting.Indented));
        }
    }
}
