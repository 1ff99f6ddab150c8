/*
 * Records head and saber poses during play into an array of frames at a fixed rate, indexed by
 * song time, and records note cuts into a list ordered by cut time so both can be looked up later.
 * Initialize must succeed before StartRecording has any effect. While recording and while the
 * audio controller is playing, Update samples the poses once per engine frame and RecordNoteCut
 * stores each cut. TryFindFrame and InterpolatePoses together yield a pose between two stored
 * frames. TryGetReplayNote finds a recorded cut by its exact time and note identity, starting from
 * the index of the previous lookup.
 */
using System;
using System.Collections.Generic;
using PelviVik;
using UnityEngine;

internal class ReplayRecorder : MonoBehaviourSingleton<
    ReplayRecorder>
{
    /// <summary>
    /// One sampled frame; Time is the frame index divided by FramesPerSecond, and a pose stays
    /// default when its transform was null.
    /// </summary>
    class FrameRecord
    {
        public float Time;

        public Pose HeadPose;

        public Pose LeftSaberPose;

        public Pose RightSaberPose;
    }

    /// <summary>
    /// Time is the song time of the cut and SongTime is the note's scheduled time; SongTime,
    /// together with color, direction, line index and layer, is what IsSameNote compares.
    /// </summary>
    class NoteRecord
    {
        public float Time;

        public float SongTime;

        public ColorType ColorType;

        public NoteCutDirection CutDirection;

        public int LineIndex;

        public NoteLineLayer LineLayer;

        public NoteCutInfo CutInfo;

        public Vector3 Position;

        public Quaternion Rotation;
    }

    private bool _isInitialized;

    private bool _isRecording;

    /// <summary>
    /// Index of the frame written last, or -1 after Initialize; TryFindFrame returns false until it
    /// is at least 0.
    /// </summary>
    private int _lastFrameIndex;

    /// <summary>
    /// Starts at int.MaxValue, and _maxFrameIndex starts at -1, so the first written frame sets
    /// both bounds.
    /// </summary>
    private int _minFrameIndex;

    private int _maxFrameIndex;

    private AudioTimeSyncController _audioTimeSyncController;

    private Transform _headTransform;

    /// <summary>
    /// A frame index is songTime * 50, so the default 30000 slots cover 600 seconds.
    /// </summary>
    private static readonly int FramesPerSecond = 50;

    /// <summary>
    /// Slots stay null until written, so the written range can have gaps.
    /// </summary>
    private FrameRecord[] _frames = new FrameRecord[30000];

    private List<NoteRecord> _notes = new List<NoteRecord>(8000);

    private Transform _leftSaberTransform;

    private Transform _rightSaberTransform;

    /// <summary>
    /// Cache of the index and time from the last successful lookup in TryGetReplayNote, used to
    /// avoid a full search when lookups move in small steps.
    /// </summary>
    private int _lastNoteIndex;

    private float _lastNoteTime;

    public bool IsInitialized => _isInitialized;

    /// <summary>
    /// Returns false and stays uninitialized if the time controller or head is missing, or if
    /// neither saber is active; an inactive saber is stored as null and skipped while sampling.
    /// </summary>
    public bool Initialize(bool reuseBuffer)
    {
        _isInitialized = false;
        _isRecording = false;
        _audioTimeSyncController = PelviVik.BeatSaber.audioTimeSyncController;
        _headTransform = PelviVik.BeatSaber.headTransform;
        _leftSaberTransform = (PelviVik.BeatSaber.saberManager.leftSaber.isActiveAndEnabled ? PelviVik.BeatSaber.saberManager.leftSaber.transform : null);
        _rightSaberTransform = (PelviVik.BeatSaber.saberManager.rightSaber.isActiveAndEnabled ? PelviVik.BeatSaber.saberManager.rightSaber.transform : null);
        if (_audioTimeSyncController == null || _headTransform == null || (_rightSaberTransform == null && _leftSaberTransform == null))
        {
            LanvaLio.Plugin.Log($"Failed initializing ReplayRecorder: _audioTimeSyncController={_audioTimeSyncController}, _headTransform={_headTransform}, _rightSaberTransform={_rightSaberTransform}, _leftSaberTransform={_leftSaberTransform}");
            return false;
        }
        // When the buffer is reused, its size stays as is and only the lookup cache is reset. In
        // both branches frames and notes are cleared below.
        if (reuseBuffer)
        {
            _lastNoteIndex = -1;
            _lastNoteTime = 0f;
        }
        else
        {
            // The cast applies before the multiply: a songLength of 125.4 gives (int)135.4 = 135,
            // so 6750 frames. The array only ever grows.
            int frameCount = (int)(_audioTimeSyncController.songLength + 10f) * FramesPerSecond;
            if (_frames.Length < frameCount)
            {
                _frames = new FrameRecord[frameCount];
            }
        }
        Array.Clear(_frames, 0, _frames.Length);
        _lastFrameIndex = -1;
        _minFrameIndex = int.MaxValue;
        _maxFrameIndex = -1;
        _notes.Clear();
        _isInitialized = true;
        LanvaLio.Plugin.Log("ReplayRecorder initialized");
        return true;
    }

    public void Deinitialize()
    {
        _isInitialized = false;
    }

    public void StartRecording()
    {
        if (_isInitialized)
        {
            _isRecording = true;
        }
    }

    public void StopRecording()
    {
        _isRecording = false;
    }

    /// <summary>
    /// The record is built before the state check, but it is stored only while the controller is
    /// Playing.
    /// </summary>
    public void RecordNoteCut(NoteController noteController, in NoteCutInfo noteCutInfo)
    {
        if (_isRecording)
        {
            float songTime = _audioTimeSyncController.songTime;
            NoteRecord noteRecord = new NoteRecord
            {
                Time = songTime,
                CutInfo = noteCutInfo,
                SongTime = noteController.noteData.time,
                ColorType = noteController.noteData.colorType,
                CutDirection = noteController.noteData.cutDirection,
                LineIndex = noteController.noteData.lineIndex,
                LineLayer = noteController.noteData.noteLineLayer,
                Position = noteController.noteTransform.position,
                Rotation = noteController.noteTransform.rotation
            };
            if (_audioTimeSyncController.state != AudioTimeSyncController.State.Playing)
            {
                return;
            }
            // Drops cuts stamped later than the current song time, so the list stays ascending by
            // Time, as the binary search and the scans in TryGetReplayNote require.
            while (_notes.Count > 0)
            {
                int lastIndex = _notes.Count - 1;
                if (_notes[lastIndex].Time <= songTime)
                {
                    break;
                }
                _notes.RemoveAt(lastIndex);
            }
            _notes.Add(noteRecord);
        }
    }

    private void Update()
    {
        if (!_isRecording)
        {
            return;
        }
        if (_audioTimeSyncController.state != AudioTimeSyncController.State.Playing)
        {
            return;
        }
        // For example, songTime 10.013 gives exactFrame 500.65, which rounds to frame 501.
        float exactFrame = _audioTimeSyncController.songTime * FramesPerSecond;
        int frame = Mathf.RoundToInt(exactFrame);
        // Frames beyond the end of the array are not recorded.
        if (frame >= _frames.Length)
        {
            return;
        }
        if (frame == _lastFrameIndex)
        {
            return;
        }
        // On a forward step of 1 to 10 frames from an existing frame, each skipped index is filled
        // by blending from the previous stored pose toward the current transform. With previous
        // 500 and exactFrame 502.6 (frame 503), t is about 0.385, 0.769 and 1.154. The last value
        // is past 1, which is why the unclamped lerps are used.
        if (frame > _lastFrameIndex && frame - _lastFrameIndex <= 10 && _lastFrameIndex != -1 && _frames[_lastFrameIndex] != null)
        {
            int previousFrame = _lastFrameIndex;
            _lastFrameIndex++;
            while (_lastFrameIndex <= frame)
            {
                float t = (_lastFrameIndex - previousFrame) / (exactFrame - previousFrame);
                _frames[_lastFrameIndex] = new FrameRecord();
                _frames[_lastFrameIndex].Time = (float)_lastFrameIndex / FramesPerSecond;
                if (_headTransform != null)
                {
                    _frames[_lastFrameIndex].HeadPose = new Pose(Vector3.LerpUnclamped(_frames[previousFrame].HeadPose.position, _headTransform.position, t), Quaternion.LerpUnclamped(_frames[previousFrame].HeadPose.rotation, _headTransform.rotation, t));
                }
                if (_leftSaberTransform != null)
                {
                    _frames[_lastFrameIndex].LeftSaberPose = new Pose(Vector3.LerpUnclamped(_frames[previousFrame].LeftSaberPose.position, _leftSaberTransform.position, t), Quaternion.LerpUnclamped(_frames[previousFrame].LeftSaberPose.rotation, _leftSaberTransform.rotation, t));
                }
                if (_rightSaberTransform != null)
                {
                    _frames[_lastFrameIndex].RightSaberPose = new Pose(Vector3.LerpUnclamped(_frames[previousFrame].RightSaberPose.position, _rightSaberTransform.position, t), Quaternion.LerpUnclamped(_frames[previousFrame].RightSaberPose.rotation, _rightSaberTransform.rotation, t));
                }
                _lastFrameIndex++;
            }
            // The loop leaves the index at frame + 1, so it is set back to frame.
            _lastFrameIndex = frame;
            _maxFrameIndex = Math.Max(_maxFrameIndex, _lastFrameIndex);
            return;
        }
        // When this is the first frame, the time jumped backward, or the gap is larger than 10, a
        // single frame is written straight from the transforms. This overwrites any older data at
        // that index and may lower the minimum bound.
        _lastFrameIndex = frame;
        _frames[_lastFrameIndex] = new FrameRecord();
        _frames[_lastFrameIndex].Time = (float)_lastFrameIndex / FramesPerSecond;
        if (_headTransform != null)
        {
            _frames[_lastFrameIndex].HeadPose = new Pose(_headTransform.position, _headTransform.rotation);
        }
        if (_leftSaberTransform != null)
        {
            _frames[_lastFrameIndex].LeftSaberPose = new Pose(_leftSaberTransform.position, _leftSaberTransform.rotation);
        }
        if (_rightSaberTransform != null)
        {
            _frames[_lastFrameIndex].RightSaberPose = new Pose(_rightSaberTransform.position, _rightSaberTransform.rotation);
        }
        _maxFrameIndex = Math.Max(_maxFrameIndex, _lastFrameIndex);
        _minFrameIndex = Math.Min(_minFrameIndex, _lastFrameIndex);
    }

    /// <summary>
    /// Returns the index of a note whose Time equals songTime exactly. Otherwise it returns ~high,
    /// which the caller turns back into high, the last note earlier than songTime. For example,
    /// with times [1, 2, 3] and a search for 2.5, the loop ends with low 2 and high 1, returns -2,
    /// and the caller gets 1.
    /// </summary>
    private int BinarySearchNoteTime(List<NoteRecord> notes, float songTime)
    {
        int low = 0;
        int high = notes.Count - 1;
        while (low <= high)
        {
            int middle = low + (high - low) / 2;
            switch (songTime.CompareTo(notes[middle].Time))
            {
                case 1:
                    low = middle + 1;
                    break;
                case -1:
                    high = middle - 1;
                    break;
                case 0:
                    return middle;
            }
        }
        return ~high;
    }

    /// <summary>
    /// Does no bounds or null checks; frameIndex and frameIndex + 1 must both be written frames,
    /// which TryFindFrame confirms, and t is the fraction it returns.
    /// </summary>
    public void InterpolatePoses(int frameIndex, float t, Transform head, Transform leftSaber, Transform rightSaber)
    {
        if (head != null)
        {
            head.SetPositionAndRotation(Vector3.LerpUnclamped(_frames[frameIndex].HeadPose.position, _frames[frameIndex + 1].HeadPose.position, t), Quaternion.LerpUnclamped(_frames[frameIndex].HeadPose.rotation, _frames[frameIndex + 1].HeadPose.rotation, t));
        }
        if (leftSaber != null)
        {
            leftSaber.SetPositionAndRotation(Vector3.LerpUnclamped(_frames[frameIndex].LeftSaberPose.position, _frames[frameIndex + 1].LeftSaberPose.position, t), Quaternion.LerpUnclamped(_frames[frameIndex].LeftSaberPose.rotation, _frames[frameIndex + 1].LeftSaberPose.rotation, t));
        }
        if (rightSaber != null)
        {
            rightSaber.SetPositionAndRotation(Vector3.LerpUnclamped(_frames[frameIndex].RightSaberPose.position, _frames[frameIndex + 1].RightSaberPose.position, t), Quaternion.LerpUnclamped(_frames[frameIndex].RightSaberPose.rotation, _frames[frameIndex + 1].RightSaberPose.rotation, t));
        }
    }

    /// <summary>
    /// Rounds and then steps down when the result overshoots, giving the floor. For example, 10.013
    /// s gives 500.65, which rounds to 501 and steps down to 500 with fraction 0.65. The check
    /// against _maxFrameIndex keeps frameIndex + 1 within the written range.
    /// </summary>
    public bool TryFindFrame(float songTime, out int frameIndex, out float fraction)
    {
        frameIndex = 0;
        fraction = 0f;
        if (!_isInitialized)
        {
            return false;
        }
        if (_lastFrameIndex < 0)
        {
            return false;
        }
        float exactFrame = songTime * FramesPerSecond;
        frameIndex = Mathf.RoundToInt(exactFrame);
        if (frameIndex > exactFrame)
        {
            frameIndex--;
        }
        if (frameIndex < 0 || frameIndex < _minFrameIndex || frameIndex >= _maxFrameIndex)
        {
            return false;
        }
        if (_frames[frameIndex] == null || _frames[frameIndex + 1] == null)
        {
            return false;
        }
        fraction = exactFrame - frameIndex;
        return true;
    }

    /// <summary>
    /// Compares the scheduled time with exact float equality, so the time passed in must be the
    /// same value that was recorded from the note data.
    /// </summary>
    private bool IsSameNote(int index, float noteTime, ColorType colorType, NoteCutDirection cutDirection, int lineIndex, NoteLineLayer lineLayer)
    {
        if (_notes[index].SongTime == noteTime && _notes[index].ColorType == colorType && _notes[index].CutDirection == cutDirection && _notes[index].LineIndex == lineIndex)
        {
            return _notes[index].LineLayer == lineLayer;
        }
        return false;
    }

    /// <summary>
    /// Linear scan that returns the cut time of the first matching note, or 0 when none matches.
    /// </summary>
    public float GetNoteTime(float noteTime, ColorType colorType, NoteCutDirection cutDirection, int lineIndex, NoteLineLayer lineLayer)
    {
        for (int i = 0; i < _notes.Count; i++)
        {
            if (IsSameNote(i, noteTime, colorType, cutDirection, lineIndex, lineLayer))
            {
                return _notes[i].Time;
            }
        }
        return 0f;
    }

    /// <summary>
    /// Matches only when songTime equals a recorded cut Time exactly and the note's identity fields
    /// agree; it returns false when songTime lies outside the recorded range.
    /// </summary>
    public bool TryGetReplayNote(float songTime, float noteTime, ColorType colorType, NoteCutDirection cutDirection, int lineIndex, NoteLineLayer lineLayer, out NoteCutInfo noteCutInfo, out Vector3 position, out Quaternion rotation)
    {
        if (!_isInitialized || _notes.Count == 0 || songTime < _notes[0].Time || _notes[_notes.Count - 1].Time < songTime)
        {
            noteCutInfo = default(NoteCutInfo);
            position = default(Vector3);
            rotation = default(Quaternion);
            return false;
        }
        // Clamps the cache into range, since the list may have shrunk after Initialize or after
        // later cuts were dropped.
        if (_lastNoteIndex >= _notes.Count)
        {
            _lastNoteIndex = _notes.Count - 1;
            _lastNoteTime = _notes[_lastNoteIndex].Time;
        }
        if (_lastNoteIndex < 0)
        {
            _lastNoteIndex = 0;
            _lastNoteTime = _notes[_lastNoteIndex].Time;
        }
        int index;
        // Within one second of the cached time, it walks from the cached index toward songTime
        // until it finds an exact Time match; otherwise it uses a binary search. A walk that finds
        // no match ends at Count or -1, which the range check below rejects.
        if (Mathf.Abs(songTime - _lastNoteTime) < 1f)
        {
            index = _lastNoteIndex;
            if (songTime > _lastNoteTime)
            {
                while (index < _notes.Count && _notes[index].Time != songTime)
                {
                    index++;
                }
            }
            else if (songTime < _lastNoteTime)
            {
                while (index >= 0 && _notes[index].Time != songTime)
                {
                    index--;
                }
            }
        }
        else
        {
            index = BinarySearchNoteTime(_notes, songTime);
            if (index < 0)
            {
                index = ~index;
            }
        }
        if (index >= 0 && index < _notes.Count)
        {
            _lastNoteIndex = index;
            _lastNoteTime = _notes[_lastNoteIndex].Time;
            // Several cuts can share one Time and the search can land anywhere among them, so it
            // scans forward and then backward through the notes with that same Time.
            for (int next = index; next < _notes.Count && _notes[next].Time == songTime; next++)
            {
                if (IsSameNote(next, noteTime, colorType, cutDirection, lineIndex, lineLayer))
                {
                    noteCutInfo = _notes[next].CutInfo;
                    position = _notes[next].Position;
                    rotation = _notes[next].Rotation;
                    return true;
                }
            }
            for (int previous = index - 1; previous >= 0 && _notes[previous].Time == songTime; previous--)
            {
                if (IsSameNote(previous, noteTime, colorType, cutDirection, lineIndex, lineLayer))
                {
                    noteCutInfo = _notes[previous].CutInfo;
                    position = _notes[previous].Position;
                    rotation = _notes[previous].Rotation;
                    return true;
                }
            }
        }
        // No recorded cut matched, so the outputs are set to their defaults.
        noteCutInfo = default(NoteCutInfo);
        position = default(Vector3);
        rotation = default(Quaternion);
        return false;
    }
}
