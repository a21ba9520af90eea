/*
 * Describes the XML layout of the localized strings for XmlSerializer: a stringresources root
 * holding a strings list of string items, each with an id attribute and one child element per
 * language.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

[XmlRoot("stringresources")]
public class XMLLocalizedStringContainer{
    [XmlArray("strings"),XmlArrayItem("string")]
    public List<XMLLocalizedStringNode> xmlLocalizedStringNodes = new List<XMLLocalizedStringNode>();
}

public class XMLLocalizedStringNode
{
    [XmlAttribute("id")]
    public string id;
    public string en;
	public string sk;
	public string es;
	public string pt;
	public string it;
	public string de;
	public string fr;
	public string chn;
	public string chns;
}
