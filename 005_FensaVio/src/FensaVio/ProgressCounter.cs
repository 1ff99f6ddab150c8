/*
 * Draws a circular song-progress counter whose ring is split into arcs, each coloured by how many
 * map items fall in that slice of the song. After the base setup, two realtime coroutines run. One
 * moves the cursor every 0.1 s and tints it with the colour of the arc under it. The other
 * rewrites the elapsed and remaining time every 0.5 s. The arc colours are computed once from
 * GetNPS and GetNPSColor. Optionally, red crosses mark where recent stored records stopped.
 */
using BS_Utils.Utilities;
using HMUI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace FensaVio {
    public class ProgressCounter : CircleCounterBase {
        /// <summary>
        /// With 90 segments, each arc spans 4 degrees and 1/90 of the song length.
        /// </summary>
        private static readonly int segmentCount = 90;

        AudioTimeSyncController _ats;
        private List<Color> _segmentColors;

        // Unity Start method
        protected override void Start() {
            // With HUDs hidden, the method returns before base.Start, so no coroutines run and no
            // failed points are drawn.
            if(BeatSaberSettings.noTextsAndHuds) {
                return;
            }
            base.Start();

            _ats = BeatSaberObjects.audioTimeSyncController;

            _initialText1.SetText("TIME");
            _initialText2.SetText("LEFT");

            _cursor.enabled = true;
            StartCoroutine(UpdateCounter());
            StartCoroutine(UpdateTimer());

            if(PluginConfig.instance.showFailedPoint) {
                ShowFailedPoint();
            }
        }
        protected override ImageView CreateFgImage() {
            ImageView img = base.CreateFgImage();
            img.color = fgColor.ColorWithAlpha(glowAlpha);
            return img;
        }
        protected override ImageView CreateBgImage() {
            // UpdateCounter reads _segmentColors, which is filled here, so this must run before
            // that coroutine starts. An empty list falls back to the base single background.
            _segmentColors = MakeSegmentColors();
            if(_segmentColors.Count > 0) {
                ImageView img = null;
                for(int i = 0; i < _segmentColors.Count; i++) {

                    img = CreateCircle("BG", _parent.transform);
                    // Arc i is a circle rotated by i times -4 degrees and filled to 1/90, so the
                    // arcs follow each other round the ring. The last image created is the one
                    // returned.
                    img.transform.localEulerAngles = new Vector3(0, 0, i * (-360f / _segmentColors.Count));
                    img.fillAmount = 1f / _segmentColors.Count;
                    img.color = _segmentColors[i];
                }
                return img;
            }
            return base.CreateBgImage();
        }
        // Coroutines
        private IEnumerator UpdateCounter() {
            // Once per 0.1 second
            while(true) {
                // songTime can be negative before the song starts, so percent can fall below 0;
                // SegmentIndex clamps it for the colour lookup.
                float percent = _ats.songTime / _ats.songLength;
                if(_segmentColors.Count > 0) {
                    SetCursorColor(_segmentColors[SegmentIndex(percent)]);
                }
                SetPosition(percent);
                yield return new WaitForSecondsRealtime(0.1f);
            }
        }
        //  Updates the counter text slow
        private IEnumerator UpdateTimer() {
            // Once per .5 second
            while(true) {
                float time = _ats.songTime;
                // Text is updated only while the song time lies within the song. For example, at
                // 30 s of a 120 s song, the first text gets 30 s and the second gets 90 s.
                if(time >= 0 && time <= _ats.songLength) {
                    _text1.SetTextTime(time);
                    time = _ats.songLength - _ats.songTime;
                    _text2.SetTextTime(time);
                }
                yield return new WaitForSecondsRealtime(0.5f);
            }
        }
        private float GetLastNoteTime() {
            float lastNoteTime = 0f;
            foreach(BeatmapDataItem item in BeatSaberObjects.beatmapData.allBeatmapDataItems) {
                if(item is NoteData noteData) {
                    if(noteData.colorType == ColorType.None) {
                        if(noteData.time > lastNoteTime) {
                            lastNoteTime = noteData.time;
                        }
                    }
                }
            }
            return lastNoteTime;
        }
        public float LastNoteToTime(int lastNote) {
            List<BeatmapDataItem> allItems = BeatSaberObjects.allBeatmapDataItems;
            // The stored note count is 1-based, so note n maps to item n-1, up to the last item.
            // Zero means "no time", and the caller treats it that way.
            if(lastNote > 0 && allItems.Count >= lastNote) {
                return allItems[lastNote - 1].time;
            }
            return 0;
        }
        private void ShowFailedPoint() {
            IList<Record> records = RecordStore.GetRecordsForMap(BS_Utils.Plugin.LevelData.GameplayCoreSceneSetupData.difficultyBeatmap);
            if(records != null) {
                // Only records that reached a note are used, newest first, at most 30. A time of 0
                // from LastNoteToTime is skipped.
                foreach(Record record in records.Where(x => x.LastNote > 0).OrderByDescending(x => x.Date).Take(30)) {
                    float time = LastNoteToTime(record.LastNote);
                    if(time != 0) {
                        TextMeshProUGUI text = CreateText("x", (RectTransform)_parent.transform, Vector3.zero);
                        text.SetText("+");
                        text.fontSize = 30;
                        text.color = Color.red.ColorWithAlpha(0.5f);
                        text.alignment = TextAlignmentOptions.Center;
                        float percent = time / BeatSaberObjects.audioTimeSyncController.songLength;
                        // The mark sits on a ring of radius 0.54, with sin for x and cos for y, so
                        // percent 0 is at the top and the mark moves clockwise. For example, 0.25
                        // gives x 0.553 and y -0.015, on the right side. The 45-degree turn below
                        // shows the + as an x.
                        float x = 0.54f * Mathf.Sin(2 * Mathf.PI * percent) + 0.013f;
                        float y = 0.54f * Mathf.Cos(2 * Mathf.PI * percent) - 0.015f;
                        text.transform.localPosition = new Vector3(x, y, 0);
                        text.transform.Rotate(new Vector3(0, 0, 45), Space.Self);
                    }
                }
            }
        }
        private static int SegmentIndex(float x) {
            // This is clamped so that percent 1.0 maps to the last segment (89) instead of 90, and a
            // negative percent before the song starts to the first.
            return (int)Mathf.Clamp(x * segmentCount, 0, segmentCount - 1);
        }
        private static List<float> GetNPS() {
            List<float> retList = new List<float>();
            float totalSeconds = BeatSaberObjects.audioTimeSyncController.songLength;
            if(totalSeconds < 0 || !BS_Utils.Plugin.LevelData.IsSet) {
                return retList;
            }
            // The scan resumes at lastIndex for each segment, so the counts are right only when
            // allItems is ordered by time. Every data item is counted, not only notes.
            List<BeatmapDataItem> allItems = BeatSaberObjects.allBeatmapDataItems;
            if(allItems.Count > 0) {
                int lastIndex = 0;
                for(int i = 0; i < segmentCount; i++) {
                    int notes = 0;
                    for(int j = lastIndex; j < allItems.Count; j++) {
                        // Segment i covers times up to (i+1)*length/90. The first item past that
                        // bound ends the segment and becomes the start of the next one.
                        if(allItems[j].time > ((i + 1) * totalSeconds / segmentCount)) {
                            lastIndex = j;
                            break;
                        } else {
                            notes++;
                        }
                        // Once the scan reaches the end of the list, lastIndex becomes Count, so
                        // every later segment counts 0 and shows gray.
                        if(j + 1 >= allItems.Count) {
                            lastIndex = allItems.Count;
                        }
                    }
                    // The count is divided by the segment duration to give items per second. For
                    // example, a 180 s song has 2 s segments, so 9 items give 4.5.
                    retList.Add(notes / (totalSeconds / segmentCount));
                }
            }
            return retList;
        }
        private static List<Color> MakeSegmentColors() {
            List<Color> colorList = new List<Color>();

            foreach(float item in GetNPS()) {
                colorList.Add(GetNPSColor(item));
            }

            return colorList;
        }
        private static Color GetNPSColor(float nps) {
            Color c;
            // Colours blend through gray, green, yellow, orange, red, magenta and purple in bands
            // of 2.5 per second. For example, 3.75 gives the midpoint of green and yellow, and
            // anything above 15 is plain purple.
            if(nps == 0.0f) {
                c = Color.gray;
            } else if(nps <= 2.5f) {
                c = Color.Lerp(Color.gray, Color.green, Mathf.InverseLerp(0.0f, 2.5f, nps));
            } else if(nps <= 5.0f) {
                c = Color.Lerp(Color.green, Color.yellow, Mathf.InverseLerp(2.5f, 5.0f, nps));
            } else if(nps <= 7.5f) {
                c = Color.Lerp(Color.yellow, Colors.orange, Mathf.InverseLerp(5.0f, 7.5f, nps));
            } else if(nps <= 10.0f) {
                c = Color.Lerp(Colors.orange, Color.red, Mathf.InverseLerp(7.5f, 10.0f, nps));
            } else if(nps <= 12.5f) {
                c = Color.Lerp(Color.red, Color.magenta, Mathf.InverseLerp(10.0f, 12.5f, nps));
            } else if(nps <= 15.0f) {
                c = Color.Lerp(Color.magenta, Colors.purple, Mathf.InverseLerp(12.5f, 15.0f, nps));
            } else {
                c = Colors.purple;
            }

            return c.ColorWithAlpha(glowAlpha);
        }
    }
}
