using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Localization data that can be interpreted by unity's Json Utility
/// </summary>
[Serializable]
public class StructuredLocalizationData
{
    /// <summary>
    /// Version information
    /// </summary>
    public static string version = "10";

    /// <summary>
    /// The orders of languages in all rows to follow (which language each placed in translation row will be parsed as). The first must allways be english.
    /// </summary>
    private static string[] languages = new[]
        {
            /* 0 - English  */ "en",
            /* 1 - Dansk    */ "da",
            /* 2 - German   */ "de",
            /* 3 - French   */ "fr",
            /* 4 - Chinese  */ "zh",
            /* 5 - Russian  */ "ru",
            /* 6 - Polish   */ "pl",
        };

    /// <summary>
    /// Checks if a language is supported
    /// </summary>
    public static bool IsLanguageSupported(string ID)
    {
        // An exact, case-sensitive match against the list, so "EN" is not supported.
        foreach(var l in languages)
        {
            if (ID == l)
                return true;
        }

        return false;
    }

    /// <summary>
    /// The actual data
    /// </summary>
    public List<Row> rows;

    /// <summary>
    /// Unformattes localization data. Uses column indexes for translation data
    /// </summary>
    [Serializable]
    public class Row
    {
        public string id;
        public string contextInfo;
        public string manualComment;
        public string hasChanges;
        public string version;
        /// <summary>
        /// One slot for each entry in languages, in the same order. Index 0 is the English text
        /// that every lookup and merge keys on.
        /// </summary>
        public string[] translations = new string[languages.Length];


        public Row(string id, string contextInfo, string originalText)
        {
            this.id = id;
            this.contextInfo = contextInfo;
            // Line endings are stored as CRLF, so "a\nb" and "a\r\nb" both become "a\r\nb".
            translations[0] = originalText.Replace("\r", "").Replace("\n", "\r\n");
            // Every new row is stamped with today's date, in the machine's culture format, and
            // with the current version.
            hasChanges = DateTime.Today.ToShortDateString();
            version = StructuredLocalizationData.version;
        }

        public Row()
        {
            hasChanges = DateTime.Today.ToShortDateString();
            version = StructuredLocalizationData.version;
        }
    }

    /// <summary>
    /// Initialize structured data with only the header row
    /// </summary>
    public StructuredLocalizationData()
    {
        // The default instance holds only the header row, whose translations are the language IDs.
        // SetUpLanguage finds its column there.
        rows = new List<Row>();

        Row row = new Row();

        row.id = "id";
        row.contextInfo = "auto generated context info";
        row.manualComment = "comments";
        row.hasChanges = "last changed";
        row.version = "v.";

        //Copy the language list into headers (this will be the first line)
        languages.CopyTo(row.translations, 0);

        // Kept because the header's column 0 is "en", which is not empty.
        AddRowIfTextKeyIsNotEmpty(row);
    }

    /// <summary>
    /// Initialize structured data from a 2D string
    /// </summary>
    public StructuredLocalizationData(string[,] matrix)
    {
        rows = new List<Row>();
        // Expects at least five columns: id, context, comment, date and version, then one column
        // per language. Translations beyond the matrix width stay null, and columns past the
        // language count are ignored.
        for (int i = 0; i < matrix.GetLength(0); i++)
        {
            
            Row row = new Row();
            row.id = matrix[i, 0];
            row.contextInfo = matrix[i, 1];
            row.manualComment = matrix[i, 2];
            row.hasChanges = matrix[i, 3];
            row.version = matrix[i, 4];

            for (int j = 0; j < row.translations.Length && j + 5 < matrix.GetLength(1); j++)
            {
                row.translations[j] = matrix[i, j + 5];
            }

            // Rows whose English cell is empty, such as blank lines, are dropped.
            AddRowIfTextKeyIsNotEmpty(row);
        }


    }

    /// <summary>
    /// Adds a translation row if it is not empty and has translation data
    /// </summary>
    public void AddRowIfTextKeyIsNotEmpty(Row row)
    {

        if (row.translations == null || row.translations.Length == 0)
        {
            Debug.Log("Yo mamma! missing stuff in translation row");
            return;
        }

        if (string.IsNullOrEmpty(row.translations[0]))
            return;

        rows.Add(row);

    }

    /// <summary>
    /// Create a copy with all duplicate rows removed (removes duplicates based on the english translation provided)
    /// </summary>
    public StructuredLocalizationData MakeCopyWithoutDuplicateRows()
    {
        StructuredLocalizationData copy = new StructuredLocalizationData();

        // Replaces the header the constructor added. The source's own header row survives as the
        // first row kept, and the Row objects are shared, not copied.
        copy.rows = new List<Row>();

        Dictionary<string, Row> dictionery = new Dictionary<string, Row>();

        foreach(var r in rows)
        {
            // The first row for each normalized English text is kept.
            var key = LocalizedDictionary.NormalizeKey(r.translations[0]);

            if(!dictionery.ContainsKey(key))
            {
                dictionery.Add(key, r);
                copy.rows.Add(r);
            }
        }

        return copy;
    }

    /// <summary>
    /// Convert the localization data into a csv format
    /// </summary>
    public string ToCsvFormat()
    {
        // Every value, the last in a row included, is followed by a comma. Rows end with \n only,
        // which is what CSVParser.Parse splits on.
        StringBuilder builder = new StringBuilder();

        for (int i = 0; i < rows.Count; i++)
        {
            var row = rows[i];
            builder.Append(StringValueToCSVCell(row.id));
            builder.Append(StringValueToCSVCell(row.contextInfo));
            builder.Append(StringValueToCSVCell(row.manualComment));
            builder.Append(StringValueToCSVCell(row.hasChanges));
            builder.Append(StringValueToCSVCell(row.version));

            foreach (var translation in row.translations)
            {
                builder.Append(StringValueToCSVCell(translation));
            }

            builder.Append("\n");

        }

        return builder.ToString();

    }

    /// <summary>
    /// Converts a string into a csv cell
    /// </summary>
    private string StringValueToCSVCell(string text)
    {
        if (string.IsNullOrEmpty(text))
            return ",";

        // Values are always quoted with inner quotes doubled, so commas and line breaks inside a
        // value survive Parse.
        return '"' + text.Replace("\"", "\"\"") + '"' + ',';
    }

    /// <summary>
    /// Merge another data into this one. This prioritizes data from fromData over data from this, meaning it will overrite anything it can.
    /// Only merges the common language rows.
    /// Will attempt to match based on the normalized english translation at first, then based on system id.
    /// </summary>
    private StructuredLocalizationData MergeFrom(StructuredLocalizationData fromData)
    {
        //The dictionaries we use to map new translated data to old ids
        Dictionary<string, Row> englishTranslationLookup = new Dictionary<string, Row>();
        // In both lookups the first row for a key wins.
        Dictionary<string, Row> systemIDLookup = new Dictionary<string, Row>();

        //Map all data from
        foreach (var r in fromData.rows)
        {
            var englishTranslationKey = LocalizedDictionary.NormalizeKey(r.translations[0]);
            var systemIDKey = LocalizedDictionary.NormalizeKey(r.id);

            if (!englishTranslationLookup.ContainsKey(englishTranslationKey))
                englishTranslationLookup.Add(englishTranslationKey, r);

            if (!systemIDLookup.ContainsKey(systemIDKey))
                systemIDLookup.Add(systemIDKey, r);
        }

        //for each row with a translation, we attempt to match it with an existing row
        for (int i = 1; i < rows.Count; i++)
        {
            // The loop starts at 1, so this data's header row is never changed.
            Row toAddRow = rows[i];
            string lookupKey;

            //attempt to find relevant row based on english idenifier
            lookupKey = LocalizedDictionary.NormalizeKey(toAddRow.translations[0]);

            // A row found by English text also brings its date and version. A row found by id
            // brings only translations and the comment.
            if (englishTranslationLookup.ContainsKey(lookupKey))
            {
                MergeRowsFromTranslatedToSystem(englishTranslationLookup[lookupKey], toAddRow, true);
            }
            //try to find old row based on system id
            else
            {
                lookupKey = LocalizedDictionary.NormalizeKey(toAddRow.id);

                if (systemIDLookup.ContainsKey(lookupKey))
                {
                    MergeRowsFromTranslatedToSystem(systemIDLookup[lookupKey], toAddRow, false);
                }

            }
        }

        // The rows of this instance are changed in place, and the same instance is returned.
        return this;
    }

    /// <summary>
    /// Merges rows translations and some meta data
    /// </summary>
    private static void MergeRowsFromTranslatedToSystem(Row from, Row to, bool wasMatchedByRealText)
    {
        // The comment is always overwritten, even with a null or empty value.
        to.manualComment = from.manualComment;

        //save the old translations
        for (int i = 1; i < languages.Length && i < from.translations.Length; i++)
        {
            // Column 0 is never copied, so the receiving row keeps its own English text.
            to.translations[i] = from.translations[i];
        }

        //if matched through the english text, then we also save some meta data
        if (wasMatchedByRealText)
        {
            if (!string.IsNullOrEmpty(from.hasChanges))
                to.hasChanges = from.hasChanges;

            if (!string.IsNullOrEmpty(from.version))
                to.version = from.version;

        }
    }

    /// <summary>
    /// Merges sheets, with priority from: fromTranslators, then oldSystem, and lastly newSystem
    /// </summary>
    public static StructuredLocalizationData MergeSheets(StructuredLocalizationData newSystem, StructuredLocalizationData oldSystem, StructuredLocalizationData fromTranslators)
    {
        // oldSystem is merged into first and is modified. Translator values override old ones, and
        // the result then overrides newSystem's translations and comments, while newSystem keeps
        // its English texts.
        return newSystem.MergeFrom(oldSystem.MergeFrom(fromTranslators));
    }
}
