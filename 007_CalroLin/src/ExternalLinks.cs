/*
 * Reads two links from an embedded text resource when the class is first used: the first line
 * becomes ReadMeLink and the second becomes ModAssistantLink. The static loaded field runs
 * LoadLinks during type initialization, so both properties are set before any caller can read
 * them.
 */
using System.IO;
using System.Reflection;
using CalroLin;
internal static class ExternalLinks
{
    private static string readMeLink;
    private static string modAssistantLink;
    internal static string ReadMeLink
    {
        get => readMeLink;
        private set => readMeLink = value;
    }
    internal static string ModAssistantLink
    {
        get => modAssistantLink;
        private set => modAssistantLink = value;
    }
    private static string Clean(string line)
    {
        if (line.StartsWith("https://"))
        {
            int nulIndex = line.IndexOf('\0');
            if (nulIndex != -1)
                line = line.Substring(0, nulIndex);
            else
                return "";
        }
        return line.Trim();
    }
    private static bool LoadLinks()
    {
        bool ret = false;
        using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(Plugin.name + ".EmbeddedLinks.EmbeddedLinks.txt"))
        using (StreamReader streamReader = new StreamReader(stream))
        {
            ReadMeLink = Clean(streamReader.ReadLine());
            ModAssistantLink = Clean(streamReader.ReadLine());
            ret = true;
        }
        return ret;
    }
    private static bool loaded = LoadLinks();
}
