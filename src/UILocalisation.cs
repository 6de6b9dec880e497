/*
 * Collects every UILocaliseText under this singleton into a fixed table during Setup, then
 * localises them all right away and again whenever the localisation module raises its
 * locale-updated event, which Start subscribes to. The table is null-terminated: slots past the
 * found count are cleared, so LocaliseAllText can stop at the first empty slot. Nothing is
 * localised while the serialized enabled flag is off.
 */
using MELLENIA.LocalizationModule;
using MELLENIA.Utils;
using UnityEngine;

public class UILocalisation : UnitySingleton<UILocalisation>
{
    public enum TokenType
    {
        PlayerID = 0,
        FriendName = 1,
        Amount = 2,
        Total = 3,
        Level = 4,
        PackName = 5,
        Price = 6,
        MAX
    }
    /// <summary>
    /// These placeholders are indexed by TokenType value, so their order must match the enum, and
    /// MAX equals their count of seven.
    /// </summary>
    public static string[] Tokens = new string[] { "%player_id%", "%friend_name%", "%amount%", "%total%", "%level%", "%pack_name%", "%price%" };

    [SerializeField]
    private bool localisationEnabled;
    public bool Enabled => localisationEnabled;

    private const int MAX_NUM_OF_TEXTS = 4096;
    private UILocaliseText[] localisedTexts = new UILocaliseText[MAX_NUM_OF_TEXTS];

    private void Start()
    {
        Singleton<Localization>.Instance.EvLocaleUpdated += LocaliseAllText;
    }

    public void Setup()
    {
        // Passing true also returns inactive children, so hidden texts are registered as well.
        UILocaliseText[] locTexts = GetComponentsInChildren<UILocaliseText>(true);
        if (locTexts.Length > MAX_NUM_OF_TEXTS)
            Debug.LogErrorFormat("Localised text elements greater than the maximum ({0}/{1}), either increase max texts number or reduce number of texts needed to localise.", locTexts.Length, MAX_NUM_OF_TEXTS);
        else
            Debug.LogFormat("{0} localised text elements found.", locTexts.Length);

        // When more than 4096 texts are found, the error is logged and only the first 4096 are
        // kept.
        int length = Mathf.Min(locTexts.Length, MAX_NUM_OF_TEXTS);
        for (int i = 0; i < length; i++)
        {
            localisedTexts[i] = locTexts[i];
        }
        for (int i = length; i < MAX_NUM_OF_TEXTS; i++)
        {
            localisedTexts[i] = null;
        }

        LocaliseAllText();
    }

    public void LocaliseAllText()
    {
        if (!localisationEnabled)
            return;

        for (int i = 0; i < MAX_NUM_OF_TEXTS; i++)
        {
            // The first null slot marks the end of the registered texts.
            if (localisedTexts[i] == null)
                break;

            localisedTexts[i].LocaliseText();
        }
    }

    private void Update()
    {
    }
}
