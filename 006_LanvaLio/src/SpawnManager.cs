using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using PelviVik;
using LanvaLio;

/// <summary>
/// Keeps every note, bomb, obstacle and slider the level spawns, with the song times at which it came onto
/// the track and left it, so a jump in song time brings back what was there at that time and takes away
/// what was not.
/// </summary>
internal class SpawnManager : MonoBehaviourSingleton<SpawnManager>
{
    private enum Kind
    {
        Note,
        Bomb,
        Obstacle,
        Slider
    }

    private class Spawned
    {
        public Kind kind;
        public BeatmapDataItem item;
        public object spawnData;
        public float rotation;
        // Null while the object is not on the track.
        public MonoBehaviour controller;
        public float spawnTime;
        // When it has flown past the player.
        public float passTime;
        // When it was cut, missed or despawned by the game; infinity while that has not happened.
        public float endTime = float.PositiveInfinity;
        public float cutTime = -1f;
    }

    private readonly List<Spawned> _spawned = new List<Spawned>();
    private readonly Dictionary<BeatmapDataItem, Spawned> _byItem = new Dictionary<BeatmapDataItem, Spawned>();
    private readonly Dictionary<MonoBehaviour, Spawned> _byController = new Dictionary<MonoBehaviour, Spawned>();

    private AudioTimeSyncController _audioTimeSyncController;
    private BeatmapObjectManager _beatmapObjectManager;
    private BeatmapCallbacksController _beatmapCallbacksController;
    private Dictionary<float, CallbacksInTime> _callbacksInTimes;

    // The song time the objects were last brought to.
    private float _time;
    // Set while this class despawns an object itself, so the despawn is not taken for a cut or a miss.
    private bool _despawning;

    public bool IsInitialized { get; private set; }

    public bool Initialize()
    {
        Deactivate();

        _audioTimeSyncController = BeatSaber.audioTimeSyncController;
        _beatmapObjectManager = BeatSaber.beatmapObjectManager;

        if (_audioTimeSyncController == null || _beatmapObjectManager == null || BeatSaber.beatmapObjectSpawnController == null ||
            !GameObjects.FindField(BeatSaber.beatmapObjectSpawnController, "_beatmapCallbacksController", out _beatmapCallbacksController) ||
            !GameObjects.FindField(_beatmapCallbacksController, "_callbacksInTimes", out _callbacksInTimes))
        {
            Plugin.Log($"Failed initializing {nameof(SpawnManager)}: _audioTimeSyncController={_audioTimeSyncController}, _beatmapObjectManager={_beatmapObjectManager}");
            return false;
        }

        _time = _audioTimeSyncController.songTime;
        IsInitialized = true;

        Plugin.Log($"{nameof(SpawnManager)} initialized");

        return true;
    }

    public void Deactivate()
    {
        IsInitialized = false;
        _spawned.Clear();
        _byItem.Clear();
        _byController.Clear();
    }

    public void AddNote(NoteController noteController, BeatmapObjectSpawnMovementData.NoteSpawnData noteSpawnData, float rotation, bool respawned)
    {
        // The game passes respawned false; a note spawned again after a rewind carries the same note data
        // and is joined to its old entry by it either way.
        var noteData = noteController.noteData;
        Add(noteController is BombNoteController ? Kind.Bomb : Kind.Note, noteController, noteData, noteSpawnData, rotation, noteData.time + noteSpawnData.jumpDuration * 0.5f);
    }

    public void AddObstacle(ObstacleController obstacleController, BeatmapObjectSpawnMovementData.ObstacleSpawnData obstacleSpawnData, float rotation)
    {
        var obstacleData = obstacleController.obstacleData;
        Add(Kind.Obstacle, obstacleController, obstacleData, obstacleSpawnData, rotation, obstacleData.time + obstacleData.duration + obstacleSpawnData.jumpDuration * 0.5f);
    }

    public void AddSlider(SliderController sliderController, BeatmapObjectSpawnMovementData.SliderSpawnData sliderSpawnData, float rotation)
    {
        var sliderData = sliderController.sliderData;
        Add(Kind.Slider, sliderController, sliderData, sliderSpawnData, rotation, sliderData.tailTime + sliderSpawnData.jumpDuration * 0.5f);
    }

    private void Add(Kind kind, MonoBehaviour controller, BeatmapDataItem item, object spawnData, float rotation, float passTime)
    {
        if (!_byItem.TryGetValue(item, out var spawned) || spawned.controller != null)
        {
            spawned = new Spawned
            {
                kind = kind,
                item = item,
                spawnData = spawnData,
                rotation = rotation,
                // Taken from the item, not from the moment it came, so an item spawned late after a seek
                // still counts from when the callbacks would have spawned it.
                spawnTime = item.time - SpawnAheadTime(),
                passTime = passTime
            };
            _spawned.Add(spawned);
            _byItem[item] = spawned;
        }

        spawned.controller = controller;
        _byController[controller] = spawned;
    }

    public void HandleNoteMissed(NoteController noteController) => Gone(noteController);

    public void RemoveBomb(NoteController noteController) => Gone(noteController);

    public void RemoveObstacle(ObstacleController obstacleController) => Gone(obstacleController);

    public void RemoveSlider(SliderController sliderController) => Gone(sliderController);

    public void UpdateNoteSongTime(NoteController noteController) => SetCutTime(noteController, _audioTimeSyncController.songTime);

    public void UpdateBombSongTime(NoteController noteController) => SetCutTime(noteController, _audioTimeSyncController.songTime);

    public void ResetNoteSongTime(NoteController noteController) => SetCutTime(noteController, -1f);

    public void ResetBombSongTime(NoteController noteController) => SetCutTime(noteController, -1f);

    private void SetCutTime(NoteController noteController, float cutTime)
    {
        if (_byController.TryGetValue(noteController, out var spawned))
            spawned.cutTime = cutTime;
    }

    /// <summary>
    /// The game despawned the object: it left the track when it was cut, or now.
    /// </summary>
    private void Gone(MonoBehaviour controller)
    {
        if (!_byController.Remove(controller, out var spawned))
            return;

        spawned.controller = null;
        if (!_despawning)
            spawned.endTime = spawned.cutTime >= 0f ? spawned.cutTime : _audioTimeSyncController.songTime;
    }

    public IEnumerable<NoteController> GetActiveNotes()
    {
        return _spawned.Where(x => x.kind == Kind.Note && x.controller != null).Select(x => (NoteController)x.controller).ToArray();
    }

    /// <summary>
    /// Scrubbing forward: what had left the track before the last update cannot come back, so only the
    /// rest is looked at.
    /// </summary>
    public void UpdateNotesLoose(float songTime) => Reconcile(songTime, true, true);

    /// <summary>
    /// Scrubbing backward: every note is looked at, since cut or missed notes come back.
    /// </summary>
    public void UpdateNotesStrict(float songTime) => Reconcile(songTime, true, false);

    /// <summary>
    /// Brings every kind of object to songTime. The callbacks first spawn what lies ahead, as they only
    /// go forward; a step forward no longer than maxTimeScale is then taken loosely, anything else
    /// strictly.
    /// </summary>
    public void UpdateAll(float songTime, float maxTimeScale)
    {
        _beatmapCallbacksController.ManualUpdate(songTime);
        Reconcile(songTime, false, songTime >= _time && songTime - _time <= maxTimeScale);
    }

    /// <summary>
    /// After a seek the callbacks spawn at once everything up to the new time; what of it had already
    /// flown past by then is taken off the track.
    /// </summary>
    public void RefreshNoteTimings() => Reconcile(_audioTimeSyncController.songTime, false, false);

    /// <summary>
    /// Hands the track back to the game at songTime before play goes on: the callbacks go back to where
    /// they stand at that time, undoing each event they pass as the rewinder's callbacks do, what they will
    /// spawn again is dropped here, the rest is brought to the time.
    /// </summary>
    public void ProcessCallbacks(float songTime)
    {
        foreach (var callbacksInTime in _callbacksInTimes.Values)
        {
            var node = callbacksInTime.lastProcessedNode;
            for (; node != null && node.Value.time - callbacksInTime.aheadTime > songTime; node = node.Previous)
            {
                if (node.Value is BeatmapEventData beatmapEventData)
                {
                    var previous = beatmapEventData.previousSameTypeEventData ?? beatmapEventData.GetDefault(beatmapEventData);
                    if (previous != null)
                        callbacksInTime.CallCallbacks(previous);
                }
            }
            callbacksInTime.lastProcessedNode = node;
        }
        Reflection.SetField(_beatmapCallbacksController, "_prevSongTime", songTime);

        foreach (var spawned in _spawned.Where(x => x.spawnTime > songTime).ToArray())
        {
            if (spawned.controller != null)
                Despawn(spawned);
            _spawned.Remove(spawned);
            _byItem.Remove(spawned.item);
        }

        Reconcile(songTime, false, false);
    }

    /// <summary>
    /// Forgets the objects that have left the track, whose controllers the game has pooled for reuse.
    /// </summary>
    public void ClearPools()
    {
        foreach (var spawned in _spawned.Where(x => x.controller == null && EndTime(x) <= _time).ToArray())
        {
            _spawned.Remove(spawned);
            _byItem.Remove(spawned.item);
        }
    }

    public void DespawnAllDebris()
    {
        var poolForNoteDebris = BeatSaber.poolForNoteDebris;
        if (poolForNoteDebris == null)
            return;

        foreach (var pair in poolForNoteDebris.ToArray())
            pair.Value.Despawn(pair.Key);
    }

    private static float EndTime(Spawned spawned) => Mathf.Min(spawned.endTime, spawned.passTime);

    private float SpawnAheadTime() => _callbacksInTimes.Count > 0 ? _callbacksInTimes.Values.Max(x => x.aheadTime) : 0f;

    /// <summary>
    /// An object is on the track from its spawn time until it ends; loose skips what had already ended at
    /// the last update, as moving forward cannot bring it back.
    /// </summary>
    private void Reconcile(float songTime, bool notesOnly, bool loose)
    {
        foreach (var spawned in _spawned.ToArray())
        {
            if (notesOnly && spawned.kind != Kind.Note && spawned.kind != Kind.Bomb)
                continue;
            if (loose && spawned.controller == null && EndTime(spawned) <= _time)
                continue;

            var onTrack = spawned.spawnTime <= songTime && songTime < EndTime(spawned);
            if (onTrack && spawned.controller == null)
                Respawn(spawned);
            else if (!onTrack && spawned.controller != null)
                Despawn(spawned);
        }
        _time = songTime;
    }

    /// <summary>
    /// Spawned through the game, whose spawn joins the new controller to this entry by its item.
    /// </summary>
    private void Respawn(Spawned spawned)
    {
        switch (spawned.kind)
        {
            case Kind.Note:
            case Kind.Bomb:
                _beatmapObjectManager.SpawnNote((NoteData)spawned.item, (BeatmapObjectSpawnMovementData.NoteSpawnData)spawned.spawnData, spawned.rotation);
                break;
            case Kind.Obstacle:
                _beatmapObjectManager.SpawnObstacle((ObstacleData)spawned.item, (BeatmapObjectSpawnMovementData.ObstacleSpawnData)spawned.spawnData, spawned.rotation);
                break;
            case Kind.Slider:
                _beatmapObjectManager.SpawnSlider((SliderData)spawned.item, (BeatmapObjectSpawnMovementData.SliderSpawnData)spawned.spawnData, spawned.rotation);
                break;
        }
    }

    private void Despawn(Spawned spawned)
    {
        var controller = spawned.controller;
        _despawning = true;
        try
        {
            switch (spawned.kind)
            {
                case Kind.Note:
                case Kind.Bomb:
                    _beatmapObjectManager.Despawn((NoteController)controller);
                    break;
                case Kind.Obstacle:
                    _beatmapObjectManager.Despawn((ObstacleController)controller);
                    break;
                case Kind.Slider:
                    _beatmapObjectManager.Despawn((SliderController)controller);
                    break;
            }
            // The despawn patches tell Gone; this covers a despawn they did not see.
            Gone(controller);
        }
        finally
        {
            _despawning = false;
        }
    }
}
