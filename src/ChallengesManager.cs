/*
 * Holds challenge definitions in a table indexed by difficulty and metric type, and turns a played
 * bundle's progress into medal rewards. InitChallenges must run before ManageChallenges, which
 * reads the table. ManageChallenges resets and fills XPGained and challengeMessage, which
 * SendXPGainedFromChallenges and SendMessages then read. Instance is created lazily on first
 * access.
 */
using System.Collections.Generic;
using MELLENIA.PlayerProfile;
using MELLENIA.GUI;
using MELLENIA.Cache;

public class ChallengesManager
{
    #region Instance
    public bool Inited { get; private set; }
    static ChallengesManager _instance;
    public static ChallengesManager Instance
    {
        get
        {
            if (_instance == null)
            {
                UnityEngine.Debug.Log("<color=white> CREATE ChallengeManager INSTANCE</color>");
                _instance = new ChallengesManager();
                _instance.Inited = false;
            }
            return _instance;
        }
    }

    #endregion

    #region Public members

    /// <summary>
    /// Indexed as challenges[difficulty][type], with 3 rows of 16 slots; slots with no matching
    /// entry stay null.
    /// </summary>
    public Challenge[][] challenges;
    
    #endregion
    
    #region Private members
    private int XPGained;
    public Dictionary<string, int> challengeMessage;
    #endregion

    #region Public API
    public void InitChallenges(bool success, object data)
    {
        if (success)
        {
            // data must be a Challenge[]; any other type gives null and the loop below throws.
            Challenge[] temp = data as Challenge[];

            challenges = new Challenge[3][];
            for (int i = 0; i < 3; i++)
            {
                challenges[i] = new Challenge[16]; // Number of metrics
            }
            for (int challengeCount = 0; challengeCount < temp.Length; challengeCount++)
            {
                // difficulty must be 0-2 and type 0-15; a later entry with the same pair replaces
                // the earlier one.
                challenges[temp[challengeCount].difficulty][temp[challengeCount].type] = temp[challengeCount];
            }
        }
        else
        {
            UnityEngine.Debug.Log("Error - Challenges not loaded!");
        }
    }


    public int SendXPGainedFromChallenges()
    {
        return XPGained;
    }

    public void ManageChallenges(int[] newChallengeValues, string bundleID  )
    {
        // Both results are reset on every call, so earlier rewards are lost unless they are read
        // first.
        XPGained = 0;
        challengeMessage = new Dictionary<string, int>();
        MusicBundle musicBundle = MELLENIAContentProvider.Instance.GetAllowedBundlesList().Find(b => b.bundleId == bundleID);
        BoughtBundleData bundle = PlayerProfile.Instance.BoughtMusicBundles.Find(b => b.bundleId == bundleID);
        // A bundle the player has not bought records nothing; musicBundle must be found among the
        // allowed bundles, and both value arrays need at least 16 entries.
        if (bundle != null)
        {
            for (int i = 0; i < challenges[(int)musicBundle.difficulty].Length; i++)
            {
                HandleChallenge(bundle.challengeValues[i], newChallengeValues[i], challenges[(int)musicBundle.difficulty][i] );
            }
        }
    }

    /// <summary>
    /// Awards at most one medal per call, the next one above oldProgress. With targets 10/20/30,
    /// old 5 and current 20, the sum 25 passes silver, but old is below bronze so only bronze is
    /// awarded. Old progress at or above gold awards nothing.
    /// </summary>
    private void HandleChallenge( int oldProgress, int currentProgress, Challenge challenge)
    {
        int sum = oldProgress + currentProgress;
        if (oldProgress < challenge.bronzeMedal.target)
        {
            if (sum >= challenge.bronzeMedal.target)
            {
                UnityEngine.Debug.Log("<color=green> BRONZE CHALLENGE COMPLETE</color>");
                ManageRewards(challenge.bronzeMedal.reward, challenge.bronzeMedal.description, challenge.bronzeMedal.target);
            }
        }
        else if (oldProgress >= challenge.bronzeMedal.target && oldProgress < challenge.silverMedal.target)
        {
            if (sum >= challenge.silverMedal.target)
            {
                UnityEngine.Debug.Log("<color=green> SILVER CHALLENGE COMPLETE</color>");
                ManageRewards(challenge.silverMedal.reward, challenge.silverMedal.description, challenge.silverMedal.target);
            }
        }
        else if( oldProgress >= challenge.silverMedal.target && oldProgress < challenge.goldMedal.target )
        {
            if(sum >= challenge.goldMedal.target)
            {
                UnityEngine.Debug.Log("<color=green> GOLD CHALLENGE COMPLETE</color>");
                ManageRewards(challenge.goldMedal.reward, challenge.goldMedal.description, challenge.goldMedal.target);
            }
        }
    }
    #endregion

    /// <summary>
    /// Dictionary.Add throws when two completed medals share the same description.
    /// </summary>
    private void ManageRewards(int reward, string desc, int amount)
    {
        XPGained += reward;
        challengeMessage.Add(desc, amount);
    }

    public void SendMessages()
    {
        // Needs ManageChallenges to have run first, since challengeMessage starts null.
        if (challengeMessage.Count > 0)
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("ChallengesCompleted", challengeMessage);
            GUISystem.Instance.ShowPopup("ChalllengeBanner", data);
        }
    }
}
