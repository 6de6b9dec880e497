/*
 * Serializable data classes for configuration and content payloads, plus an internal content
 * provider. ConfigsDatesData carries per-section sync values, and ContentProviderData carries a
 * list of MusicBundle entries. Each MusicBundle holds per-level settings in MusicBundleLevel and
 * tracks as TrackData. A bundle keeps two track sources: a private dictionary keyed by level 1 to
 * 3, filled through SetTracksForLevel and read by GetTracksForLevel and the Apple Music helpers;
 * and the public level1 to level3 lists, which FindTrack searches. InternalContentProvider serves
 * a fixed file list through a Resources loader with no caching.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SimpleJson2;
using MELLENIA.PreRoll;
using MELLENIA.LocalizationModule;
using MELLENIA.Utils;
using Jalrarex.Async;
using Jalrarex.Unity.Caching;
using Jalrarex.Unity.Content;

namespace MELLENIA.Cache
{
	[Serializable]
	public class ConfigsDatesData
	{
		public int requestId;
		public ConfigDatesScriptsData scriptData;
	}

	[Serializable]
	public class ConfigDatesScriptsData
	{
		public int syncDate_musicBundles;
		public int syncDate_setting;
		public int syncDate_localizations;
		public int syncDate_ads;
		public int syncDate_dailyBonus;
		public int syncDate_dailyRewards;
		public int syncDate_quests;
		public int syncDate_dailyQuests;
		public int syncDate_achivs;
        public int syncDate_avatars;
        public int syncDate_brandEvents;

        public string geoposition;

		public List<BundleSyncData> synDate_music_extended;
	}

	[Serializable]
	public class BundleSyncData
	{
		public int syncDate;
		public string bundleId;
	}

    [Serializable]
    public class ContentProviderData
    {
        public int requestId;
        public ContentRequestScriptData scriptData;
    }

    [Serializable]
    public class ContentRequestScriptData
    {

        public List<MusicBundle> bundles;
    }

    [Serializable]
    public class MusicBundle
    {
        /// <summary>
        /// These defaults are set on construction: index -1, energy and packWidth 1, and both flags
        /// true. Any deserialized value replaces them.
        /// </summary>
        public bool giftInTutorial = true;
        public int index = -1;
        public string bundleId;


        public int energy = 1;
        public int packWidth = 1;
        public int price;
        public bool canBeUnlocked = true;
        /// <summary>
        /// Maps a level number to its track list. Within this class only SetTracksForLevel adds
        /// entries, and SetTrackAppleAvailability changes their tracks in place.
        /// </summary>
        private Dictionary<int, List<TrackData>> tracks;

        public MusicBundleLevel level1;
        public MusicBundleLevel level2;
        public MusicBundleLevel level3;

        public List<TrackData> wrongTracks;

        [NonSerialized]
        public const string StarterPackBundleId = "01_starter_pack";

        public List<string> genres;
        public string categories;

        public MusicBundle()
        {
            tracks = new Dictionary<int, List<TrackData>>();
            // packArt has no initializer, so this branch always runs and the field starts as an
            // empty string instead of null.
            if (packArt == null)
                packArt = "";
        }

        public bool isDefault;
        public bool isAllowed;
        public string coverCode;
        public string coverCodeAdditional;
        public string coverCodeSquare;
        public string packArt;
        public int pvpReward;
        public int discountPrice;
        public int discountDueDate;

        public bool isCompetitionActive;
        public string competitionStartDate;
        public string competitionEndDate;
        public string competitionEntryFormURL;

        public ChallengeDifficulty difficulty;

        /// <summary>
        /// The bundleId itself is the localization key. The description key appends "_desc", for
        /// example "01_starter_pack_desc".
        /// </summary>
        public string Name { get { return Localization.Instance.Get(bundleId); } }

        public string DescriptionLocalisationId { get { return bundleId + "_desc"; } }
        public string Description { get { return Localization.Instance.Get(DescriptionLocalisationId); } }

        public PreRollInfo preroll;

        public bool unlockedByDefault;


        private JsonObject _categories;
        private bool _categoriesSet;
        public JsonObject Categories
        {
            get
            {
                // An empty JsonObject is the fallback, returned while categories is empty or after
                // it fails to parse.
                if (_categories == null)
                    _categories = new JsonObject();

                if (!_categoriesSet && !string.IsNullOrEmpty (categories))
                {
                    try
                    {
                        // Surrounding whitespace and double quotes are stripped, and the trimmed
                        // text is written back into categories before parsing.
                        categories = categories.Trim().Trim('"');
                        _categories = JsonConvert.DeserializeObject<JsonObject> (categories);
                    }
                    catch (Exception e)
                    {
                        UnityEngine.Debug.LogErrorFormat ("Exception when deserializing categories string: {0}\n\nMessage: {1}", categories, e.Message);
                    }

                    // Set even after a failed parse, so the text is parsed, or the error logged,
                    // at most once. While categories is empty the flag stays false, so a value
                    // assigned later is still parsed.
                    _categoriesSet = true;
                }

                return _categories;
            }
        }

        public bool IsCompetitionActive ()
        {
            if (!isCompetitionActive)
                return false;

            DateTime startDate;
            DateTime endDate;

            // Both dates must parse. If either fails, the competition counts as inactive even when
            // the flag is set.
            if (!DateTime.TryParse(competitionStartDate, out startDate) || !DateTime.TryParse(competitionEndDate, out endDate))
                return false;

            var now = DateTime.UtcNow;

            // Inclusive at both ends and compared against DateTime.UtcNow.
            return now >= startDate && now <= endDate;
        }

        #region GETTERS

        public bool HaveTracks
        {
            get
            {
                // Sums the list sizes of levels 1, 2 and 3, treating a missing key or a null list
                // as zero. Other level keys are ignored.
                int count = 0;
                if (tracks != null && tracks.ContainsKey(1))
                {
                    count += tracks[1] != null ? tracks[1].Count : 0;
                }
                if (tracks != null && tracks.ContainsKey(2))
                {
                    count += tracks[2] != null ? tracks[2].Count : 0;
                }
                if (tracks != null && tracks.ContainsKey(3))
                {
                    count += tracks[3] != null ? tracks[3].Count : 0;
                }
                return count != 0;
            }
        }

        /// <summary>
        /// Counts the distinct track codes across levels 1 to 3 that the content provider reports
        /// as cached, then compares that with count. Each of the three levels is indexed directly,
        /// so all must be present. For example, if level 1 holds cached codes a and b and level 2
        /// holds cached b and c, three codes are found: count 3 returns true and 4 returns false.
        /// overallCount is only logged.
        /// </summary>
        public bool HaveChachedTracks(int count)
        {
            List<string> trackIds = new List<string>();
            int overallCount = 0;
            for (int i = 1; i <= 3; i++)
            {
                if (tracks[i] != null)
                {
                    AddUniqueCount(trackIds, tracks[i].FindAll(tr => MELLENIAContentProvider.Instance.ContainsInCache(tr.code)));
                    overallCount += tracks[i].Count;
                }

            }
            UnityEngine.Debug.Log("HaveChachedTracks have " + overallCount);
            UnityEngine.Debug.Log("HaveChachedTracks have " + trackIds.Count + "  need " + count);
            return count <= trackIds.Count;
        }

        /// <summary>
        /// Appends the codes from newList that are not yet in have, so have never holds a
        /// duplicate. Each check is a linear List.Contains.
        /// </summary>
        protected void AddUniqueCount(List<string> have, List<TrackData> newList)
        {
            foreach(TrackData new_track in newList)
            {
                if (!have.Contains(new_track.code))
                    have.Add(new_track.code);
            }
        }

        /// <summary>
        /// Online, a level contributes all its tracks; offline, only those the content provider has
        /// cached. If fewer than 10 result, whole lists from the other two levels are appended in
        /// rotation. Level 1 borrows from 2 then 3, level 2 from 3 then 1, and level 3 from 1 then
        /// 2. Because whole lists are added, the result can exceed 10.
        /// </summary>
        public List<TrackData> GetTracksForLevel(int level)
        {
            if (tracks.ContainsKey(level))
            {
                int secondLevel;
                List<TrackData> tracklist = new List<TrackData>();
                if (tracks[level] != null)
                {
                    if (AppModes.Instance.IsOnline)
                    {
                        tracklist.AddRange(tracks[level]);
                    }
                    else
                    {
                        tracklist.AddRange(tracks[level].FindAll(tr => MELLENIAContentProvider.Instance.ContainsInCache(tr.code)));
                    }
                }

                if (tracklist.Count < 10)
                {
                    // For level 3, (3 % 3) + 1 gives 1 here, and ((3 + 1) % 3) + 1 gives 2 in the
                    // next block.
                    secondLevel = (level % 3) + 1;
                    UnityEngine.Debug.Log("  get tracks : total tracks now: "+ tracklist.Count +"\n  adding tracks from level: "+ secondLevel);
                    if (tracks.ContainsKey(secondLevel))
                    {
                        if (AppModes.Instance.IsOnline)
                        {
                            tracklist.AddRange(tracks[secondLevel]);
                        }
                        else
                        {
                            tracklist.AddRange(tracks[secondLevel].FindAll(tr => MELLENIAContentProvider.Instance.ContainsInCache(tr.code)));
                        }
                    }
                }

                if (tracklist.Count < 10)
                {
                    secondLevel = ((level+1) % 3) + 1;
                    UnityEngine.Debug.Log("  get tracks : total tracks now: " + tracklist.Count + "\n  adding tracks from level: " + secondLevel);
                    if (tracks.ContainsKey(secondLevel))
                    {
                        if (AppModes.Instance.IsOnline)
                        {
                            tracklist.AddRange(tracks[secondLevel]);
                        }
                        else
                        {
                            tracklist.AddRange(tracks[secondLevel].FindAll(tr => MELLENIAContentProvider.Instance.ContainsInCache(tr.code)));
                        }
                    }
                }
                
                return tracklist;
            }
            // A level missing from the dictionary returns the stored level 1 list itself, not a
            // copy, so changes to it affect the bundle. A found level always returns a new list.
            return tracks[1];
        }
        #endregion
        #region SETTERS
        public void SetTracksForLevel(int level, List<TrackData> data)
        {
            // A null list is ignored, so an existing level cannot be cleared this way. Otherwise
            // the list replaces any earlier one for that level.
            if (data != null)
            {
                if (tracks.ContainsKey(level))
                {
                    tracks[level] = data;
                }
                else
                {
                    tracks.Add(level, data);
                }
            }
        }

        /// <summary>
        /// Get tracks with AppleMusic ID's but yet unchecked
        /// </summary>
        /// <returns>The uncheckedapple tracks.</returns>
        public List<TrackData> GetUncheckedAppleTracks()
        {
            // Walks levels 1, 2 and 3 in order, each indexed directly, collecting tracks that have
            // a non-empty locale-specific Apple track ID and UNKNOWN availability. For levels 2
            // and 3, a track is skipped when one with the same uniqueId was already collected.
            List<TrackData> uncheckedTracks = new List<TrackData>();
            for (int i=0; i<tracks[1].Count;i++)
            {
                TrackData t = tracks[1][i];
                if (!string.IsNullOrEmpty(t.GetLocalisedAppleTrackID()))
                {
                    if (t.appleTrackAvailability == AppleTrackAvailability.UNKNOWN)
                    {
                        uncheckedTracks.Add(t);
                        continue;
                    }
                }
            }
            for (int i = 0; i < tracks[2].Count; i++)
            {
                TrackData t = tracks[2][i];
                if (!string.IsNullOrEmpty(t.GetLocalisedAppleTrackID()))
                {
                    if (t.appleTrackAvailability == AppleTrackAvailability.UNKNOWN && !uncheckedTracks.Contains((x=>x.uniqueId == t.uniqueId)))
                    {
                        uncheckedTracks.Add(t);
                        continue;
                    }
                }
            }
            for (int i = 0; i < tracks[3].Count; i++)
            {
                TrackData t = tracks[3][i];
                if (!string.IsNullOrEmpty(t.GetLocalisedAppleTrackID()))
                {
                    if (t.appleTrackAvailability == AppleTrackAvailability.UNKNOWN && !uncheckedTracks.Contains((x => x.uniqueId == t.uniqueId)))
                    {
                        uncheckedTracks.Add(t);
                        continue;
                    }
                }
            }
            return uncheckedTracks;
        }

        public void SetTrackAppleAvailability(string trackCode, AppleTrackAvailability avail)
        {
            // Sets availability on the first track with a matching code in each of levels 1 to 3.
            // The TrackData object is changed in place, so any list holding the same object sees
            // the new value.
            for (int i = 1; i <= 3; i++)
            {
                if (tracks.ContainsKey(i))
                {
                    List<TrackData> tl = tracks[i];
                    TrackData t = tl.Find(x => x.code == trackCode);
                    if (t != null)
                        t.appleTrackAvailability = avail;
                    tracks[i] = tl;
                }
            }
        }

        #endregion

        #region QR HELPERS

        public MusicBundleLevel GetLevelData(int bundleLevel)
        {
            // Only 1, 2 and 3 map to level data; any other number gives null.
            switch (bundleLevel)
            {
                case 1:
                    return level1;
                case 2:
                    return level2;
                case 3:
                    return level3;
            }
            return null;
        }

        /// <summary>
        /// Thresholds are lower bounds. With starValue1 10, starValue2 20 and starValue3 30: 9
        /// discs give 0 stars, 15 give 1, 29 give 2 and 30 give 3. An unknown level gives 0.
        /// </summary>
        public int CalculateStarsForDiscs(int discs, int bundleLevel)
        {
            MusicBundleLevel level_data = GetLevelData(bundleLevel);

            if (level_data == null)
            {
                return 0;
            }

            if (discs < level_data.starValue1)
            {
                return 0;
            }

            if (discs < level_data.starValue2)
            {
                return 1;
            }

            if (discs < level_data.starValue3)
            {
                return 2;
            }

            return 3;
        }

        public TrackData FindTrack(Predicate<TrackData> predicate)
        {
            if (predicate == null)
            {
                throw new ArgumentNullException("predicate");
            }

            // Searches the public level1 to level3 track lists, not the per-level dictionary, and
            // returns the first match in level order.
            MusicBundleLevel[] levels = { level1, level2, level3 };

            for (int i = 0; i < levels.Length; ++i)
            {
                TrackData data = levels[i].tracks.Find(x => predicate(x));
                if (data != null)
                {
                    return data;
                }
            }

            return null;
        }

        public TrackData GetTrack(string shortCode)
        {
            // Exact, case-sensitive match on the track code.
            return FindTrack(t => t.code == shortCode);
        }
        #endregion

        #region PRICE HELPERS

        public int GetCurrentPrice()
        {
            var endDiscountDate = Utils.Converter.DateTimeFormSecondsUnix(discountDueDate);
            // The discount applies only while discountPrice is positive and the due date,
            // converted by Converter.DateTimeFormSecondsUnix, is strictly later than the current
            // UTC time. Otherwise the regular price is returned.
            return discountPrice > 0 && endDiscountDate > DateTime.UtcNow
                ? discountPrice : price;
        }

		#endregion 
	}

	[Serializable]
	public class MusicBundleLevel
	{
		public int starValue1;
		public int starValue2;
		public int starValue3;
		public int quizCount;
		public int answerTime;
		public float multiplierV1;
		public float multiplier;



		public MusicBundleLevel()
		{
		}



		public float MultiplierValue
		{
			// A multiplierV1 with magnitude above 0.001 takes precedence over multiplier. For
			// example, multiplierV1 0.25 gives 1.25 whatever multiplier is, while multiplierV1 0
			// with multiplier 0.5 gives 1.5.
			get { return 1.0f + (Math.Abs (multiplierV1) > 0.001f ? multiplierV1 : multiplier); }
		}



		public List<TrackData> tracks;
	}

	[Serializable]
	public class TrackData
	{
		public TrackData()
		{
		}

		public string author;
		public string name;
		public string downloadLinkIos;
		public string downloadLinkAndroid;
		public string downloadLinkDefault;
		public string downloadLinkAppleMusic;
		public string downloadLinkAppleMusicUK;
		public string downloadLinkAppleMusicOther;

		public string AppleAlbumID;
		public string AppleTrackID;
		public string AppleTrackIDUK;
		public string AppleTrackIDOther;
		public AppleTrackAvailability appleTrackAvailability;

		public string code;
		public int level;
		public string albumArtworkCode;
		public string mediaNetCode;

		private string _uniqueId;
		public string uniqueId
		{
			get
			{
				// Built on first read and then cached, so later changes to name, author or code do
				// not alter it. name and author must be non-null, while a null code contributes
				// nothing. For example, name " Song ", author "Band" and code "X1" give
				// "songbandx1".
				if (string.IsNullOrEmpty (_uniqueId))
				{
					_uniqueId = name.Trim ().ToLower () + author.Trim ().ToLower () + (code == null ? string.Empty : code.Trim ().ToLower ());
				}
				return _uniqueId;
			}
		}

		public int offset;
		public int generatedOffset;
		public int playbackTime;

		public string GetLocalisedAppleTrackID()
		{
			// A non-empty AppleTrackIDOther wins over the locale. Otherwise the UK locale gets
			// AppleTrackIDUK, and US or any other locale gets AppleTrackID.
			if (!string.IsNullOrEmpty (AppleTrackIDOther))
				return AppleTrackIDOther;
			switch (PlayerProfile.PlayerProfile.Instance.GetAppleMusicLocale ())
			{
				case PlayerProfile.PlayerProfile.AppleMusicLocale.UK:
					return AppleTrackIDUK;
				case PlayerProfile.PlayerProfile.AppleMusicLocale.US:
				default:
					return AppleTrackID;
			}
		}

		public string GetLocalisedAppleTrackURL()
		{
			// Same precedence as GetLocalisedAppleTrackID: the Other link first, then the UK link
			// for the UK locale, and otherwise the default Apple Music link.
			if (!string.IsNullOrEmpty(downloadLinkAppleMusicOther))
				return downloadLinkAppleMusicOther;
			switch (PlayerProfile.PlayerProfile.Instance.GetAppleMusicLocale ())
			{
				case PlayerProfile.PlayerProfile.AppleMusicLocale.UK:
					return downloadLinkAppleMusicUK;
				case PlayerProfile.PlayerProfile.AppleMusicLocale.US:
				default:
					return downloadLinkAppleMusic;
			}
		}
	}

    /// <summary>
    /// Serves the given file list with NoCache and file-name cache keys. A ResourcesObjectLoader is
    /// registered through WithLoaderAndDestructor to load the content.
    /// </summary>
    public class InternalContentProvider : ContentProvider, IInternalContentProvider
    {
        private readonly IEnumerable<string> _files;

        public InternalContentProvider(IEnumerable<string> files, IAsyncOperationQueue queue = null)
            : base(new NoCache (), new FileNameCacheKeyProvider (), queue)
        {
            if (files == null)
            {
                throw new ArgumentNullException("files");
            }

            _files = files;

            this.WithLoaderAndDestructor(new ResourcesObjectLoader() );

        }

        /// <summary>
        /// The type is ignored. A path matches when it equals a listed file under a
        /// case-insensitive comparison, so "Intro" matches "intro".
        /// </summary>
        public bool Contains(string path, Type type)
        {
            return (_files != null && _files.Exists(x => String.Compare(x, path, true) == 0));
        }
    }
}
