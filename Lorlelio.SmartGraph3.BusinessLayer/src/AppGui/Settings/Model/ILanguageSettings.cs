namespace Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Model
{
	public interface ILanguageSettings
	{
		/// <summary>
		/// The language of the texts, a two-letter code such as "en" or "de".
		/// </summary>
		string GetLanguage();
		/// <summary>
		/// Makes the language's texts the ones TransLator gives.
		/// </summary>
		void InitTranslator(string language);
	}
}
