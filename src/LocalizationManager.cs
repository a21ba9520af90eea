/*
 * Loads per-language string tables from an XML resource and returns text in the selected language.
 * The shared instance is created lazily through i. init must run before anything else, because it
 * creates the outer dictionary that initStrings fills and then picks the current language code.
 * The language name passed to init comes from GetApplicationSystemLanguage, and unityLanguages
 * maps that name to a two-letter code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using UnityEngine;
public class LocalizationManager{
	public static LocalizationManager instance = null;
	private Dictionary<string, Dictionary<string, string>> localizedContent;
	/// <summary>
	/// Each code is read from every XML node by field name, so it must match a public field of
	/// XMLLocalizedStringNode.
	/// </summary>
	private string[] languages = new string[]{ "en", "de", "fr", "es", "pt", "it" };
	private Dictionary<string, string> 
	unityLanguages 	= new Dictionary<string, string>();
	private string _currentLanguage = "en";
	public LocalizationManager(){
		unityLanguages.Add("English", "en");
		unityLanguages.Add("German", "de");
		unityLanguages.Add("French", "fr");
		unityLanguages.Add("Spanish", "es");
		unityLanguages.Add("Portuguese", "pt");
		unityLanguages.Add("Italian", "it");
		// Slovak has no table of its own, so it is shown English text.
		unityLanguages.Add("Slovak", "en");
	}
    public static LocalizationManager i
    {
        get
        {
            if (instance == null)
            {
                instance = new LocalizationManager();
            }
            return instance;
        }
    }
    public string GetText(string ID)
    {
		try{
			// A missing language or ID gives an empty string, and each literal backslash-n pair in
			// the XML becomes a real line break.
			return localizedContent[_currentLanguage][ID].Replace("\\n", "\n");
		}catch(KeyNotFoundException){
			return string.Empty;
		}
    }
    public void initStrings()
    {
		XmlSerializer serializer = new XmlSerializer(typeof(XMLLocalizedStringContainer));
		TextAsset localizedXML = Resources.Load("localized_texts/LStrings") as TextAsset;
		Stream inXML = new MemoryStream(localizedXML.bytes, false);
		XMLLocalizedStringContainer xmlLSC = serializer.Deserialize(inXML) as XMLLocalizedStringContainer;
		inXML.Close ();
		for (int i = 0; i < languages.Length; i++) {
			Dictionary<string, string> localizedStrings = new Dictionary<string, string>();
			string lang = languages[i];
			for(int n = 0; n < xmlLSC.xmlLocalizedStringNodes.Count; n++){
				Type type = xmlLSC.xmlLocalizedStringNodes[n].GetType();
				// Reflection picks the node field named like the code, so the code "de" reads
				// node.de.
				FieldInfo field = type.GetField(lang);
				string val = (string)field.GetValue(xmlLSC.xmlLocalizedStringNodes[n]);
				// A repeated id in the XML makes Add throw, which stops the load.
				localizedStrings.Add(xmlLSC.xmlLocalizedStringNodes[n].id, val);
			}
			localizedContent.Add(lang, localizedStrings);
		}
	} 
    /// <summary>
    /// Gets the application system language. Asks the Android locale first and falls back to the Unity system language elsewhere.
    /// </summary>
    /// <returns>The application system language.</returns>
    public static SystemLanguage GetApplicationSystemLanguage(){
		string lang = "English";
		try{
			var androidJavaClass = new AndroidJavaClass("java/util/Locale");
			var androidJavaObject = androidJavaClass.CallStatic<AndroidJavaObject>("getDefault");
			// Passing Locale.US makes getDisplayLanguage return the language name in English, such
			// as "German", which Enum.Parse then matches to SystemLanguage.German.
			var country = androidJavaClass.GetStatic<AndroidJavaObject>("US");
			lang = androidJavaObject.Call<string>("getDisplayLanguage", country);
		}catch{
			// If any of the Java calls throws, Unity's own reported system language is used
			// instead.
			return Application.systemLanguage;
		}
		SystemLanguage sl;
		try{
			sl = (SystemLanguage) Enum.Parse(typeof(SystemLanguage), lang);
		}catch{
			sl = SystemLanguage.Unknown;
		}
		return sl;
	}
	public void init(string currentLanguage){
		localizedContent = new Dictionary<string, Dictionary<string, string>>();
		initStrings ();
		string localizationLanguage = string.Empty;
		// Example: "German" maps to "de", while names outside the table, including "Unknown", fall
		// back to "en".
		if (unityLanguages.TryGetValue (currentLanguage, out localizationLanguage)) {
			_currentLanguage = localizationLanguage;
		} else {
			_currentLanguage = "en";
		}

	}
	public string GetLanguage(){
		return _currentLanguage;
	}
}
