/*
 * Drives a circular HUD counter that shows the player's heart rate and today's calories, each
 * refreshed by its own coroutine started in Start. Heart rate has layered sources: a background
 * task polls a configured Pulsoid URL into _pulsoidHeartRate, and while that is 0 the counter asks
 * a local helper window, then the YurFit core service, then the YurFit client. The heart coroutine
 * re-renders text, fill and icon only when the value changes, and flashes the heart icon once per
 * beat. _enabled, set in Awake and cleared in OnDestroy, is the only thing besides the retry limit
 * that ends the background poll.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using HarmonyLib;
using System.Reflection.Emit;
using IPA.Loader;
using IPA.Utilities.Async;
using UnityEngine;
using UnityEngine.SceneManagement;
using BeatSaberMarkupLanguage.ViewControllers;
using TMPro;
using BeatSaberMarkupLanguage;
using BeatSaberMarkupLanguage.Attributes;
using HMUI;
using FensaVio.HarmonyPatches;
using Newtonsoft.Json;
using System.Net.Http;
using UnityEngine.UI;
using UnityEngine.Networking;
using static FensaVio.ActivityCounter;
using Debug = UnityEngine.Debug;

namespace FensaVio
{
    public class ActivityCounter : CircleCounterBase
    {
        /// <summary>
        /// _heartRate is the value picked this pass; _shownHeartRate is the value last rendered, so
        /// UI updates are skipped while the two match.
        /// </summary>
        private int _heartRate = 0;
        /// <summary>
        /// Written by the thread-pool polling task and read by the Unity coroutine; 0 means there
        /// is no fresh online reading.
        /// </summary>
        private int _pulsoidHeartRate = 0;
        /// <summary>
        /// Checked by the background Pulsoid loop before each request, so destroying the component
        /// stops polling within about a second.
        /// </summary>
        private bool _enabled;
        private int _shownHeartRate = 0;
        protected Image _heartImage;
        protected TMP_Text _kCalText;
        protected TMP_Text _bpmText;
        /// <summary>
        /// Counts requests that threw; polling stops once it reaches 10. A response with a
        /// non-success status code is not counted.
        /// </summary>
        private int retry = 0;
        

        /// <summary>
        /// Static, so every counter instance and every poll reuse one client.
        /// </summary>
        private static readonly HttpClient client = new HttpClient();
        /// <summary>
        /// Cached handle of the helper window. Zero means it has not been found yet, so
        /// GetHeartRate searches again on its next call.
        /// </summary>
        private nint hWnd;

        /// <summary>
        /// Field names match the JSON keys that PopulateObject fills in place; a key missing from a
        /// response leaves the previous value.
        /// </summary>
        [Serializable]
        private class PulsoidResponse
        {
            public int bpm = 0;
            public string measured_at = string.Empty;
        }

        protected override void Start()
        {
            // With HUDs disabled, base.Start is skipped as well, so no texts, images or coroutines
            // are created.
            if (BeatSaberSettings.noTextsAndHuds)
                return;

            base.Start();
            _heartImage = CreateCircularImage();
            _bpmText = CreateSubText(this._text1.transform);
            _kCalText = CreateSubText(this._text2.transform);
            this._initialText1.SetText("   RATE");
            this._initialText2.SetText("CAL");
            this._heartImage.transform.localPosition = this._text1.transform.localPosition +
                                                       new Vector3(-.24f, 0.02f, 0);
            // -1 can never equal a reading, so the first coroutine pass always renders, including
            // the dashed no-reading state for 0.
            this._shownHeartRate = -1;
            this.StartCoroutine(GetHeartUpdateCoroutine());
            this.StartCoroutine(GetKcalUpdateCoroutine());
            // Task.Run moves the polling loop off the Unity main thread; it starts only when a URL
            // is configured.
            if (PluginConfig.instance.activityCounterPulsoidApiUrl != string.Empty)
                Task.Run(RequestPulsoidUpdate);
        }

        private TMP_Text CreateSubText(Transform parent)
        {
            var text = CreateText("", (RectTransform)parent, Vector3.zero);
            // Halves the width only, keeping full height.
            text.transform.localScale = new Vector3(0.5f, 1, 1);
            text.color = fgColor;
            // Starts fully transparent and then fades in after TextCrossFadeAlphaDelay.
            text.canvasRenderer.SetAlpha(0);
            this.StartCoroutine(DelayedCrossFadeAlphaCoroutine(text, 1f, TextCrossFadeAlphaDelay));
            return text;
        }

        private Image CreateCircularImage()
        {
            var gameObject = new GameObject();
            gameObject.transform.SetParent(this._parent.transform, false);
            var image = gameObject.AddComponent<Image>();
            image.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 0.15f);
            image.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 0.15f);
            image.material = BeatSaberObjects.uiNoGlow;
            image.sprite = BeatSaberMarkupLanguage.Utilities.LoadSpriteRaw(ResourceStrings.HeartIcon, 100f);

            return image;
        }

        private void Awake()
        {
            this._enabled = true;
        }

        private void OnDestroy()
        {
            this._enabled = false;
        }

        private async Task RequestPulsoidUpdate()
        {
            Plugin.LogDebug("Start Requesting Pulsoid Heart Rate");
            // Reset so each start of the loop allows a full 10 failures.
            retry = 0;
            while (this._enabled && retry < 10)
            {
                await TryRequestingPulsoid();
                // Fixed one-second spacing between requests, whether or not the request succeeded.
                await Task.Delay(1000);
            }

            Plugin.LogDebug("Finish Requesting Pulsoid Heart Rate");
        }

        private async Task TryRequestingPulsoid()
        {
            try
            {
                using var response = await client.GetAsync(PluginConfig.instance.activityCounterPulsoidApiUrl);
                var result = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {
                    // Malformed JSON throws here and is counted as a retry by the catch below.
                    JsonConvert.PopulateObject(result, _responseModel);
                    // Only readings measured within the last 10 seconds are taken. A stale or
                    // unparsable timestamp leaves _pulsoidHeartRate at its previous value.
                    if (DateTime.TryParse(_responseModel.measured_at, out var measured_at) &&
                        (DateTime.Now - measured_at).TotalSeconds < 10)
                    {
                        this._pulsoidHeartRate = _responseModel.bpm;
                    }
                }
            }
            catch (Exception e)
            {
                Plugin.LogDebug(e);
                // The counter is never reset on success, so 10 exceptions in total, not in a row,
                // end the polling.
                retry++;
            }
        }

        private IEnumerator RequestPulsoid()
        {
            using (var req = UnityWebRequest.Get(PluginConfig.instance.activityCounterPulsoidApiUrl))
            {
                yield return req.SendWebRequest();

                if (!req.isNetworkError)
                {
                    JsonConvert.PopulateObject(req.downloadHandler.text, _responseModel);
                    if (DateTime.TryParse(_responseModel.measured_at, out var measured_at) &&
                (DateTime.Now - measured_at).TotalSeconds < 10)
                    {
                        _pulsoidHeartRate = _responseModel.bpm;
                        yield break;
                    }
                }
            }

            _pulsoidHeartRate = 0;
        }

        private IEnumerator GetHeartUpdateCoroutine()
        {
            while (true)
            {
                // Marks the pass start so the beat delay below can subtract the time already spent
                // rendering and flashing.
                var passStartTime = Time.realtimeSinceStartup;

                // A nonzero value from the online poll takes precedence. The local helper and the
                // fitness trackers are read only while _pulsoidHeartRate is 0.
                if (this._pulsoidHeartRate == 0)
                    this._heartRate = this.GetHeartRate();
                else
                    this._heartRate = this._pulsoidHeartRate;

                if (this._heartRate != this._shownHeartRate)
                {
                    this._shownHeartRate = this._heartRate;
                    if (this._heartRate > 0)
                    {
                        this._heartImage.material = BeatSaberObjects.uiGlow;
                        this._heartImage.color = Color.red.ColorWithAlpha(0.5f);
                        _text1.SetText(this._heartRate);
                        this._bpmText.SetTextTwice(this._heartRate, "<alpha=#00><size=50%>bpm <size=100%>",
                            "<alpha=#FF><size=50%> bpm");
                        // The fill scales to 200 bpm: 120 bpm gives 0.6, and anything at or above
                        // 200 fills the circle completely.
                        this.SetFillPosition(Mathf.Min(1f, (float)this._heartRate / 200));
                    }
                    else
                    {
                        this._heartImage.material = BeatSaberObjects.uiNoGlow;
                        this._heartImage.color = Color.gray.ColorWithAlpha(0.5f);
                        this._text1.SetText("- -");
                        this._bpmText.SetText("<alpha=#00><size=50%>bpm <size=100%>  - - - -  <alpha=#FF><size=50%> bpm");
                        this.SetFillPosition(0f);
                    }

                    // Applied on both branches, so the no-reading state also takes whatever color
                    // GetHeartRateColor returns for 0.
                    this.SetFillColor(Colors.GetHeartRateColor(this._heartRate));
                }

                // Flashing waits until the base fade-in has finished and only runs while a rate is
                // known.
                if (this._crossFadeFinished && this._heartRate > 0)
                {
                    this._heartImage.CrossFadeAlpha(0, 0.1f, true);
                    yield return new WaitForSecondsRealtime(0.1f);
                    this._heartImage.CrossFadeAlpha(1, 0.1f, true);
                    yield return new WaitForSecondsRealtime(0.1f);
                    // Pads the pass to one beat. At 75 bpm, 60/75 = 0.8 s, minus about 0.2 s of
                    // flashing, leaves about 0.6 s. The clamp keeps the wait between 0 and 2 s, so
                    // very fast rates never go negative and very slow ones never stall.
                    yield return new WaitForSecondsRealtime(Mathf.Clamp(60f / this._heartRate - (Time.realtimeSinceStartup - passStartTime), 0f, 2f));
                    continue;
                }

                // No reading yet or the fade is still running, so check again after one second.
                yield return new WaitForSecondsRealtime(1f);
            }
        }

        private int GetHeartRate()
        {
            int ret = 0;
            // Searched by window title, and the handle is cached once it is found.
            if (this.hWnd == IntPtr.Zero)
                this.hWnd = WindowsAPI.FindWindow(null, "FensaVioHelper");

            if (this.hWnd != IntPtr.Zero)
                ret = (int)WindowsAPI.SendMessage(this.hWnd, 32768, 0, IntPtr.Zero);

            if (ret==0)
            {
                // The core service takes priority over the client, and a null rate from it counts
                // as 0.
                if (YurFitCoreServiceManager.enabled)
                {
                    ret = Mathf.RoundToInt(YurFitCoreServiceManager.heartRate ?? 0);
                }
                else if (YurFitClient.instance.inited)
                {
                    ret = YurFitClient.instance.heartRate;
                }
                else
                {
                    return 0;
                }
            }

            return ret;
        }

        private int GetCalorie()
        {
            // Uses the same source priority as GetHeartRate: core service first, then client.
            if (YurFitCoreServiceManager.enabled)
            {
                return Mathf.RoundToInt(YurFitCoreServiceManager.todayCalories);
            }
            if (YurFitClient.instance.inited)
            {
                return YurFitClient.instance.todayCalories;
            }

            return 0;
        }
        
        private IEnumerator GetKcalUpdateCoroutine()
        {
            while (true)
            {
                var calorie = this.GetCalorie();
                // 0 covers both no source and no calories yet; either way dashes are shown.
                if (calorie == 0)
                {
                    this._text2.SetText("- -");
                    this._kCalText.SetText("<alpha=#00><size=50%>kcal  <size=100%>  - - - -  <alpha=#FF><size=50%>  kcal");
                }
                else
                {
                    this._text2.SetText(calorie);
                    // Same layout as the bpm text: a transparent unit before the value and a
                    // visible unit after it.
                    this._kCalText.SetTextTwice(calorie, "<alpha=#00><size=50%>kcal  <size=100%>", "<alpha=#FF><size=50%>  kcal");
                }

                yield return new WaitForSecondsRealtime(1);
            }
        }

        /// <summary>
        /// A single instance shared by every Pulsoid poll, overwritten in place by each successful
        /// response.
        /// </summary>
        private PulsoidResponse _responseModel = new PulsoidResponse();
    }
}
