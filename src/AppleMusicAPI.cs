/*
 * Queries the Apple Music catalog API for song data and turns the JSON responses into the nested
 * serializable classes below. Init must run first, because it builds the bearer Authorization
 * header that every request sends. Each public request starts a coroutine through CoroutineHelper
 * that waits on a WWW download, parses the body with JsonUtility and reports back through a
 * callback. One request looks up a batch of songs by localized Apple track IDs; the other resolves
 * an ISRC to the first matching song ID.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;
using MELLENIA.Callbacks;
using MELLENIA.Cache;
using System.Linq;
using MELLENIA.Utils;

public class AppleMusicAPI : MELLENIA.Utils.Singleton<AppleMusicAPI>
{
    #region JSON Serialisable classes

    /// <summary>
    /// Carries the tracks to look up plus a bundle ID; the whole object is passed back unchanged to
    /// the batch callback.
    /// </summary>
    [System.Serializable]
    public class AppleMusicSongsRequestData
    {
        public string bundleID;
        public TrackData[] trackData;
    }

    /// <summary>
    /// JsonUtility maps fields by name, so every field in these classes must keep the exact
    /// spelling of the JSON key it receives; keys with no matching field are ignored.
    /// </summary>
    [System.Serializable]
    public class AppleMusicSongsResponse
    {
        public AppleMusicSong[] data;
    }

    [System.Serializable]
    public class AppleMusicSong
    {
        public string id;
        /// <remarks> "songs" </remarks>
        public string type;
        /// <summary> = "/v1/catalog/{storefront}/songs/{id}" </summary>
        public string href;
        public AppleMusicSongAttributes attributes;
        public AppleMusicSongRelationships relationships;
    }

    [System.Serializable]
    public class AppleMusicSongAttributes
    {
        public AppleMusicSongAttributePreview[] previews;
        public AppleMusicSongAttributeArtwork artwork;
        public string artistName;
        public string url;
        public int discNumber;
        /// <remarks> String[1] </remarks>
        public string[] genreNames;
        public int durationInMillis;
        /// <remarks> String! </remarks>
        public string releaseDate;
        public string name;
        public string isrc;
        public string albumName;
        public int trackNumber;
        /// <remarks> "clean", "explicit" or NULL </remarks>
        public string contentRating;
    }

    [System.Serializable]
    public class AppleMusicSongAttributePreview
    {
        /// <summary> Non-DRM AAC file with duration of 30 seconds </summary>
        public string url;
    }

    [System.Serializable]
    public class AppleMusicSongAttributeArtwork
    {
        /// <remarks>
        /// **Can be increased by modifying url value**
        /// Width of the image in pixels, value found in serve request url {w} value.
        /// </remarks>
        public int width;
        /// <remarks>
        /// **Can be increased by modifying url value**
        /// Height of the image in pixels, value found in serve request url {h} value.
        /// </remarks>
        public int height;
        /// <remarks>
        /// Serve request url of requested image.
        /// {w} – Width portion of serve request.
        /// {h} – Height portion of serve request.
        /// </remarks>
        public string url;
        /// <summary> background color for the image in HEX </summary>
        public string bgColor;
        /// <summary> Complimentary highlight color in HEX </summary>
        public string textColor1;
        /// <summary> Complimentary highlight color in HEX </summary>
        public string textColor2;
        /// <summary> Complimentary highlight color in HEX </summary>
        public string textColor3;
        /// <summary> Complimentary highlight color in HEX </summary>
        public string textColor4;
    }

    [System.Serializable]
    public class AppleMusicSongRelationships
    {
        /// <summary> = "/v1/catalog/{storefront}/songs/{id}/artists" </summary>
        public AppleMusicRelationship artists;
        /// <summary> = "/v1/catalog/{storefront}/songs/{id}/albums" </summary>
        public AppleMusicRelationship albums;
    }

    [System.Serializable]
    public class AppleMusicRelationship
    {
        public AppleMusicRelationshipData[] data;
        public string href;
    }

    [System.Serializable]
    public class AppleMusicRelationshipData
    {
        public string id;
        /// <summary> changes depending on relationship view </summary>
        public string type;
        /// <summary> = "/v1/catalog/{storefront}/songs/{id}/artists" </summary>
        public string href;
    }

    #endregion

    /// <summary>
    /// In each endpoint, {0} is the storefront code and {1} is the song ID, a comma-separated ID
    /// list or an ISRC; for example, storefront us and IDs 111,222 give
    /// .../catalog/us/songs?ids=111,222.
    /// </summary>
    const string _songIDEndpoint = "https://api.music.apple.com/v1/catalog/{0}/songs/{1}";
    const string _songIDsEndpoint = "https://api.music.apple.com/v1/catalog/{0}/songs?ids={1}";
    const string _isrcEndpoint = "https://api.music.apple.com/v1/catalog/{0}/songs?filter[isrc]={1}";
    string _bearerAuthToken;
    /// <summary>
    /// Holds the callback of the latest ISRC request until its routine copies it; a newer call
    /// overwrites it.
    /// </summary>
    StringCallback _isrcCallback;

    public void Init(string devToken)
    {
        // For example, devToken abc produces the header value "Bearer abc".
        _bearerAuthToken = string.Format("Bearer {0}", devToken);
    }

    public void GetMultipleSongsByTrackDatas(string storefrontCode, AppleMusicSongsRequestData requestData, ActionCallback<AppleMusicSong[]> callback)
    {
        Debug.LogErrorFormat("AppleMusicAPI.GetMultipleSongsByTrackDatas - Bundle ID: {0}", requestData.bundleID);

        CoroutineHelper.StartCorotine(MultipleSongIDsRoutine(storefrontCode, requestData, callback));
    }

    IEnumerator MultipleSongIDsRoutine(string storefrontCode, AppleMusicSongsRequestData requestData, ActionCallback<AppleMusicSong[]> callback = null)
    {
        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers.Add("Authorization", _bearerAuthToken);

        // One ID per track, in the same order as requestData.trackData, taken from each entry's
        // localized Apple track ID.
        var songIDs = requestData.trackData.Select(x => x.GetLocalisedAppleTrackID()).ToArray();

        AppleMusicSong[] songs = null;

        var songIDString = string.Join(",", songIDs);
        Debug.LogFormat("AppleMusicAPI.GetMultipleSongsByTrackDatas - Apple Music Song IDs: {0}", songIDString);

        var url = string.Format(_songIDsEndpoint, storefrontCode, songIDString);

        using (WWW www = new WWW(url, null, headers))
        {
            yield return www;

            Debug.LogFormat("AppleMusicAPI.GetMultipleSongsByTrackDatas - response text: {0}", www.text);

            // The three error branches below only log; in each of them songs stays null, which the
            // callback reports as failure.
            AppleMusicSongsResponse response = JsonUtility.FromJson<AppleMusicSongsResponse>(www.text);

            if (response != null && response.data != null && response.data.Length > 0)
            {
                songs = response.data;
            }
            else if (response == null)
            {
                Debug.LogErrorFormat("AppleMusicAPI.GetMultipleSongsByTrackDatas - Response is null *gulp*\nURL:{0}\nResponse text: {1}", url, www.text);
            }
            else if (response.data == null)
            {
                Debug.LogErrorFormat("AppleMusicAPI.GetMultipleSongsByTrackDatas - Response data is null *half-gulp*\nURL:{0}\nResponse text: {1}", url, www.text);
            }
            else if (response.data.Length == 0)
            {
                Debug.LogErrorFormat("AppleMusicAPI.GetMultipleSongsByTrackDatas - Response data is an empty array *quarter-gulp*\nURL:{0}\nResponse text: {1}", url, www.text);
            }
        }

        if (callback != null)
        {
            // Runs once per request, after the download. Success means at least one song came
            // back, and the original request data is passed back as the third argument alongside
            // the songs.
            callback.Invoke(songs != null, songs, requestData);
        }
    }

    public void GetSongIDForISRC(string storefrontCode, string isrc, StringCallback callback)
    {
        // The callback goes through a field rather than the coroutine arguments; ISRCRoutine
        // copies it into a local before its first yield.
        _isrcCallback = callback;

        CoroutineHelper.StartCorotine(ISRCRoutine(storefrontCode, isrc));
    }
    
    IEnumerator ISRCRoutine(string storefrontCode, string isrc)
    {
        // Taking a local copy before yielding keeps this routine's callback even if another
        // GetSongIDForISRC call overwrites the field while the download is in progress.
        StringCallback callback = _isrcCallback;

        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers.Add("Authorization", _bearerAuthToken);

        // Stays empty on every failure path, so callers receive string.Empty when the response is
        // null, has no data or has no songs.
        string songID = string.Empty;

        using (WWW www = new WWW(string.Format(_isrcEndpoint, storefrontCode, isrc), null, headers))
        {
            yield return www;

            AppleMusicSongsResponse response = JsonUtility.FromJson<AppleMusicSongsResponse>(www.text);

            if (response == null)
            {
                Debug.LogError("Response is null *gulp*");
                if (callback != null) callback(songID);
                yield break;
            }
            else if (response.data == null)
            {
                Debug.LogError("Response data is null *half-gulp*");
                if (callback != null) callback(songID);
                yield break;
            }
            else if (response.data.Length == 0)
            {
                Debug.LogError("Response data is an empty array *quarter-gulp*");
                if (callback != null) callback(songID);
                yield break;
            }

            // When the ISRC filter matches more than one song, only the first entry's ID is used.
            songID = response.data[0].id;
        }

        if (callback != null)
        {
            callback(songID);
            // The field is cleared only after a successful lookup that has a callback; the
            // early-return branches above leave it set.
            _isrcCallback = null;
        }
    }
}
