/*
 * Translates text by key for the current language, picks plural forms by number, adds English
 * ordinal suffixes, and builds player-facing error messages from server error dictionaries.
 * Lookups go to the "l10n" section of the config, keyed by entry and then by the Localization
 * code, and fall back to the preloader messages. Formatting runs the same pipeline each time:
 * plural placeholders are expanded, then string.Format fills plain {n} items, then "N~" becomes an
 * ordinal. Reflection over attributes fills constant fields and enum-name tables. Until the
 * GlobalConstants tables hold translations, the enum getters return member names.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using PureGUI;
using UnityEngine;

public static class L10N
{
    /// <summary>
    /// Suffixes that AddEnglishSuffixToNumberedString appends when a number is followed by a tilde
    /// in English text.
    /// </summary>
    public static class EnglishNumbersSuffixesAtTheEnd
    {
        /// <summary>
        /// "1st"
        /// </summary>
        public const string st = "st";
        /// <summary>
        /// "2nd"
        /// </summary>
        public const string nd = "nd";
        /// <summary>
        /// "3rd"
        /// </summary>
        public const string rd = "rd";
        /// <summary>
        /// "4th"
        /// </summary>
        public const string th = "th";
    }

    /// <summary>
    /// Process-wide language code: it selects the column read from each l10n entry, and
    /// ControlEnglishNumbersSuffix compares it case-insensitively with "en" to decide whether to
    /// run at all.
    /// </summary>
    public static string Localization = "EN";

    /// <summary>
    /// Feature.IsItStage() is evaluated on every read. Callers detect a missing translation by
    /// comparing with this property rather than with string.Empty, so the stage marker and the
    /// normal empty result are both recognised.
    /// </summary>
    public static string Empty
    {
        get
        {
            if (Feature.IsItStage())
                return "!!!!";
            return string.Empty;
        }
    }

    /// <summary>
    /// GetLocalizedL10NInfo appends this to the key when a genitive form is requested; for example,
    /// "gold" is first looked up as "gold_genetive".
    /// </summary>
    public const string GenetiveLocalizationKeyPostfix = "_genetive";

    #region Pluralizer

    /// <param name="input">
    /// Строка для анализа.
    /// Example: "{0:lion,lions}" c параметром "10" -> "10 lions"
    /// {par_index:one,few,many,other}
    /// par_index - номер переданного в pars параметра, число для которого
    /// определяется вариант плюрализации.
    /// one - запись для единичного числа
    /// few - для числа из интервала, обозначенного в документации как "2 4", разделитель ","
    /// many - для числа из интервала, обозначенного в документации как "5 9", разделитель ","
    /// other - для всех остальных случаев.
    /// Пустые строки между разделительными символами не должны содержать даже пробелов!
    /// </param>
    /// <param name="pars">
    /// Параметры, передаваемые для плюрализации и форматирования
    /// </param>
    public static string GetPluralized(string input, params string[] pars)
    {
        // The order matters: plural placeholders are rewritten before string.Format sees the
        // template, and the ordinal pass runs last so that "{0}~" has become digits followed by a
        // tilde.
        try
        {
            input = ControlPluralInOneFewManyOtherFormat(input, false, pars);
            string res = string.Format(input, pars);
            res = ControlEnglishNumbersSuffix(res);
            return res;
        }
        catch (Exception ex)
        {
            // On failure, such as a leftover {n} with too few pars, the error is logged and input
            // is returned; by then its plural placeholders may already be expanded.
            fxLog.Error(ex);
            return input;
        }
    }

    /// <summary>
    /// Плюрализация без вывода цифрового значения. То есть в строку будут записаны только слова с окончаниями
    /// Example: "{0:lion,lions}" c параметром "10" -> "lions"
    /// </summary>
    public static string GetPluralizedWithoutDigitalValue(string input, params string[] pars)
    {
        // Differs from GetPluralized only in passing withoutDigitalValue = true to the plural
        // step.
        try
        {
            input = ControlPluralInOneFewManyOtherFormat(input, true, pars);
            string res = string.Format(input, pars);
            res = ControlEnglishNumbersSuffix(res);
            return res;
        }
        catch (Exception ex)
        {
            fxLog.Error(ex);
            return input;
        }
    }

    private static string ControlPluralInOneFewManyOtherFormat(string target, bool withoutDigitalValue = false, params string[] pars)
    {
        try
        {
            if (string.IsNullOrEmpty(target))
                return string.Empty;

            // The regex matches {index:one[,few[,many[,other]]]} with optional spaces around the
            // index, the colon and after commas; forms cannot contain commas. A plain {n} has no
            // colon, so it is not matched and is left for string.Format. Example: "{0 : lion,
            // lions}" gives index 0, one "lion" and few "lions".
            MatchCollection matches = Regex.Matches(target,
                @"\{\s*(?<par_index>(\d+))\s*[:]\s*(?<one>([^,]*?))([,]\s*(?<few>([^,]*?)))?([,]\s*(?<many>([^,]*?)))?([,]\s*(?<other>([^,]*?)))?\}");
            if (matches.Count > 0)
            {
                int par_index = -1;
                string one = string.Empty;
                string few = string.Empty;
                string many = string.Empty;
                string other = string.Empty;
                Match match;
                int par_int = -1;
                // Matches are handled from last to first, so removing and inserting text never
                // shifts the Index of a match that is still waiting.
                for (int i = matches.Count - 1; i >= 0; i--)
                {
                    match = matches[i];
                    par_index = int.Parse(match.Groups["par_index"].Value);
                    one = match.Groups["one"].Value;
                    few = match.Groups["few"].Value;
                    many = match.Groups["many"].Value;
                    other = match.Groups["other"].Value;

                    target = target.Remove(match.Index, match.Length);
                    par_int = GetPluralParamNumber(par_index, pars);
                    if (par_int != -1)
                    {
                        // The number comes from ToDigitNumber, followed by a space, unless
                        // withoutDigitalValue is set. With pars ["10"] and "{0:lion,lions}",
                        // ControlPluralWord(10) returns "lions", so the result is "10 lions".
                        target = target.Insert(match.Index, withoutDigitalValue ? ControlPluralWord(par_int, one, few, many, other) : par_int.ToDigitNumber() + " " + ControlPluralWord(par_int, one, few, many, other));
                    }
                    else
                    {
                        // A missing, empty or non-digit parameter, such as "-3" or "2.5", cannot
                        // be classified, so the one form is inserted with no number.
                        target = target.Insert(match.Index, one);
                    }
                }
            }
            return target;
        }
        catch (Exception ex)
        {
            // An overlong digit string makes int.Parse throw. The error is logged and the template
            // is returned as rewritten up to that point, with later placeholders already replaced
            // and earlier ones untouched.
            fxLog.Error(ex);
            return target;
        }
    }

    /// <summary>
    /// Returns -1 as the "no number" signal when parIndex is outside pars or the value is not
    /// purely decimal digits. Because of the ^\d+$ check, any other result is zero or positive.
    /// </summary>
    private static int GetPluralParamNumber(int parIndex, params string[] pars)
    {
        if (parIndex < 0 || parIndex > pars.Length - 1)
            return -1;
        string parString = pars[parIndex];
        if (string.IsNullOrEmpty(parString))
            return -1;
        if (!Regex.IsMatch(parString, @"^\d+$"))
            return -1;
        int parInt = int.Parse(parString);
        return parInt;
    }

    private static string ControlPluralWord(int pluralNumber, string one, string few, string many, string other)
    {
        int mod10 = pluralNumber % 10;
        int mod100 = pluralNumber % 100;
        // Examples: 1, 21 and 101 take one, while 11 fails the mod100 test. An empty few makes one
        // the answer for every number. An empty many turns a two-form English template such as
        // "{0:lion,lions}" into singular/plural: everything past the first test goes to few, so 11
        // gives "lions". In the third test, 12 (mod100 in 12..14), 25 and 110 give many.
        if ((mod10 == 1 && mod100 != 11) || string.IsNullOrEmpty(few))
            return one;
        //от 2x до 4x (22, 23, 24, 32 из 100)
        if ((InInterval(mod10, 2, 4) && !InInterval(mod100, 12, 14)) || string.IsNullOrEmpty(many))
            return few;
        //от 5x до 9x + все на 10 + все в 11..14 (15, 16... 20, 25, ..., 100, 111, 112, 113, 114 из 200)
        if ((mod10 == 0 || InInterval(mod10, 5, 9) || InInterval(mod100, 11, 14)) || string.IsNullOrEmpty(other))
            return many;
        return other;
    }

    /// <summary>
    /// Inclusive at both ends; for example, InInterval(4, 2, 4) is true.
    /// </summary>
    private static bool InInterval(int value, int startIntervalValue, int endIntervalValue)
    {
        return value >= startIntervalValue && value <= endIntervalValue;
    }

    #region PluralOfEnums
    /// <summary>
    /// Reads the LocalizablePluralEnum attribute from the enum member and expands its template with
    /// count as parameter 0. Neither string.Format nor the ordinal pass runs here, so any plain {n}
    /// in the text stays as written. Any miss returns the member name.
    /// </summary>
    public static string GetPluralOfResorceTypeEnum(int count, ResourceType itemToPluralize, bool withoutDigitalValue = false, bool genetive = false)
    {
        FieldInfo fi = GetResourceTypeEnumFieldInfo(itemToPluralize);
        // A value with no named member finds no field and falls back to the value's ToString.
        if (fi == null) return itemToPluralize.ToString();
        object[] attrs = fi.GetCustomAttributes(typeof(LocalizablePluralEnum), false);
        if (attrs == null || attrs.Length == 0) return itemToPluralize.ToString();
        // Only the first attribute is used; genetive only chooses which text GetLocalizedValue
        // returns.
        string localizedValue = ((LocalizablePluralEnum)attrs[0]).GetLocalizedValue(genetive);
        // The count becomes pars[0], so the template must use index 0. With count 3 and
        // "{0:crystal,crystals}" the result is "3 crystals"; a negative count is not all digits
        // and yields the bare one form.
        return string.IsNullOrEmpty(localizedValue) ? itemToPluralize.ToString() : ControlPluralInOneFewManyOtherFormat(localizedValue, withoutDigitalValue, count.ToString());
    }

    /// <summary>
    /// Linear search by name over the enum type's public fields; returns null when no field carries
    /// the value's name.
    /// </summary>
    private static FieldInfo GetResourceTypeEnumFieldInfo(ResourceType item)
    {
        FieldInfo[] fis = item.GetType().GetFields();
        foreach (FieldInfo fi in fis)
        {
            if (fi.Name == item.ToString())
            {
                return fi;
            }
        }
        return null;
    }

    /// <summary>
    /// Same lookup as the ResourceType version. FormatInsufficientResourceMessage calls it with the
    /// parsed have value to name the crystal in the right plural form.
    /// </summary>
    public static string GetPluralOfCrystalTypeEnum(int count, CrystalType itemToPluralize, bool withoutDigitalValue = false, bool genetive = false)
    {
        FieldInfo fi = GetCrystalTypeEnumFieldInfo(itemToPluralize);
        if (fi == null)
            return itemToPluralize.ToString();
        object[] attrs = fi.GetCustomAttributes(typeof(LocalizablePluralEnum), false);
        if (attrs == null || attrs.Length == 0)
            return itemToPluralize.ToString();
        string localizedValue = ((LocalizablePluralEnum)attrs[0]).GetLocalizedValue(genetive);
        return string.IsNullOrEmpty(localizedValue) ? itemToPluralize.ToString() : ControlPluralInOneFewManyOtherFormat(localizedValue, withoutDigitalValue, count.ToString());
    }

    private static FieldInfo GetCrystalTypeEnumFieldInfo(CrystalType item)
    {
        FieldInfo[] fis = item.GetType().GetFields();
        foreach (FieldInfo fi in fis)
        {
            if (fi.Name == item.ToString())
            {
                return fi;
            }
        }
        return null;
    }

    /// <summary>
    /// This variant always uses the non-genitive text and keeps the number in the output.
    /// </summary>
    public static string GetPluralOfTimeMemberTypeEnum(int count, TimeMemberType itemToPluralize)
    {
        FieldInfo fi = GetTimeMemberTypeEnumFieldInfo(itemToPluralize);
        if (fi == null)
            return itemToPluralize.ToString();
        object[] attrs = fi.GetCustomAttributes(typeof(LocalizablePluralEnum), false);
        if (attrs == null || attrs.Length == 0)
            return itemToPluralize.ToString();
        string localizedValue = ((LocalizablePluralEnum)attrs[0]).GetLocalizedValue(false);
        return string.IsNullOrEmpty(localizedValue) ? itemToPluralize.ToString() : ControlPluralInOneFewManyOtherFormat(localizedValue, false, count.ToString());
    }

    private static FieldInfo GetTimeMemberTypeEnumFieldInfo(TimeMemberType item)
    {
        FieldInfo[] fis = item.GetType().GetFields();
        foreach (FieldInfo fi in fis)
        {
            if (fi.Name == item.ToString())
            {
                return fi;
            }
        }
        return null;
    }
    #endregion

    #endregion

    #region Localize

    /// <summary>
    /// Ищет локализованный текст по ключу, находящийся в основном конфигурационном файле
    /// в секции l10n
    /// </summary>
    /// <param name="key">
    /// l10n имя записи, которую надо получить
    /// </param>
    public static string GetLocalizedL10NInfo(string key, bool returnGenetiveIfExists = false)
    {
        // Lookup order: the genitive key (if requested), then the plain key, then the preloader
        // messages; inside a config entry, only the current Localization column is read.
        try
        {
            if (string.IsNullOrEmpty(key)) return Empty;

            Dictionary<string, object> textParams = GetL10NItem(returnGenetiveIfExists ? key + GenetiveLocalizationKeyPostfix : key);
            if (returnGenetiveIfExists && textParams == null) // если соответствующего _genetive-ключа не нашли, то ищем обычный, не _genetive-ый, ключ на случай, если не все ключи имеют genetive-версии
                textParams = GetL10NItem(key);
            if (textParams == null)
            {
                // Keys absent from the config are tried in the preloader messages, which hold one
                // string per key with no language selection here; the ordinal pass still applies.
                Dictionary<string, string> msgs = GlobalConstants.HintsStrings.GetPreloaderMessages();
                if (msgs == null || !msgs.ContainsKey(key)) return Empty;
                // Every '\x92' character is replaced by an ASCII apostrophe before the text is
                // returned.
                return ControlEnglishNumbersSuffix(msgs[key].Replace('\x92', '\''));
            }
            // An entry with no column for the current language, or with empty text, yields Empty
            // rather than text from another language.
            if (textParams.ContainsKey(Localization))
            {
                string text = ControlEnglishNumbersSuffix(textParams[Localization].ToString().Replace('\x92', '\''));
                return string.IsNullOrEmpty(text) ? Empty : text;
            }
            return Empty;
        }
        catch (Exception ex)
        {
            // Any exception, for example from the config lookup, is logged and reported as a
            // missing translation.
            fxLog.Error(ex);
            return Empty;
        }
    }

    /// <summary>
    /// An empty dictionary counts as missing, so callers only test for null before falling through
    /// to the next source.
    /// </summary>
    private static Dictionary<string, object> GetL10NItem(string key)
    {
        Dictionary<string, object> textParams = MonoSingleton<Config>.@get.Locale<Dictionary<string, object>>("l10n", key);
        if (textParams == null || textParams.Count == 0)
            return null;
        return textParams;
    }

    /// <summary>
    /// Does nothing unless the language is English and the message contains a tilde.
    /// </summary>
    public static string ControlEnglishNumbersSuffix(string message)
    {
        if (string.IsNullOrEmpty(Localization) || Localization.ToLower() != "en") return message;
        if (string.IsNullOrEmpty(message) || message.IndexOf('~') == -1)
            return message;
        // Each run of digits directly before a tilde is rewritten: "finished 2~ of 13~" becomes
        // "finished 2nd of 13th".
        MatchCollection matches = Regex.Matches(message, @"(?<number>(\d+))[~]");
        Match match;
        string randomMessage;
        // Works backwards so that inserting the longer text never invalidates the Index of earlier
        // matches.
        for (int i = matches.Count - 1; i >= 0; i--)
        {
            match = matches[i];
            randomMessage = AddEnglishSuffixToNumberedString(match.Groups["number"].Value);
            message = message.Remove(match.Index, match.Length);
            message = message.Insert(match.Index, randomMessage);
        }
        // Removes any remaining tilde that follows a character that is neither a digit nor '}'. A
        // tilde after '}' is kept, so "{0}~" in stored text survives until string.Format turns it
        // into digits and GetPluralized runs this pass again. A tilde at the very start has no
        // preceding character and is kept as well.
        message = Regex.Replace(message, @"(?<=([^\d\}]))([~])", string.Empty);
        return message;
    }

    /// <summary>
    /// Decides the suffix from the last one or two digit characters only, so numbers of any length
    /// work without parsing.
    /// </summary>
    private static string AddEnglishSuffixToNumberedString(string numberStr)
    {
        if (string.IsNullOrEmpty(numberStr))
            return numberStr;
        char lastSymbol = numberStr[numberStr.Length - 1];
        // A tens digit of 1 (11–19, 111, 212) or a final 0 gives th: 12→12th, 40→40th, 113→113th.
        // Otherwise 1, 2 and 3 give 21st, 22nd and 103rd, and anything else gets th.
        if ((numberStr.Length > 1 && numberStr[numberStr.Length - 2] == '1') || lastSymbol == '0')
        {
            numberStr += EnglishNumbersSuffixesAtTheEnd.th;
        }
        else
        {
            if (lastSymbol == '1') //first 21 etc в англ.
                numberStr += EnglishNumbersSuffixesAtTheEnd.st;
            else if (lastSymbol == '2') //second 22 etc в англ.
                numberStr += EnglishNumbersSuffixesAtTheEnd.nd;
            else if (lastSymbol == '3') //third 23 в англ.
                numberStr += EnglishNumbersSuffixesAtTheEnd.rd;
            else
                numberStr += EnglishNumbersSuffixesAtTheEnd.th;
        }
        return numberStr;
    }

    /// <summary>
    /// Возвращает локализованную строку, в которую подставлены параметры,
    /// если их число совпадает с числом мест вида {n} в строке
    /// </summary>
    public static string GetLocalizedL10NInfoWithParams(string key, params string[] parameters)
    {
        // No plural expansion happens here; only plain {n} items are filled.
        if (string.IsNullOrEmpty(key)) return string.Empty;
        string l10nInfo = GetLocalizedL10NInfo(key);
        // A missing key returns Empty, which is the visible marker when the stage feature is on.
        if (l10nInfo == Empty)
            return Empty;
        if (parameters == null || parameters.Length == 0)
            return l10nInfo;
        // Counts occurrences, not distinct indices: "{0} of {0}" needs two parameters, and plural
        // placeholders such as "{0:a,b}" are not counted. If the counts differ, the text is
        // returned unformatted.
        MatchCollection matches = Regex.Matches(l10nInfo, @"\{\d+\}");
        if (parameters.Length != matches.Count) return l10nInfo;
        return string.Format(l10nInfo, parameters);
    }

    public static string GetLocalizedOrInputValue(string dictionaryValue)
    {
        // A value with no translation, including free text or null, comes back unchanged, so the
        // argument can be either a key or the literal message.
        string localized = L10N.GetLocalizedL10NInfo(dictionaryValue);
        return localized == L10N.Empty ? dictionaryValue : localized;
    }

    public static string GetLocalizedOrInputValueWithParams(string dictionaryValue, params string[] parameters)
    {
        // Localizes the template (or passes it through), then runs the plural, format and ordinal
        // pipeline with the parameters exactly as given.
        return L10N.GetPluralized(L10N.GetLocalizedOrInputValue(dictionaryValue), parameters);
    }

    public static string GetLocalizedOrInputValueWithLocalizedParams(string dictionaryValue, params string[] parameters)
    {
        // Each parameter is itself treated as a key and replaced in place, so a caller that passes
        // its own array sees that array changed.
        for (int i = 0; i < parameters.Length; i++)
        {
            parameters[i] = L10N.GetLocalizedOrInputValue(parameters[i]);
        }
        return L10N.GetPluralized(L10N.GetLocalizedOrInputValue(dictionaryValue), parameters);
    }

    /// <summary>
    /// Устанавливает значениям полей в классах констант, переданных в параметре constantsContainers, 
    /// локализованные значения для полей с аттрибутом Localizable
    /// </summary>
    /// <param name="constantsContainers">
    /// Типы классов констант, где следует выполнять поиск полей с аттрибутом Localizable
    /// </param>
    public static void LocalizeMessagesInTypes(params Type[] constantsContainers)
    {
        // Fields are handled one at a time; a failure on one is logged inside SetLocalizedValue
        // and does not stop the rest.
        foreach (Type constantsContainer in constantsContainers)
        {
            FieldInfo[] fis = constantsContainer.GetFields();
            foreach (FieldInfo fi in fis)
            {
                SetLocalizedValue(fi);
            }
        }
    }

    /// <summary>
    /// Устанавливает локализованное значение для поля, если оно
    /// имеет аттрибут Localizable.
    /// Использует L10N.GetLocalizedL10NInfo для поиска записей локализации в лок. конфиге
    /// </summary>
    private static void SetLocalizedValue(FieldInfo fi)
    {
        string localizedInfo, localizationKey;
        try
        {
            if (!fi.IsDefined(typeof(Localizable), false))
                return;
            object[] attrs = fi.GetCustomAttributes(typeof(Localizable), false);
            localizationKey = ((Localizable)attrs[0]).LocalizationKey;
            if (string.IsNullOrEmpty(localizationKey))
                return;
            localizedInfo = GetLocalizedL10NInfo(localizationKey);
            // An empty result leaves the field's current value in place.
            if (string.IsNullOrEmpty(localizedInfo))
                return;
            // Turns the two-character sequence backslash-n in stored text into a real line break.
            localizedInfo = Regex.Replace(localizedInfo, @"[\\]n", "\n");
            // The first argument is the target object, which is ignored for static fields; for an
            // instance field the call throws, and the catch logs it without changing the value.
            fi.SetValue(fi, localizedInfo);
        }
        catch (Exception ex)
        {
            fxLog.Error(ex);
        }
    }

    /// <summary>
    /// Выполняет поиск полей с аттрибутом Localizable. Составляет словарь Dictionary<string, string>, 
    /// найденных полей, их значений в качестве ключа и локализованных значений в качестве строковых значений словаря.
    /// </summary>
    /// <param name="constantsContainer">
    /// Тип класса контсант, выполняет поиск полей с аттрибутом Localizable для констант.
    /// </param>
    public static Dictionary<string, string> LocalizeMessagesInLocalizeCodesDictionary(Type constantsContainer)
    {
        // Builds a table from each Localizable field's value to its translation, for code that
        // receives those values at run time and must show text for them.
        Dictionary<string, string> localizedValues = new Dictionary<string, string>();
        string localizationKey, localizedInfo, constantValue;
        FieldInfo[] fis = constantsContainer.GetFields();
        object[] attrs;
        foreach (FieldInfo fi in fis)
        {
            if (!fi.IsDefined(typeof(Localizable), false))
                continue;
            // GetValue(null) reads static fields; the field's value, not its name, becomes the
            // key.
            constantValue = fi.GetValue(null).ToString();
            // When several fields share a value, only the first one returned by GetFields is kept.
            if (localizedValues.ContainsKey(constantValue))
                continue;
            attrs = fi.GetCustomAttributes(typeof(Localizable), false);
            if (attrs == null || attrs.Length == 0)
                continue;
            localizationKey = ((Localizable)attrs[0]).LocalizationKey;
            // Without a key, or without a translation, the entry maps to the localization key
            // itself, which is null or empty in the first case. The value therefore still has an
            // entry.
            if (string.IsNullOrEmpty(localizationKey))
            {
                localizedValues.Add(constantValue, localizationKey);
                continue;
            }
            localizedInfo = GetLocalizedL10NInfo(localizationKey);
            if (string.IsNullOrEmpty(localizedInfo))
            {
                localizedValues.Add(constantValue, localizationKey);
                continue;
            }
            localizedInfo = Regex.Replace(localizedInfo, @"[\\]n", "\n");
            localizedValues.Add(constantValue, localizedInfo);
        }
        return localizedValues;
    }

    /// <summary>
    /// For each Dictionary&lt;string, string&gt; field marked with LocalizationCodePref, the
    /// dictionary is filled with enum member name → translation of CodePref + name.
    /// </summary>
    public static Dictionary<string, string> LocalizeEnumValuesInLocalizeCodesDictionary(Type localizationCodesContainer)
    {
        Dictionary<string, string> localizedValues = new Dictionary<string, string>();
        string localizationKey, localizedInfo;
        FieldInfo[] fis = localizationCodesContainer.GetFields();
        object[] attrs;
        LocalizationCodePref attr;
        foreach (FieldInfo fi0 in fis)
        {
            attrs = fi0.GetCustomAttributes(typeof(LocalizationCodePref), false);
            if (attrs != null && attrs.Length > 0 && fi0.FieldType == typeof(Dictionary<string, string>))
            {
                attr = (LocalizationCodePref)attrs[0];
                // An existing dictionary is cleared and refilled in place, so every holder of that
                // reference sees the new language. The method returns the dictionary of the last
                // matching field, or an empty one if no field matches.
                localizedValues = (Dictionary<string, string>)fi0.GetValue(null);
                if (localizedValues == null)
                    localizedValues = new Dictionary<string, string>();
                else
                    localizedValues.Clear();
                FieldInfo[] fiCodeTypes = attr.EnumTypeToLocalize.GetFields();
                foreach (FieldInfo fi1 in fiCodeTypes)
                {
                    // Only fields typed as the enum itself are members; this skips the
                    // underlying-value field that GetFields also returns.
                    if (fi1.FieldType == attr.EnumTypeToLocalize)
                    {
                        // With CodePref "x_", the member gold_ore is looked up as "x_gold_ore"; if
                        // there is no translation, the member name itself is stored.
                        localizationKey = attr.CodePref + fi1.Name;
                        localizedInfo = GetLocalizedL10NInfo(localizationKey);
                        if (!localizedValues.ContainsKey(fi1.Name))
                            localizedValues.Add(fi1.Name, string.IsNullOrEmpty(localizedInfo) ? fi1.Name : localizedInfo);
                    }
                }
            }
        }
        return localizedValues;
    }

    /// <summary>
    /// Если в l10n записи нет - возвращает пустую строку
    /// </summary>
    public static string GetLocalizedL10NInfoClassIdOrCode(string classId, string code, string keyPref = "")
    {
        // Tries keyPref + classId first, then keyPref + code; the first one that is not Empty
        // wins.
        try
        {
            string localizedText = string.Empty;
            // A null or empty classId goes straight to code, and if code is also empty, Empty is
            // returned.
            if (!string.IsNullOrEmpty(classId))
            {
                localizedText = GetLocalizedL10NInfo(keyPref + classId);
                if (localizedText != Empty)
                    return localizedText.Replace('\x92', '\'');
            }
            if (string.IsNullOrEmpty(code))
                return Empty;
            localizedText = GetLocalizedL10NInfo(keyPref + code);
            if (localizedText != Empty)
                return localizedText.Replace('\x92', '\'');
            return Empty;
        }
        catch (Exception ex)
        {
            fxLog.Error(ex);
            return Empty;
        }
    }

    #region Actions Errors
    public static string Format(string input, params object[] args)
    {
        List<string> stringArgs = new List<string>();
        foreach (object arg in args)
        {
            // Arguments become text through ToString, so counts can be passed as numbers; a count
            // rendered as "5" still drives plural placeholders.
            stringArgs.Add(arg.ToString());
        }
        return L10N.GetLocalizedOrInputValueWithParams(input, stringArgs.ToArray());
    }

    /// <summary>
    /// These getters read tables keyed by enum member name, the shape that
    /// LocalizeEnumValuesInLocalizeCodesDictionary produces. A missing table or key returns the
    /// member name.
    /// </summary>
    public static string GetLocalizedEnumTypeValueResourceType(ResourceType value)
    {
        if (GlobalConstants.ResourceTypeLocalizationValues.LocalizationCodes == null)
            return value.ToString();
        if (!GlobalConstants.ResourceTypeLocalizationValues.LocalizationCodes.ContainsKey(value.ToString()))
            return value.ToString();
        return GlobalConstants.ResourceTypeLocalizationValues.LocalizationCodes[value.ToString()];
    }

    public static string GetLocalizedEnumTypeValueMapObjectType(MapObjectType value)
    {
        if (GlobalConstants.MapObjectTypeLocalizationValues.LocalizationCodes == null)
            return value.ToString();
        if (!GlobalConstants.MapObjectTypeLocalizationValues.LocalizationCodes.ContainsKey(value.ToString()))
            return value.ToString();
        return GlobalConstants.MapObjectTypeLocalizationValues.LocalizationCodes[value.ToString()];
    }

    public static string GetLocalizedEnumTypeValueSquadType(SquadType value)
    {
        if (GlobalConstants.SquadTypeLocalizationValues.LocalizationCodes == null)
            return value.ToString();
        if (!GlobalConstants.SquadTypeLocalizationValues.LocalizationCodes.ContainsKey(value.ToString()))
            return value.ToString();
        return GlobalConstants.SquadTypeLocalizationValues.LocalizationCodes[value.ToString()];
    }

    public static string GetLocalizedEnumTypeValueSquadMemberRole(SquadMemberRole value)
    {
        if (GlobalConstants.SquadMemberRoleLocalizationValues.LocalizationCodes == null)
            return value.ToString();
        if (!GlobalConstants.SquadMemberRoleLocalizationValues.LocalizationCodes.ContainsKey(value.ToString()))
            return value.ToString();
        return GlobalConstants.SquadMemberRoleLocalizationValues.LocalizationCodes[value.ToString()];
    }

    public static string GetLocalizedEnumTypeValueShopCategory(ShopCategory value)
    {
        if (GlobalConstants.ShopCategoryLocalizationValues.LocalizationCodes == null)
            return value.ToString();
        if (!GlobalConstants.ShopCategoryLocalizationValues.LocalizationCodes.ContainsKey(value.ToString()))
            return value.ToString();
        return GlobalConstants.ShopCategoryLocalizationValues.LocalizationCodes[value.ToString()];
    }
    /// <summary>
    /// String overload for callers that already hold the category name; the lookup and fallback are
    /// the same.
    /// </summary>
    public static string GetLocalizedEnumTypeValueShopCategory(string value)
    {
        if (GlobalConstants.ShopCategoryLocalizationValues.LocalizationCodes == null)
            return value;
        if (!GlobalConstants.ShopCategoryLocalizationValues.LocalizationCodes.ContainsKey(value))
            return value;
        return GlobalConstants.ShopCategoryLocalizationValues.LocalizationCodes[value];
    }
    
    public static string GetLocalizedEnumDeployHeroControlResult(DeployHeroControlResult value)
    {
        if (GlobalConstants.DeployHeroControlResultLocalizationValues.LocalizationCodes == null)
            return value.ToString();
        if (!GlobalConstants.DeployHeroControlResultLocalizationValues.LocalizationCodes.ContainsKey(value.ToString()))
            return value.ToString();
        return GlobalConstants.DeployHeroControlResultLocalizationValues.LocalizationCodes[value.ToString()];
    }

    /// <summary>
    /// Turns a server error dictionary into a message. A null item, a missing "code" or an unknown
    /// code yields null.
    /// </summary>
    public static string FormatActionErrorMessage(Dictionary<string, object> item)
    {
        try
        {
            if (item == null)
                return null;
            if (!item.ContainsKey("code"))
                return null;

            // Codes that carry extra values get a dedicated formatter; the comparisons are exact
            // and case-sensitive.
            string code = item["code"].ToString();
            if (code == "insufficient_resource")
                return FormatInsufficientResourceMessage(item);
            if (code == "limit has been reached" || code == "storage or collector limit reached")
                return FormatLimitHasBeenReachedMessage(item);
            if (code == "too_early_to_finish")
                return FormatTooEarlyToFinishMessage(item);
            if (code == "nodata")
                return FormatNoDataMessage(item);
            if (code == "wrong format")
                return FormatWrongFormatMessage(item);
            if (code == "command_unlike")
                return FormatCommandUnlikeMessage(item);
            if (code == "command center upgrade level mismatch")
                return FormatCommandCenterUpgradeLevelMismatchMessage(item);
            if (code == "building is not available on this level")
                return FormatUserLevelMismatchMessage(item);

            // Any other code is used directly as a key into ActionsErrorsCodes.LocalizationCodes.
            if (GlobalConstants.ActionsErrorsCodes.LocalizationCodes.ContainsKey(code))
                return GlobalConstants.ActionsErrorsCodes.LocalizationCodes[code];
            return null;
        }
        catch (Exception ex)
        {
            // Failures inside any formatter, such as a non-numeric "have" or a "res" name outside
            // ResourceType, are logged and become null.
            fxLog.Error(ex);
            return null;
        }
    }

    /// <summary>
    /// Fills the template's {0} with the amount held and {1} with the amount required, plus the
    /// name as {0} in the generic case.
    /// </summary>
    private static string FormatInsufficientResourceMessage(Dictionary<string, object> item)
    {
        string name = item.GetValueOrDefault("name", string.Empty).ToString();
        string required = item.GetValueOrDefault("required", "0").ToString().ToDigitNumber();
        // "have" must parse as an int because it also drives the crystal plural; "required" is
        // only passed through ToDigitNumber.
        int resourceValue = int.Parse(item.GetValueOrDefault("have", "0").ToString());
        string have = resourceValue.ToDigitNumber();
        // ResourceType names are checked before CrystalType, so a name defined in both is treated
        // as a resource. Enum.IsDefined with a string matches names exactly.
        if (Enum.IsDefined(typeof(ResourceType), name))
        {
            ResourceType type = (ResourceType)Enum.Parse(typeof(ResourceType), name);
            switch (type)
            {
                case ResourceType.builders:
                    return GetPluralized(GlobalConstants.ActionsErrorsCodes.LocalizationCodes.GetValueOrDefault("insufficient_resource_builders", string.Empty), have, required);
                case ResourceType.uranium:
                    return GetPluralized(GlobalConstants.ActionsErrorsCodes.LocalizationCodes.GetValueOrDefault("insufficient_resource_uranium", string.Empty), have, required);
                case ResourceType.minerals:
                    return GetPluralized(GlobalConstants.ActionsErrorsCodes.LocalizationCodes.GetValueOrDefault("insufficient_resource_minerals", string.Empty), have, required);
                case ResourceType.gold_ore:
                    return GetPluralized(GlobalConstants.ActionsErrorsCodes.LocalizationCodes.GetValueOrDefault("insufficient_resource_gold_ore", string.Empty), have, required);
                case ResourceType.spice:
                    return GetPluralized(GlobalConstants.ActionsErrorsCodes.LocalizationCodes.GetValueOrDefault("insufficient_resource_spice", string.Empty), have, required);
                case ResourceType.currency:
                    return GetPluralized(GlobalConstants.ActionsErrorsCodes.LocalizationCodes.GetValueOrDefault("insufficient_resource_currency", string.Empty), have, required);
                // A ResourceType member without its own template yields no message.
                default:
                    return null;
            }
        }
        if (Enum.IsDefined(typeof(CrystalType), name))
        {
            CrystalType type = (CrystalType)Enum.Parse(typeof(CrystalType), name);
            // The crystal name is pluralized together with its count; for example, have 3 gives
            // the crystal template's three-form text, with "required" as the second argument.
            return GetPluralized(GlobalConstants.ActionsErrorsCodes.LocalizationCodes.GetValueOrDefault("err_aec_insufficient_resource_format", string.Empty), GetPluralOfCrystalTypeEnum(resourceValue, type), required);
        }
        // Unknown names use the generic template with parameters name, have, required in that
        // order.
        return GetPluralized(GlobalConstants.ActionsErrorsCodes.LocalizationCodes.GetValueOrDefault("insufficient_resource", string.Empty), name, have, required);
    }

    /// <summary>
    /// Chooses a hint for the resource whose limit was hit, depending on whether the player already
    /// owns the matching building.
    /// </summary>
    private static string FormatLimitHasBeenReachedMessage(Dictionary<string, object> item)
    {
        // A missing "res" defaults to "none". Enum.Parse throws for a name outside ResourceType,
        // and the dispatcher turns that into null.
        string resName = item.GetValueOrDefault("res", ResourceType.none).ToString();
        ResourceType type = ResourceType.none;
        if (!string.IsNullOrEmpty(resName))
            type = (ResourceType)Enum.Parse(typeof(ResourceType), resName);
        switch (type)
        {
            case ResourceType.uranium:
                {
                    // A positive count from LibModel for the id passed selects the upgrade hint,
                    // otherwise the build hint. The English sentence is itself the key into
                    // LocalizationCodes, and a missing key gives an empty string.
                    string message = ClassSingleton<LibModel>.@get.GetBuildingsCount(30200.ToString()) > 0
                                         ? "Upgrade collectors to increase maximum capacity of uraniums"
                                         : "Build uranium collector!";
                    return GlobalConstants.ActionsErrorsCodes.LocalizationCodes.GetValueOrDefault(message, string.Empty);
                }
            case ResourceType.minerals:
                {
                    string message = ClassSingleton<LibModel>.@get.GetBuildingsCount(30400.ToString()) > 0
                                         ? "Upgrade storages to increase maximum capacity of minerals"
                                         : "Build mineral storage!";
                    return GlobalConstants.ActionsErrorsCodes.LocalizationCodes.GetValueOrDefault(message, string.Empty);
                }
            case ResourceType.gold_ore:
                {
                    string message = ClassSingleton<LibModel>.@get.GetBuildingsCount(30600.ToString()) > 0
                                         ? "Upgrade storages to increase maximum capacity of gold ore"
                                         : "Build gold ore storage!";
                    return GlobalConstants.ActionsErrorsCodes.LocalizationCodes.GetValueOrDefault(message, string.Empty);
                }
            // "none" and every other resource get the general limit message.
            default:
                return GlobalConstants.ActionsErrorsCodes.LocalizationCodes.GetValueOrDefault("limit_has_been_reached_no_format", string.Empty);
        }
    }

    /// <summary>
    /// Only uranium, minerals and gold_ore produce a message; any other "res" value returns an
    /// empty string.
    /// </summary>
    public static string FormatBuildMoreStoragesMessage(Dictionary<string, object> item)
    {
        string resource = item.GetValueOrDefault("res", ResourceType.none).ToString();
        if (resource == ResourceType.uranium.ToString())
        {
            // The template's {0} receives the localized building name; the raw resource name is
            // passed as a second argument for templates that use {1}. The following GetPluralized
            // has no parameters, so any plural placeholder falls back to its one form.
            return GetPluralized(string.Format(GlobalConstants.ActionsErrorsCodes.LocalizationCodes.GetValueOrDefault("Build more or upgrade existing {0}!", string.Empty), GetLocalizedL10NInfo("shop_item_30200"), resource));
        }
        else if (resource == ResourceType.minerals.ToString())
        {
            return GetPluralized(string.Format(GlobalConstants.ActionsErrorsCodes.LocalizationCodes.GetValueOrDefault("Build more or upgrade existing {0}!", string.Empty), GetLocalizedL10NInfo("shop_item_30400"), resource));
        }
        else if (resource == ResourceType.gold_ore.ToString())
        {
            return GetPluralized(string.Format(GlobalConstants.ActionsErrorsCodes.LocalizationCodes.GetValueOrDefault("Build more or upgrade existing {0}!", string.Empty), GetLocalizedL10NInfo("shop_item_30600"), resource));
        }
        return string.Empty;
    }

    /// <summary>
    /// Both times are passed through ToDigitNumber and filled in as {0} = expected and {1} = now.
    /// </summary>
    private static string FormatTooEarlyToFinishMessage(Dictionary<string, object> item)
    {
        string expected = item.GetValueOrDefault("expected", "0").ToString().ToDigitNumber();
        string now = item.GetValueOrDefault("now", "0").ToString().ToDigitNumber();
        return GetPluralized(GlobalConstants.ActionsErrorsCodes.LocalizationCodes.GetValueOrDefault("too_early_to_finish", string.Empty), expected, now);
    }

    private static string FormatNoDataMessage(Dictionary<string, object> item)
    {
        string key = item.GetValueOrDefault("key", string.Empty).ToString();
        return GetPluralized(GlobalConstants.ActionsErrorsCodes.LocalizationCodes.GetValueOrDefault("nodata", string.Empty), key);
    }

    private static string FormatWrongFormatMessage(Dictionary<string, object> item)
    {
        string expected = item.GetValueOrDefault("expected", string.Empty).ToString();
        return GetPluralized(GlobalConstants.ActionsErrorsCodes.LocalizationCodes.GetValueOrDefault("wrong format", string.Empty), expected);
    }

    private static string FormatCommandUnlikeMessage(Dictionary<string, object> item)
    {
        string key = item.GetValueOrDefault("key", string.Empty).ToString();
        string value = item.GetValueOrDefault("value", string.Empty).ToString();
        return GetPluralized(GlobalConstants.ActionsErrorsCodes.LocalizationCodes.GetValueOrDefault("command_unlike", string.Empty), key, value);
    }

    private static string FormatCommandCenterUpgradeLevelMismatchMessage(Dictionary<string, object> item)
    {
        string expected = item.GetValueOrDefault("expected", "0").ToString().ToDigitNumber();
        string actual = item.GetValueOrDefault("actual", "0").ToString().ToDigitNumber();
        return GetPluralized(GlobalConstants.ActionsErrorsCodes.LocalizationCodes.GetValueOrDefault("command center upgrade level mismatch", string.Empty), expected, actual);
    }

    private static string FormatUserLevelMismatchMessage(Dictionary<string, object> item)
    {
        string expected = item.GetValueOrDefault("expected", "0").ToString().ToDigitNumber();
        string actual = item.GetValueOrDefault("actual", "0").ToString().ToDigitNumber();
        return GetPluralized(GlobalConstants.ActionsErrorsCodes.LocalizationCodes.GetValueOrDefault("building is not available on this level", string.Empty), expected, actual);
    }

    /// <summary>
    /// Generic formatter that infers the parameter layout from which keys the item carries. An
    /// empty template returns string.Empty.
    /// </summary>
    private static string FormatMessage(Dictionary<string, object> item, string code)
    {
        string expected = null;
        string actual = null;
        string format = GlobalConstants.ActionsErrorsCodes.LocalizationCodes.GetValueOrDefault(code, string.Empty);

        if (string.IsNullOrEmpty(format))
            return string.Empty;
        if (item.ContainsKey("expected"))
            expected = item.GetValueOrDefault("expected", "0").ToString().ToDigitNumber();
        if (item.ContainsKey("actual"))
            actual = item.GetValueOrDefault("actual", "0").ToString().ToDigitNumber();
        // "expected" and "actual" take priority; if only one of them is present, the method falls
        // through to the resource layout.
        if (expected != null && actual != null)
            return GetPluralized(GlobalConstants.ActionsErrorsCodes.LocalizationCodes.GetValueOrDefault(code, string.Empty), expected, actual);

        string name = null;
        string required = null;
        string have = null;

        if (item.ContainsKey("name"))
            name = item.GetValueOrDefault("name", string.Empty).ToString();
        if (item.ContainsKey("required"))
            required = item.GetValueOrDefault("required", "0").ToString().ToDigitNumber();
        if (item.ContainsKey("have"))
            have = item.GetValueOrDefault("have", "0").ToString().ToDigitNumber();

        // With name, required and have all present, the parameter order is name, have, required,
        // matching the generic insufficient-resource template.
        if (name != null && required != null && have != null)
            return GetPluralized(GlobalConstants.ActionsErrorsCodes.LocalizationCodes.GetValueOrDefault(code, string.Empty), name, have, required);

        // Without a name, the layout shrinks to have, required as {0} and {1}.
        if (name == null && required != null && have != null)
            return GetPluralized(GlobalConstants.ActionsErrorsCodes.LocalizationCodes.GetValueOrDefault(code, string.Empty), have, required);

        // Any other combination returns the template as stored, with placeholders unfilled.
        return GlobalConstants.ActionsErrorsCodes.LocalizationCodes.GetValueOrDefault(code, string.Empty);
    }
    #endregion

    #endregion
}
