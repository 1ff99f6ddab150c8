/*
 * Reads two links, one per line, from an embedded text resource during static initialization and
 * exposes them as properties that only this class can set.
 */
using System.IO;
using System.Reflection;

namespace LanvaLio
{
    internal static class EmbeddedLinks
    {
        internal static string informationLink
        {
            get; private set;
        }

        internal static string modAssistantLink
        {
            get; private set;
        }


        private static string GetLink(string s)
        {
            // Null or non-https lines, such as a missing second line, become "".
            if (s == null || !s.StartsWith("https://")) return "";
            int index = s.IndexOf('\0');
            if (index != -1)
            {
                s = s.Substring(0, index);
            }
            return s.Trim();
        }

        private static bool InitializeEmbeddedLinks()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            using (Stream resourceStream = assembly.GetManifestResourceStream(Plugin.name + ".EmbeddedLinks.EmbeddedLinks.txt"))
            using (StreamReader streamReader = new StreamReader(resourceStream))
            {
                // The first line is the information link and the second is the mod assistant link.
                informationLink = GetLink(streamReader.ReadLine());
                modAssistantLink = GetLink(streamReader.ReadLine());
                return true;
            }
        }


        /// <summary>
        /// Its initializer runs the loader once, before either property is first read.
        /// </summary>
        private static readonly bool _ = InitializeEmbeddedLinks();


    }

}
