/*
 * Holds a fixed list of culture codes that translations can use. It also reads the operating
 * system's installed UI culture as the default language, and checks translation view models for a
 * language used more than once. The list is filled once, in the constructor.
 */
#region

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using ralneDor.Interfaces;

#endregion

namespace ralneDor
{
	public class LanguagesProvider
	{
		public LanguagesProvider()
		{
			Languages = new List<string>();
			InitLanguages();
		}

		/// <summary>
		/// Holds 22 culture names in the order InitLanguages adds them; the setter is private, but
		/// callers can still change the list's contents.
		/// </summary>
		public List<string> Languages { get; private set; }

		public bool IsLanguageDuplicated(ObservableCollection<ITranslationViewModel> ViewModelCollection)
		{
			var allLang = new List<string>();

			foreach (var ivm in ViewModelCollection)
				allLang.Add(ivm.Language);

			// liefert doppelte Einträge zurück
			var duplicated = allLang.GroupBy(x => x).Where(x => x.Count() > 1).Select(x => x.Key).ToList();

			// True when any language string occurs twice, e.g. de-DE, fr-FR, de-DE gives true; an
			// empty collection gives false.
			return duplicated.Any();
		}

		public string GetActiveLanguage()
		{
			// InstalledUICulture is the UI culture the operating system was installed with, not
			// the current user's UI culture; Name gives a code such as de-DE.
			var osLanguage = CultureInfo.InstalledUICulture;
			return osLanguage.Name;
		}

		private void InitLanguages()
		{
			Languages.Add("cs-CZ");
			Languages.Add("da-DK");
			Languages.Add("de-DE");
			Languages.Add("el-GR");
			Languages.Add("es-ES");
			Languages.Add("fi-FI");
			Languages.Add("fr-FR");
			Languages.Add("hu-HU");
			Languages.Add("is-IS");
			Languages.Add("it-IT");
			Languages.Add("ja-JP");
			Languages.Add("nb-NO");
			Languages.Add("nl-NL");
			Languages.Add("pl-PL");
			Languages.Add("pt-PT");
			Languages.Add("ro-RO");
			Languages.Add("ru-RU");
			Languages.Add("sk-SK");
			Languages.Add("sl-SI");
			Languages.Add("sv-SE");
			Languages.Add("tr-TR");
			Languages.Add("zh-CN");
		}
	}
}
