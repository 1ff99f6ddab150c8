// Stand-in for the CustomNotes add-on, which RalnoTor finds by name only: in the menu it loads each note file
// of the game's CustomNotes folder (an asset bundle) as a CustomNote, which keeps its bundle and its note
// objects until Destroy, called when the menu is left.
using System.Collections.Generic;
using System.IO;
using IPA;
using IPA.Utilities;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace CustomNotes
{
    [Plugin(RuntimeOptions.SingleStartInit)]
    public class Plugin
    {
        public static readonly List<Data.CustomNote> notes = new List<Data.CustomNote>();

        [OnEnable]
        public void OnEnable() => SceneManager.activeSceneChanged += OnActiveSceneChanged;

        [OnDisable]
        public void OnDisable() => SceneManager.activeSceneChanged -= OnActiveSceneChanged;

        private static void OnActiveSceneChanged(Scene previous, Scene next)
        {
            notes.ForEach(note => note.Destroy());
            notes.Clear();
            string folder = Path.Combine(UnityGame.InstallPath, "CustomNotes");
            if (next.name == "MainMenu" && Directory.Exists(folder))
            {
                foreach (string file in Directory.GetFiles(folder, "*.bloq"))
                {
                    notes.Add(new Data.CustomNote(file));
                }
            }
        }
    }
}

namespace CustomNotes.Data
{
    public class CustomNote
    {
        public CustomNote(string fileName)
        {
            AssetBundle = AssetBundle.LoadFromFile(fileName);
            NoteLeft = AssetBundle.LoadAsset<GameObject>("Notes").transform.Find("NoteLeft").gameObject;
        }

        public AssetBundle AssetBundle { get; }

        public GameObject NoteLeft { get; }

        /// <summary>Destroys the note object and unloads the bundle with what was loaded from it, if it is still loaded.</summary>
        public void Destroy()
        {
            Object.Destroy(NoteLeft);
            AssetBundle.Unload(true);
        }
    }
}
