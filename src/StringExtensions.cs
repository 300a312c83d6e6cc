/*
 * Translation shorthands over LocalizedDictionary, with filling of an [X] or [x] placeholder or of
 * a named placeholder.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public static class StringExtensions {
    public static string Translation(this string value) {
        // When IsHighRessLanguage is set, every '$' in the translation becomes '₭'.
        if(LocalizedFontHandler.IsHighRessLanguage)
            return LocalizedDictionary.Translate(value).Replace('$','₭');
        else
            return LocalizedDictionary.Translate(value);
    }

    public static string Translation(this string value, string parameter) {
        // Translates first, then fills the placeholder: a translation "Pay [X]" with "5" gives
        // "Pay 5". Matching is case-sensitive, so only those two spellings are replaced.
        return ReplaceXParameter(Translation(value),parameter);
    }
	
	public static string Translation(this string value, int parameter) {
		return Translation(value, parameter.ToString());
	}
    
    public static string ReplaceXParameter(this string value, string parameter) {
        return value.Replace("[X]", parameter).Replace("[x]", parameter);
    }
	
	public static string ReplaceParameter(this string value, string parameterName, string parameter) {
		return value.Replace(parameterName, parameter);
	}
}
