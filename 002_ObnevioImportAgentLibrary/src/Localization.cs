/*
 * Finds the configured display language in the registry and applies it as the current thread's UI
 * culture. LoadLanguage tries the agent's machine-wide setting, then the current user's client
 * profile, then the machine-wide client profile, stopping at the first non-empty value and mapping
 * three legacy codes to culture names. SetThreadLocale turns that string into a CultureInfo.
 */
using Microsoft.Win32;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Threading;

namespace Obnevio.ImportAgent.Library
{
	public abstract class Localization
	{
		public static void SetThreadLocale()
		{
			string iso = LoadLanguage();
			if (!string.IsNullOrEmpty(iso))
			{
				CultureInfo c = null;
				try
				{
					// use C# to set thread locale.
					c = new CultureInfo(iso);
				}
				catch (CultureNotFoundException)
				{
					// If the string is not a culture name, look for a neutral culture whose
					// three-letter Windows or ISO language name equals it, ignoring case; no match
					// leaves the culture unchanged.
					foreach (CultureInfo ci in CultureInfo.GetCultures(CultureTypes.NeutralCultures))
					{
						if ((string.Compare(iso, ci.ThreeLetterWindowsLanguageName, true) == 0)
							|| (string.Compare(iso, ci.ThreeLetterISOLanguageName, true) == 0))
						{
							c = ci;
							break;
						}
					}
				}

				if (c != null)
				{
					// Only the UI culture changes, so resource lookup follows the language while
					// number and date formatting keep CurrentCulture.
					Thread.CurrentThread.CurrentUICulture = c;
				}
			}
		}

		public static string LoadLanguage()
		{
			// Result is "" when no key opens and can be null when a key opens without a value;
			// both count as no language. Any registry error, including a non-string value failing
			// the cast, is swallowed and the next source is tried.
			string language = "";
			//first, find the server language
			try
			{
				using (RegistryKey serverSetting = Registry.LocalMachine.OpenSubKey("Software\\Obnevio\\Import Agent\\Settings", false))
				{
					if (serverSetting != null)
					{
						language = (string)serverSetting.GetValue("Language");
					}
				}
			}
			catch (System.Exception)
			{
			}

			if (string.IsNullOrEmpty(language))
			{
				//if not found and we are running client, check to see if the client is using a specific language
				try
				{
					using (RegistryKey clientSetting = Registry.CurrentUser.OpenSubKey("Software\\Obnevio\\Client8\\Profile\\Options", false))
					{
						if (clientSetting != null)
						{
							language = (string)clientSetting.GetValue("LanguageISO");
							// LanguageISO takes precedence over Language within the same key.
							if (string.IsNullOrEmpty(language))
							{
								language = (string)clientSetting.GetValue("Language");
							}
						}
					}
				}
				catch (System.Exception)
				{
				}
			}
			if (string.IsNullOrEmpty(language))
			{
				//Last, if no specific language is selected, use the machine language
				try
				{
					using (RegistryKey clientSetting = Registry.LocalMachine.OpenSubKey("Software\\Obnevio\\Client8\\Profile\\Options", false))
					{
						if (clientSetting != null)
						{
							language = (string)clientSetting.GetValue("LanguageISO");
							if (string.IsNullOrEmpty(language))
							{
								language = (string)clientSetting.GetValue("Language");
							}
						}
					}
				}
				catch (System.Exception)
				{
				}
			}
			// Support legacy languages.
			if (string.Compare(language, "chs", true) == 0)
			{
				language = "zh-Hans";
			}
			else if (string.Compare(language, "cht", true) == 0)
			{
				language = "zh-Hant";
			}
			else if (string.Compare(language, "ptb", true) == 0)
			{
				language = "pt-BR";
			}
			return language;
		}
	}
}
