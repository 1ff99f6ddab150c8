using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;

namespace FensaVio
{
    /// <summary>
    /// The modifier values of a BeatLeader map: each field is the score change a modifier gives,
    /// named by the modifier's short code.
    /// </summary>
    [Serializable]
    public class ModifiersMap
    {
        public float da, fs, sf, ss, gn, na, nb, nf, no, pm, sc, sa, op;
    }

    /// <summary>
    /// The ratings of a map under the speed modifiers, named by code plus rating.
    /// </summary>
    [Serializable]
    public class ModifiersRating
    {
        public float fsAccRating, fsPassRating, fsTechRating;
        public float sfAccRating, sfPassRating, sfTechRating;
        public float ssAccRating, ssPassRating, ssTechRating;
    }

    [Serializable]
    public class DiffInfo
    {
        public string difficultyName;
        public string modeName;
        public ModifiersMap modifierValues;
        public ModifiersRating modifiersRating;
    }

    [Serializable]
    public class MapInfoResponse
    {
        public List<DiffInfo> difficulties = new List<DiffInfo>();
    }

    /// <summary>
    /// Fetches a map's difficulties with their modifier values and ratings from the map-info
    /// service at the address the config sets (none by default).
    /// </summary>
    internal static class ModifiersRatingClient
    {
        private static readonly HttpClient client = new HttpClient();

        internal static IEnumerator GetMapInfo(string hash, Action<MapInfoResponse> onSuccess, Action<string> onFailure)
        {
            string apiUrl = PluginConfig.instance.modifiersRatingApiUrl;
            if (apiUrl == "")
            {
                onFailure("no map-info service set");
                yield break;
            }
            Task<string> request = client.GetStringAsync($"{apiUrl.TrimEnd('/')}/map/hash/{hash}");
            yield return new WaitUntil(() => request.IsCompleted);
            if (request.IsFaulted)
            {
                onFailure(request.Exception.GetBaseException().Message);
                yield break;
            }
            onSuccess(JsonConvert.DeserializeObject<MapInfoResponse>(request.Result));
        }
    }
}
