// Stand-in for Stan's Assets AndroidNativeUtility: the device locale is the system culture.
using System;
using System.Globalization;

public class AN_Locale
{
	public string CountryCode { get; internal set; }
	public string DisplayCountry { get; internal set; }
	public string LanguageCode { get; internal set; }
	public string DisplayLanguage { get; internal set; }
}

public class AndroidNativeUtility : SA.Common.Pattern.Singleton<AndroidNativeUtility>
{
	public static event Action<AN_Locale> LocaleInfoLoaded;

	public void LoadLocaleInfo()
	{
		CultureInfo culture = CultureInfo.CurrentUICulture;
		int dash = culture.Name.IndexOf('-');
		string country = dash < 0 ? string.Empty : culture.Name.Substring(dash + 1);
		// DisplayCountry is the bare code here, unlike Android, which gives the country's name.
		AN_Locale locale = new AN_Locale
		{
			CountryCode = country,
			DisplayCountry = country,
			LanguageCode = culture.TwoLetterISOLanguageName,
			DisplayLanguage = culture.EnglishName
		};
		if (LocaleInfoLoaded != null)
		{
			LocaleInfoLoaded(locale);
		}
	}
}
