/*
 * Wraps a TextMeshPro text, an optional TMP input field and an optional localisation component
 * found on the same object. Init must run first, because it fetches the components and creates the
 * shared StringBuilder. Text is written through that one buffer, which is cleared on each call and
 * limited to MaxCharNum characters.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UITextbox : UIElement
{
    /// <summary>
    /// Used as both the capacity and the maximum capacity of the buffer. Appending more than 1024
    /// characters makes StringBuilder throw ArgumentOutOfRangeException.
    /// </summary>
    public const int MaxCharNum = 1024;
    private TextMeshProUGUI _textMesh;
    private TMP_InputField _tmpInputField;
    private System.Text.StringBuilder sb;
	private UILocaliseText localiseText;

    public string Text
    {
        get { return _textMesh.text; }
    }

    public string InputText
    {
        get 
        {
            // Gives an empty string rather than throwing when the object has no TMP_InputField.
            if ( !IsInputField) return string.Empty;
            return _tmpInputField.text; 
        }
    }

    // Color
    public Color Color
    {
        get { return _textMesh.color; }
        set { _textMesh.color = value; }
    }

    public bool IsInputField
    {
        get { return _tmpInputField != null; }
    }

    public override void Init()
    {
        base.Init();

        _textMesh = GetComponent<TextMeshProUGUI>();
        _tmpInputField = GetComponent<TMP_InputField>();
		localiseText = GetComponent<UILocaliseText>();
        // The buffer is created once and reused by SetText and SetInputText, so repeated updates
        // do not allocate a new builder.
        sb = new System.Text.StringBuilder(MaxCharNum,MaxCharNum);
    }

    public void SetLocalisationKey(string key)
    {
        // Each localisation method returns silently when no UILocaliseText component was found in
        // Init.
        if(!localiseText)return;
        localiseText.localisationKey = key;
    }

    public void SetLocalisationToken(UILocalisation.TokenType token, string value, bool localised = false)
    {
        if (!localiseText) return;
        localiseText.SetTokenValue(token, value, localised);
    }

    public void ResetLocalisationTokens()
    {
        if (!localiseText) return;
        localiseText.ResetTokenValues();
    }

    public void Localise()
    {
        if ( !localiseText )return;
        localiseText.LocaliseText();
    }

    public void SetText( string text ) 
    {
        // Setting Length to 0 clears the previous text before the new value is appended.
        sb.Length = 0;
        sb.Append( text );
        _textMesh.SetText( sb );
    }

    public void SetInputText( string text )
    {
        // Does nothing on a plain text object. Otherwise it uses the shared buffer and assigns its
        // string form to the input field.
        if ( !IsInputField ) return;
        sb.Length = 0;
        sb.Append( text );
        _tmpInputField.text = sb.ToString();
    }

}
