/*
 * Keeps a static table of localized strings for each language, keyed by lowercased ID. Start
 * merges two JSON resources into it and only then marks it loaded; before that, lookups return
 * empty or development text. ChangeLanguage sets the active language and raises OnLanguageChange.
 * On Android, GetAndroidLanguage reads the device locale asynchronously and keeps
 * GameScenesManager.waitForLanguage set until a language is chosen.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class Strings : MonoBehaviour
{
	public enum Languages
	{
		Development,
		Polish,
		English,
		French,
		Italian,
		German,
		Spanish,
		Russian,
		Japanese,
		Korean,
		BrazilianPortugese,
		Turkish,
		SimplfiedChinese,
		TraditionalChinese,
		Undefined
	}

	/// <summary>
	/// One row of the JSON data: an ID and one text column per language. Json.NET fills the
	/// properties by matching them to the JSON field names.
	/// </summary>
	public class StringsRow
	{
		public string ID { get; set; }

		public string DEV { get; set; }

		public string PL { get; set; }

		public string EN_US { get; set; }

		public string FR_FR { get; set; }

		public string IT { get; set; }

		public string DE_DE { get; set; }

		public string ES_ES { get; set; }

		public string RU { get; set; }

		public string JA { get; set; }

		public string KO { get; set; }

		public string PT_BR { get; set; }

		public string TR { get; set; }

		public string ZH_CN { get; set; }

		public string ZH_TW { get; set; }
	}

	public static Action OnLanguageChange;

	/// <summary>
	/// Undefined until ChangeLanguage or Start sets it; Start replaces Undefined with Development.
	/// </summary>
	private static Languages language = Languages.Undefined;

	private static bool loaded = false;

	/// <summary>
	/// CodeToLanguage lowercases its argument before looking it up here, so "EN-US" also matches.
	/// </summary>
	private static Dictionary<string, Languages> c2l = new Dictionary<string, Languages>
	{
		{
			"dev",
			Languages.Development
		},
		{
			"pl",
			Languages.Polish
		},
		{
			"en-us",
			Languages.English
		},
		{
			"fr-fr",
			Languages.French
		},
		{
			"it",
			Languages.Italian
		},
		{
			"de-de",
			Languages.German
		},
		{
			"es-es",
			Languages.Spanish
		},
		{
			"ru",
			Languages.Russian
		},
		{
			"ja",
			Languages.Japanese
		},
		{
			"ko",
			Languages.Korean
		},
		{
			"tr",
			Languages.Turkish
		},
		{
			"pt-br",
			Languages.BrazilianPortugese
		},
		{
			"zh-cn",
			Languages.SimplfiedChinese
		},
		{
			"zh-tw",
			Languages.TraditionalChinese
		}
	};

	/// <summary>
	/// The inverse of c2l. Both cover every language except Undefined.
	/// </summary>
	private static Dictionary<Languages, string> l2c = new Dictionary<Languages, string>
	{
		{
			Languages.Development,
			"dev"
		},
		{
			Languages.Polish,
			"pl"
		},
		{
			Languages.English,
			"en-us"
		},
		{
			Languages.French,
			"fr-fr"
		},
		{
			Languages.Italian,
			"it"
		},
		{
			Languages.German,
			"de-de"
		},
		{
			Languages.Spanish,
			"es-es"
		},
		{
			Languages.Russian,
			"ru"
		},
		{
			Languages.Japanese,
			"ja"
		},
		{
			Languages.Korean,
			"ko"
		},
		{
			Languages.Turkish,
			"tr"
		},
		{
			Languages.BrazilianPortugese,
			"pt-br"
		},
		{
			Languages.SimplfiedChinese,
			"zh-cn"
		},
		{
			Languages.TraditionalChinese,
			"zh-tw"
		}
	};

	/// <summary>
	/// Created up front for every language except Undefined, so UpdateStringDatabase can assign
	/// into the dictionaries without checks.
	/// </summary>
	private static Dictionary<Languages, Dictionary<string, string>> strings = new Dictionary<Languages, Dictionary<string, string>>
	{
		{
			Languages.Development,
			new Dictionary<string, string>()
		},
		{
			Languages.Polish,
			new Dictionary<string, string>()
		},
		{
			Languages.English,
			new Dictionary<string, string>()
		},
		{
			Languages.French,
			new Dictionary<string, string>()
		},
		{
			Languages.Italian,
			new Dictionary<string, string>()
		},
		{
			Languages.German,
			new Dictionary<string, string>()
		},
		{
			Languages.Spanish,
			new Dictionary<string, string>()
		},
		{
			Languages.Russian,
			new Dictionary<string, string>()
		},
		{
			Languages.Japanese,
			new Dictionary<string, string>()
		},
		{
			Languages.Korean,
			new Dictionary<string, string>()
		},
		{
			Languages.Turkish,
			new Dictionary<string, string>()
		},
		{
			Languages.BrazilianPortugese,
			new Dictionary<string, string>()
		},
		{
			Languages.SimplfiedChinese,
			new Dictionary<string, string>()
		},
		{
			Languages.TraditionalChinese,
			new Dictionary<string, string>()
		}
	};

	private List<StringsRow> stringData = new List<StringsRow>();

	public static Languages CurrentLanguage
	{
		get
		{
			return language;
		}
		private set
		{
			language = value;
		}
	}

	/// <summary>
	/// Once loading is done, lookups index strings by this language, which has no Undefined entry,
	/// so Undefined must not be passed here.
	/// </summary>
	public static void ChangeLanguage(Languages language)
	{
		CurrentLanguage = language;
		if (OnLanguageChange != null)
		{
			OnLanguageChange();
		}
		Debug.Log("[Localization] Language changes to: " + language);
	}

	/// <summary>
	/// Gives no fallback text: returns empty before loading, and empty with a warning for a missing
	/// key. A stored value is returned as is, even when it is empty.
	/// </summary>
	public static string GetCodeString(string id)
	{
		Languages currentLanguage = CurrentLanguage;
		string key = id.ToLower();
		if (!loaded)
		{
			return string.Empty;
		}
		if (strings[currentLanguage].ContainsKey(key))
		{
			return strings[currentLanguage][key];
		}
		Debug.LogWarning("[Localization] Missing code string: " + id);
		return string.Empty;
	}

	/// <summary>
	/// Only overwrites a key that already exists in the active language. Calls before loading and
	/// calls with null or empty IDs are ignored, and other languages keep their text.
	/// </summary>
	public static void UpdateDatabase(string id, string value)
	{
		string key = (id ?? string.Empty).ToLower();
		if (!loaded || string.IsNullOrEmpty(id))
		{
			return;
		}
		Languages currentLanguage = CurrentLanguage;
		if (strings[currentLanguage].ContainsKey(key))
		{
			strings[currentLanguage][key] = value;
		}
	}

	/// <summary>
	/// A null development argument becomes MISSING. Example: GetString("x", "Hi") with no key x
	/// logs a warning and returns &lt;color="red"&gt;Hi&lt;/color&gt;. An empty stored value gets
	/// the same red wrapping.
	/// </summary>
	public static string GetString(string id, string development = "")
	{
		if (development == null)
		{
			development = "MISSING";
		}
		if (!loaded || CurrentLanguage == Languages.Development)
		{
			return development;
		}
		string key = (id ?? string.Empty).ToLower();
		if (string.IsNullOrEmpty(id))
		{
			return string.Format("<color=\"red\">{0}</color>", development);
		}
		if (strings[CurrentLanguage].ContainsKey(key))
		{
			string text = strings[CurrentLanguage][key];
			if (string.IsNullOrEmpty(text))
			{
				text = string.Format("<color=\"red\">{0}</color>", development);
			}
			return text;
		}
		Debug.LogWarning("[Localization] Missing string: " + id);
		return string.Format("<color=\"red\">{0}</color>", development);
	}

	/// <summary>
	/// Returns an empty list, not a partial one, when the two lists differ in length.
	/// </summary>
	public static List<string> GetStrings(List<string> ids, List<string> development)
	{
		List<string> list = new List<string>();
		if (ids.Count != development.Count)
		{
			Debug.LogWarning("[Localization] ids and development list counts differ");
			return list;
		}
		for (int i = 0; i < ids.Count; i++)
		{
			list.Add(GetString(ids[i], development[i]));
		}
		return list;
	}

	/// <summary>
	/// An unknown code logs an error and falls back to English instead of throwing.
	/// </summary>
	public static Languages CodeToLanguage(string code)
	{
		if (c2l.ContainsKey(code.ToLower()))
		{
			return c2l[code.ToLower()];
		}
		Debug.LogError("[Localizaton] Invalid language code: " + code);
		return Languages.English;
	}

	/// <summary>
	/// Because l2c covers every language but Undefined, only Undefined reaches the English
	/// fallback.
	/// </summary>
	public static string LanguageToCode(Languages language)
	{
		if (l2c.ContainsKey(language))
		{
			return l2c[language];
		}
		Debug.LogError("[Localizaton] Invalid language: " + language);
		return l2c[Languages.English];
	}

	/// <summary>
	/// Subscribes the handler before requesting the locale so that the reply reaches
	/// LocaleInfoLoaded.
	/// </summary>
	public static void GetAndroidLanguage()
	{
		GameScenesManager.waitForLanguage = true;
		AndroidNativeUtility.LocaleInfoLoaded += LocaleInfoLoaded;
		SA.Common.Pattern.Singleton<AndroidNativeUtility>.Instance.LoadLocaleInfo();
	}

	/// <summary>
	/// Maps the device language to a Languages value and back to its code, and uses en-us when
	/// GameSettings.Languages does not offer that code. It then switches language, clears the wait
	/// flag and unsubscribes. Example: "fr" gives French, which becomes "fr-fr".
	/// </summary>
	private static void LocaleInfoLoaded(AN_Locale locale)
	{
		Debug.Log("[Strings]LocaleInfoLoaded() " + locale.CountryCode + "/" + locale.DisplayCountry + "  :   " + locale.LanguageCode + "/" + locale.DisplayLanguage);
		GameSettings.LocaleID = LanguageToCode(AndroidLanguages(locale.LanguageCode));
		Debug.Log("[Strings]LocaleInfoLoaded() " + GameSettings.LocaleID);
		if (!IsLanguageAllowed(GameSettings.LocaleID))
		{
			GameSettings.LocaleID = "en-us";
		}
		ChangeLanguage(CodeToLanguage(GameSettings.LocaleID));
		GameScenesManager.waitForLanguage = false;
		AndroidNativeUtility.LocaleInfoLoaded -= LocaleInfoLoaded;
	}

	/// <summary>
	/// Matches the values of GameSettings.Languages, not its keys, by exact string equality.
	/// </summary>
	private static bool IsLanguageAllowed(string localeID)
	{
		foreach (KeyValuePair<string, string> language in GameSettings.Languages)
		{
			if (language.Value == localeID)
			{
				return true;
			}
		}
		Debug.LogError("[Strings]IsLanguageAllowed() No: " + localeID);
		return false;
	}

	/// <summary>
	/// Accepts full tags and bare language or region parts after lowercasing. Every Chinese form,
	/// including zh-tw and hant, gives Simplified Chinese; only "tchinese" gives Traditional. Any
	/// other code, such as "sv", logs an error and gives English.
	/// </summary>
	private static Languages AndroidLanguages(string LanguageCode)
	{
		switch (LanguageCode.ToLower())
		{
		case "pt-br":
		case "pt-pt":
		case "pt":
		case "br":
			return Languages.BrazilianPortugese;
		case "en-us":
		case "en-gb":
		case "en-au":
		case "en-ca":
		case "en-in":
		case "en":
		case "us":
		case "gb":
		case "au":
		case "in":
			return Languages.English;
		case "fr-fr":
		case "fr-ca":
		case "fr":
			return Languages.French;
		case "de":
			return Languages.German;
		case "ja":
		case "jp":
			return Languages.Japanese;
		case "ko":
		case "kr":
			return Languages.Korean;
		case "pl":
			return Languages.Polish;
		case "ru":
			return Languages.Russian;
		case "tr":
			return Languages.Turkish;
		case "it":
			return Languages.Italian;
		case "zh-cn":
		case "zh-hk":
		case "zh-tw":
		case "zh-hans":
		case "zh-hant":
		case "zh":
		case "cn":
		case "hk":
		case "tw":
		case "hans":
		case "hant":
			return Languages.SimplfiedChinese;
		case "tchinese":
			return Languages.TraditionalChinese;
		case "es-419":
		case "es-es":
		case "es-mx":
		case "es":
		case "mx":
		case "419":
			return Languages.Spanish;
		default:
			Debug.LogError("[Strings]No Languages: " + LanguageCode);
			return Languages.English;
		}
	}

	public static Languages GetSteamLanguage()
	{
		return Languages.English;
	}

	/// <summary>
	/// Writes each row into every language, so a row in the second file replaces a row with the
	/// same lowercased ID from the first. Russian, Korean, Japanese and Simplified Chinese get
	/// rich-text font prefixes. Those four therefore store the prefix even when their column is
	/// null.
	/// </summary>
	private void UpdateStringDatabase(List<StringsRow> stringData)
	{
		foreach (StringsRow stringData2 in stringData)
		{
			string key = stringData2.ID.ToLower();
			strings[Languages.Development][key] = stringData2.DEV;
			strings[Languages.Polish][key] = stringData2.PL;
			strings[Languages.English][key] = stringData2.EN_US;
			strings[Languages.French][key] = stringData2.FR_FR;
			strings[Languages.Italian][key] = stringData2.IT;
			strings[Languages.German][key] = stringData2.DE_DE;
			strings[Languages.Spanish][key] = stringData2.ES_ES;
			strings[Languages.Russian][key] = "<font=russian>" + stringData2.RU;
			strings[Languages.Korean][key] = "<font=ko><size=12>" + stringData2.KO;
			strings[Languages.Turkish][key] = stringData2.TR;
			strings[Languages.BrazilianPortugese][key] = stringData2.PT_BR;
			string key2;
			// Checks run in this order. Keys containing _co_, _br_ or _de_, or starting with m_,
			// get size 12; _no_ gets size 10; any other key gets no size. Example: a key with both
			// _co_ and _no_ gets size 12.
			if (key.Contains("_co_"))
			{
				key2 = key;
				strings[Languages.SimplfiedChinese][key2] = "<font=cn><size=12>" + stringData2.ZH_CN;
			}
			else if (key.Contains("_br_"))
			{
				key2 = key;
				strings[Languages.SimplfiedChinese][key2] = "<font=cn><size=12>" + stringData2.ZH_CN;
			}
			else if (key.Contains("_de_"))
			{
				key2 = key;
				strings[Languages.SimplfiedChinese][key2] = "<font=cn><size=12>" + stringData2.ZH_CN;
			}
			else if (key.Contains("_no_"))
			{
				key2 = key;
				strings[Languages.SimplfiedChinese][key2] = "<font=cn><size=10>" + stringData2.ZH_CN;
			}
			else if (key.StartsWith("m_"))
			{
				key2 = key;
				strings[Languages.SimplfiedChinese][key2] = "<font=cn><size=12>" + stringData2.ZH_CN;
			}
			else
			{
				key2 = key;
				strings[Languages.SimplfiedChinese][key2] = "<font=cn>" + stringData2.ZH_CN;
			}
			// Japanese follows the same key rules as Simplified Chinese, with its own font tag.
			if (key.Contains("_co_"))
			{
				strings[Languages.Japanese][key] = "<font=ja><size=12>" + stringData2.JA;
			}
			else if (key.Contains("_br_"))
			{
				strings[Languages.Japanese][key] = "<font=ja><size=12>" + stringData2.JA;
			}
			else if (key.Contains("_de_"))
			{
				strings[Languages.Japanese][key] = "<font=ja><size=12>" + stringData2.JA;
			}
			else if (key.Contains("_no_"))
			{
				strings[Languages.Japanese][key] = "<font=ja><size=10>" + stringData2.JA;
			}
			else if (key.StartsWith("m_"))
			{
				strings[Languages.Japanese][key] = "<font=ja><size=12>" + stringData2.JA;
			}
			else
			{
				strings[Languages.Japanese][key] = "<font=ja>" + stringData2.JA;
			}
			strings[Languages.TraditionalChinese][key] = stringData2.ZH_TW;
		}
	}

	/// <summary>
	/// If either resource fails to load, Start logs an error and returns before loaded is set, so
	/// every lookup stays on its not-loaded path. A language set earlier through ChangeLanguage is
	/// kept.
	/// </summary>
	private void Start()
	{
		TextAsset textAsset = Resources.Load("Beat Cop Code Strings/Strings") as TextAsset;
		if (textAsset == null)
		{
			Debug.LogError("[Localization] Error loading localization JSON data");
			return;
		}
		stringData = JsonConvert.DeserializeObject<List<StringsRow>>(textAsset.text);
		UpdateStringDatabase(stringData);
		textAsset = (Resources.Load("Beat Cop Data Strings/Strings") as TextAsset);
		if (textAsset == null)
		{
			Debug.LogError("[Localization] Error loading localization JSON data");
			return;
		}
		stringData = JsonConvert.DeserializeObject<List<StringsRow>>(textAsset.text);
		UpdateStringDatabase(stringData);
		if (CurrentLanguage == Languages.Undefined)
		{
			CurrentLanguage = Languages.Development;
		}
		loaded = true;
		Debug.Log("[Localization] Strings database loaded");
	}
}
