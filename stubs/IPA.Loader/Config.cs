// Stand-in for the mod loader's config objects: one Config a plug-in, named after its assembly.
namespace IPA.Config
{
    public class Config
    {
        internal Config(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}

namespace IPA.Config.Stores
{
    /// <summary>Holds the loader's config-store extensions; the mods of this stage only name its namespace.</summary>
    public static class GeneratedStore
    {
    }
}
