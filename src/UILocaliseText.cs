/*
 * Sets a TextMeshPro text from a localisation key and replaces placeholder tokens with values
 * supplied through SetTokenValue before display. Each token value is either used literally or
 * treated as a key and looked up, depending on its flag. The text component and the buffer are
 * created in Start, which LocaliseText also calls itself if it runs first.
 */
using MELLENIA.LocalizationModule;
using MELLENIA.Utils;
using System.Text;
using TMPro;
using UnityEngine;

public class UILocaliseText : MonoBehaviour
{
    StringBuilder sb;
    public string localisationKey;
    private TextMeshProUGUI textMesh;

    private string[] tokenValues = new string[(int)UILocalisation.TokenType.MAX];
    private bool[] localisedTokens = new bool[(int)UILocalisation.TokenType.MAX];

    /// <summary>
    /// True when any token has a value; otherwise the looked-up text is shown unchanged.
    /// </summary>
    private bool HasTokenValues { get { for (int i = 0; i < (int)UILocalisation.TokenType.MAX; i++) if (tokenValues[i] != null) return true; return false; } }

    private void Start()
    {
        textMesh = GetComponent<TextMeshProUGUI>();
        // Both the capacity and the maximum capacity are 1024, so the built text cannot grow past
        // 1024 characters.
        sb = new StringBuilder(1024, 1024);
    }

    public void LocaliseText()
    {
        if (textMesh == null)
            Start();

        // An empty key leaves the text as it is.
        if (string.IsNullOrEmpty(localisationKey))
            return;

        string result = Singleton<Localization>.Instance.Get(localisationKey);

        if (!HasTokenValues)
        {
            sb.Length = 0;
            sb.Append(result);
            textMesh.SetText(sb);
            return;
        }

        for (int i = 0; i < (int)UILocalisation.TokenType.MAX; i++)
        {
            if (tokenValues[i] == null)
                continue;

            string valueString = localisedTokens[i] ? Singleton<Localization>.Instance.Get(tokenValues[i]) : tokenValues[i];
            // Replace substitutes every occurrence, so "Level %level%" with Level set to "5"
            // becomes "Level 5".
            result = result.Replace(UILocalisation.Tokens[i], valueString);
        }

        sb.Length = 0;
        sb.Append(result);
        textMesh.SetText(sb);
    }
    public void SetTokenValue(UILocalisation.TokenType token, string value, bool localised = false)
    {
        // Values persist across LocaliseText calls until reset, and passing null clears just that
        // token.
        tokenValues[(int)token] = value;
        localisedTokens[(int)token] = localised;
    }
    public void ResetTokenValues()
    {
        for (int i = 0; i < (int)UILocalisation.TokenType.MAX; i++)
        {
            tokenValues[i] = null;
            localisedTokens[i] = false;
        }
    }
}
