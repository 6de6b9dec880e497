/*
 * Normalizes and checks a display name. Process trims spaces and collapses whitespace runs, and
 * Validate checks length against the AppConstants limits and then a case-insensitive pattern from
 * localization. GetErrorMessage maps a result to localized text.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using MELLENIA.LocalizationModule;
using MELLENIA.Constants;
using MELLENIA.GUI;
using MELLENIA.Utils;

public class DisplayNameValidator
{
    public enum ValidationResult
    {
        OK,
        TooShort,
        TooLong,
        SwearMatch,
    }

    public DisplayNameValidator()
    {
    }

    public static string GetErrorMessage(DisplayNameValidator.ValidationResult result)
    {
        // OK has no case here, so it returns null.
        string res = null;
        switch (result)
        {
            case DisplayNameValidator.ValidationResult.TooShort:
                res = Localization.Instance.Get("inputTooShortError");
                break;
            case DisplayNameValidator.ValidationResult.TooLong:
                res = Localization.Instance.Get("inputTooLongError");
                break;
            case DisplayNameValidator.ValidationResult.SwearMatch:
                res = Localization.Instance.Get("inputSwearMatchError");
                break;
        }

        return res;
    }

    public static string Process(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return name;
        }
        // Only space characters are trimmed; the collapse then turns other whitespace into a
        // space, so "\tAb" becomes " Ab" with the leading space kept.
        name = name.Trim(new char[] { ' ' });
        name = Regex.Replace(name, @"\s+", " ");
        return name;
    }

    /// <summary>
    /// Validate the specified name.
    /// </summary>
    /// <param name="name">Name.</param>
    public static ValidationResult Validate(string name)
    {
        // The checks run in order, so a too-short name is reported as TooShort even if it also
        // matches the swear pattern.
        if (string.IsNullOrEmpty(name) || name.Length < AppConstants.Instance.MinSymbolsCountForDisplayName)
        {
            return ValidationResult.TooShort;
        }
        if (name.Length > AppConstants.Instance.MaxSymbolsCountForDisplayName)
        {
            return ValidationResult.TooLong;
        }
        if (Regex.IsMatch(name, Localization.Instance.Get("swearRegex"), RegexOptions.IgnoreCase))
        {
            return ValidationResult.SwearMatch;
        }
       

        return ValidationResult.OK;

    }
}
