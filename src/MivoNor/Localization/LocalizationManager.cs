/*
 * Loads a CSV text resource into a grid of strings and looks up display text by key for the
 * selected language. Init parses the grid, finds each language's column in a header row, then
 * restores the saved language from PlayerPrefs. GetText reads that grid and column map, so it only
 * works after Init has run. ChangeLanguageTo saves a new choice and raises a static event that
 * listeners use to refresh their text. The static helpers convert between CSV text and 2D arrays
 * and fetch cells by header names.
 */
using MivoNor.Utils;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace MivoNor.Localization
{
    public class LocalizationManager : MonoSingleton<LocalizationManager>
    {
        private const string UNKNOWN_KEY = "???";

        [Header("Parsing Settings")]
        [SerializeField] private int languageKeyRow;
        [SerializeField] private int languageKeyColumn;

        [Space(10)]
        [SerializeField] private string dictionaryPath = "Language/Dict";

        private const char ROW_SEPARATOR = '\n';
        private const char COL_SEPARATOR = ',';

        /// <summary>
        /// Cells are indexed [row, column]. Each CSV line is a row, and the column count is fixed
        /// by the first line.
        /// </summary>
        private string[,] dictionary;

        private Language currentLanguage;
        /// <summary>
        /// Maps each language to its column in the grid, or to -1 when its code is absent from the
        /// header row.
        /// </summary>
        private System.Collections.Generic.Dictionary<Language, int> colMap = new System.Collections.Generic.Dictionary<Language, int>();

        /// <summary>
        /// Member names must match header cells exactly, since Init compares them through
        /// ToString(). The int values are what PlayerPrefs stores, so reordering members changes
        /// which language a saved value means.
        /// </summary>
        [System.Serializable]
        public enum Language
        {
            en,
            fr,
            it,
            jp,
        }

        public static event LanguageChangedDelegate OnLanguageChanged;

        public Language CurrentLanguage { get { return currentLanguage; } }

        /// <summary>
        /// Builds a new CultureInfo on every read. en, fr and jp get explicit regional cultures,
        /// while any other member, such as it, is passed by name and gives the culture for that
        /// code.
        /// </summary>
        public CultureInfo CurrentCulture
        {
            get
            {
                switch (currentLanguage)
                {
                    case Language.en: return new CultureInfo("en-AU");
                    case Language.fr: return new CultureInfo("fr-FR");
                    case Language.jp: return new CultureInfo("ja-JP");
                    default: return new CultureInfo(currentLanguage.ToString());
                }
            }
        }

        protected override void Init()
        {
            dictionary = CsvToMultiArray(dictionaryPath);

            foreach (Language lang in System.Enum.GetValues(typeof(Language)))
            {
                var langKey = lang.ToString();
                var foundIndex = -1;

                // Scans the header row rightwards from languageKeyColumn. With a header key,en,fr
                // and both settings 0, en maps to 1 and fr to 2, while it and jp stay -1.
                for (int colIndex = languageKeyColumn; colIndex < dictionary.GetLength(1); ++colIndex)
                {
                    if (string.Equals(langKey, dictionary[languageKeyRow, colIndex]))
                    {
                        foundIndex = colIndex;
                        break;
                    }
                }
                // Add throws on a language already in the map, so this loop expects an empty
                // colMap.
                colMap.Add(lang, foundIndex);
            }

            // if player pref not set, set it to defaut language
            if (!HasLanguage()) PlayerPrefs.SetInt("Language", (int)Language.en);

            // The stored int is cast straight to Language. With no saved value, the line above has
            // just written en (0).
            currentLanguage = (Language)PlayerPrefs.GetInt("Language");
        }

        public bool HasLanguage()
        {
            return PlayerPrefs.HasKey("Language");
        }


        /// <summary>
        /// get localized text using key
        /// </summary>
        public string GetText(string textKey)
        {
            var resultString = "";

            var currentIndex = colMap[currentLanguage];

            // Column 0 and the -1 "not found" value both leave the result empty, so a language
            // column must sit at index 1 or higher.
            if (currentIndex > 0)
            {
                var rowIndex = -1;
                // Keys are matched exactly, first match wins, from languageKeyRow downward in
                // languageKeyColumn. A match in row 0 also counts as not found. Example: with the
                // header above and fr selected, a row hello,Hello,Bonjour returns Bonjour.
                for (int i = languageKeyRow; i < dictionary.GetLength(0); ++i)
                {
                    if (string.Equals(textKey, dictionary[i, languageKeyColumn]))
                    {
                        rowIndex = i;
                        break;
                    }
                }
                if (rowIndex > 0) resultString = dictionary[rowIndex, currentIndex];
            }

            // Empty when the language column or the key is missing. A cell past the end of a short
            // CSV row was never assigned and comes back null.
            return resultString;
        }

        public void ChangeLanguageTo(Language inLanguage)
        {
            // Picking the language already in use does nothing: no save and no event.
            if (currentLanguage == inLanguage) return;
            currentLanguage = inLanguage;
            PlayerPrefs.SetInt("Language", (int)inLanguage);
            // Raised after currentLanguage is updated, so handlers that call GetText get the new
            // language. Being static, it reaches subscribers without a reference to the instance.
            if (OnLanguageChanged != null) { OnLanguageChanged(inLanguage); }
        }

        public delegate void LanguageChangedDelegate(Language currentLang);

        public static string[,] CsvToMultiArray(string filePath)
        {
            // The path is relative to a Resources folder, without extension, and the asset must
            // load as a TextAsset.
            var csvTextAsset = Resources.Load(filePath) as TextAsset;
            return CsvStringToMultiArray(csvTextAsset.text);
        }

        public static string[,] CsvStringToMultiArray(string inString)
        {
            // Rows split on '\n' alone, so a trailing newline adds a final blank row. The Trim
            // calls below also strip a '\r' left by Windows line endings.
            string[] rows = inString.Split(ROW_SEPARATOR);
            // The width comes from a plain comma split of the first line, without quote handling.
            // Later cells beyond that width are dropped, and shorter rows leave their remaining
            // cells null.
            string[] firstRow = rows[0].Trim().Split(COL_SEPARATOR);

            string[,] resultArray = new string[rows.Length, firstRow.Length];

            for (int row = 0; row < rows.Length; row++)
            {
                // Example: the line hello,"Bye, now" splits into hello and "Bye, now", and the
                // steps below turn the second into Bye, now.
                string[] rowElements = rows[row].Trim().SplitCSV().ToArray();
                for (int col = 0; col < Mathf.Min(firstRow.Length, rowElements.Length); col++)
                {
                    // Regex takes the csv element and removes beginning and ending quotes
                    // Replace removes instances of within the element of "" with just "
                    // Replace allows CSV elements to contain both commas and newlines by replacing
                    //   two quotes with one quote, newlines with "\\n", and commas aren't a problem 
                    //   because csv strings are already split by commas without quotes
                    string val = rowElements[col];
                    val = Regex.Replace(val, "^\"|\"$", "");
                    val = val.Replace("\\n", "\n");
                    // Runs after the outer quotes are stripped: a cell """x""" first becomes ""x""
                    // and then "x".
                    val = val.Replace("\"\"", "\"");
                    resultArray[row, col] = val;
                }
            }
            return resultArray;
        }

        /// <summary>
        /// Writes cells as they are, with no quoting, joining columns with ',' and rows with '\n',
        /// with no trailing separator. A 2x2 grid a,b / c,d becomes "a,b\nc,d".
        /// </summary>
        public static string MultiArrayToCsvString(string[,] inArray)
        {
            string resultString = "";
            for (int row = 0; row < inArray.GetLength(0); row++)
            {
                for (int col = 0; col < inArray.GetLength(1); col++)
                {
                    resultString += inArray[row, col];

                    if (col == inArray.GetLength(1) - 1)
                    {
                        if (row == inArray.GetLength(0) - 1)
                        {
                            resultString += "";
                        }
                        else
                        {
                            resultString += ROW_SEPARATOR;
                        }
                    }
                    else
                    {
                        resultString += COL_SEPARATOR;
                    }
                }
            }
            return resultString;
        }

        public static string[] GetRowFromMultiArray(int inRow, string[,] inMultiArray)
        {
            var numberOfCols = inMultiArray.GetLength(1);
            string[] outRow = new string[numberOfCols];
            for (int i = 0; i < numberOfCols; i++)
            {
                outRow[i] = inMultiArray[inRow, i];
            }
            return outRow;
        }

        /// <summary>
        /// Matches inRow against column 0 and inCol against row 0, first match wins. A missing row
        /// key, or one found only in row 0, gives an empty string. A missing column key leaves
        /// colIndex at 0, so the row's key cell is returned.
        /// </summary>
        public static string GetStringFromMultiArray(string inRow, string inCol, string[,] inMultiArray)
        {
            var resultString = "";

            var rowIndex = 0;
            var colIndex = 0;

            for (int i = 0; i < inMultiArray.GetLength(0); i++)
            {
                if (string.Equals(inRow, inMultiArray[i, 0]))
                {
                    rowIndex = i;
                    break;
                }
            }

            if (rowIndex > 0)
            {
                for (int i = 0; i < inMultiArray.GetLength(1); i++)
                {
                    if (string.Equals(inCol, inMultiArray[0, i]))
                    {
                        colIndex = i;
                        break;
                    }
                }
                resultString = inMultiArray[rowIndex, colIndex];
            }

            return resultString;
        }
    }

    public static class StringHelper
    {
        public static System.Collections.Generic.IEnumerable<string> SplitCSV(this string input)
        {
            // Each match begins at the line start or at a comma, then takes either a quoted field
            // (where "" counts as a quote inside) or everything up to the next comma. TrimStart
            // drops that leading comma and leaves the quotes for the caller, so a,,b yields a, an
            // empty string and b.
            System.Text.RegularExpressions.Regex csvSplit = new System.Text.RegularExpressions.Regex("(?:^|,)(\"(?:[^\"]+|\"\")*\"|[^,]*)");
            foreach (System.Text.RegularExpressions.Match match in csvSplit.Matches(input))
            {
                yield return match.Value.TrimStart(',');
            }
        }
    }
}
