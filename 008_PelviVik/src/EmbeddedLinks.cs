using System.Reflection;
using System.IO;

namespace PelviVik {
    internal static class EmbeddedLinks {
        internal static string informationLink { get; private set; }
        internal static string modAssistantLink { get; private set; }

        static private string GetLink ( string s ) {
            if ( !s.StartsWith( "https://" ) ) {
                return "";
            }
            var idx = s.IndexOf ( '\0' );
            if ( idx != -1 ) {
                s = s.Substring ( 0, idx );
            }
            return s.Trim ();
        }

        static private bool InitializeEmbeddedLinks () {
            using ( Stream stream = Assembly.GetExecutingAssembly ().GetManifestResourceStream ( Plugin.name + ".EmbeddedLinks.EmbeddedLinks.txt" ) ) {
                using ( StreamReader reader = new StreamReader ( stream ) ) {
                    informationLink = GetLink ( reader.ReadLine () );
                    modAssistantLink = GetLink ( reader.ReadLine () );
                    return true;
                }
            }
        }
        /// <summary>
        /// The only job of this static field is to have its initializer run
        /// InitializeEmbeddedLinks.
        /// </summary>
        static private bool _ = InitializeEmbeddedLinks ();
    }
}
