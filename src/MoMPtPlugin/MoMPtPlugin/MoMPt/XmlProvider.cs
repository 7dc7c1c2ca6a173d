using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.IO;

namespace Mompt
{
    /// <summary>
    /// A special class that is used to save profile files
    /// </summary>
    public class XmlProvider
    {
        private XmlDocument document;
        private bool modified;
        private string fileName;

        public XmlProvider(String xmlFileName)
        {
            this.fileName = xmlFileName;
            document = new XmlDocument();

            if (File.Exists(fileName))
            {
                document.XmlResolver = null;
                document.Load(fileName);
          
                if (document.DocumentElement == null)
                    document = null;
                }

            if (document == null)
                document = new XmlDocument();
           
        }//()

        public bool isEmpty()
        {
            return (document.DocumentElement == null);
        }

        public String FileName
        {
            get
            {
                return fileName;
            }
        }

        /// <summary>
        /// Get the value of an element
        /// </summary>
        /// <param name="elements">queue with a section element and a subsection element</param>
        /// <returns>the value of the element, null if the element not exists</returns>
        /// 
        public object GetValue(Queue<String> elements)
        {
            if (document == null)
                return null;

            XmlNode node = this.document.DocumentElement;

            if (node == null)
                return null;

            foreach (String entry in elements)
            {
                try
                {
                    node = node.SelectSingleNode(GetSectionsPath(entry));

                }
                catch (System.Xml.XPath.XPathException)
                {
                }
            }//; elements

            if (node == null)
                return null;
            else
                return node.InnerText;
        }

        public Object GetAttribute(Queue<String> elements, String attribute)
        {


            XmlElement parentNode = this.document.DocumentElement;
            XmlNode newNode;

            foreach (String entry in elements)
            {
                try
                {
                    newNode = parentNode.SelectSingleNode(GetSectionsPath(entry));
                    parentNode = (XmlElement)newNode;
                }
                catch (System.Xml.XPath.XPathException)
                {
                }

            }//; elements
            return parentNode.GetAttribute(attribute);
        }//()

        /// <summary>
        /// Save changes on the file
        /// </summary>
        public void Save()
        {

	        	if (modified == false || this.document == null ||  this.document.DocumentElement == null ||
				 this.document.ChildNodes.Count == 0 ||  this.document.DocumentElement.ChildNodes == null  )
		        return;

	        using (TextWriter writer = new StreamWriter(fileName, false))
	        {

		 this.document.Save(writer);
 		 writer.Flush();
		 writer.Close();

	 }
	 modified = false;

   
        }
     
        /// <summary>
        /// Modify the value of root element 
        /// </summary>
        /// <param name="name"> the name of the root element </param>
        /// <param name="prefix"> the prefix of the root element</param>
        /// <param name="namespaceURI"> a default namespace</param>
        public void SetRootElement(String name, String prefix, String namespaceURI)
        {
            if (document.DocumentElement == null)
            {
                XmlElement node = document.CreateElement(prefix, name, namespaceURI);
                document.AppendChild(node);
                modified = true;
            }
        }
        
        public void SetRootElement(String name, String prefix , String namespaceURI, Dictionary<string, string> attributes)
        {
            if (document.DocumentElement == null)
            {
                XmlElement node = document.CreateElement(prefix, name, namespaceURI);
                document.AppendChild(node);

                XmlAttribute newAttrib;
                foreach (KeyValuePair<string, string> entry in attributes)
                {
                    newAttrib = document.CreateAttribute(entry.Key);
                    newAttrib.Value = entry.Value;
                    node.Attributes.Append(newAttrib);
                }
                modified = true;
            }
        }


        public void SetAttribute(Queue<String> elements, String attribute, Object value)
        {
            String v = value.ToString();
            
            XmlElement parentNode = this.document.DocumentElement;
            XmlNode newNode;
            XmlElement newElem;

            foreach (string newnode in elements)
            {
                try
                {
                    newNode = parentNode.SelectSingleNode(GetSectionsPath(newnode));

                    if (newNode == null)
                    {
                        newElem = document.CreateElement(parentNode.Prefix, newnode, parentNode.NamespaceURI);
                        newNode = parentNode.AppendChild(newElem);
                    }

                    parentNode = (XmlElement)newNode;
                }
                catch (System.Xml.XPath.XPathException)
                {
                }
            }//; elements

            parentNode.SetAttribute(attribute, v);
            modified = true;
        }//()

        /// <summary>
        /// Modify a sections in the file provided. 
        /// </summary>
        /// <param name="section">Must be a Dictionary containing the needed values to modify a section
        /// e.g. if we want to modifie the section document that contains other sections like body, head and title,
        /// and the section title have one entry and one attribute value, the dictionary must contain the next values:
        /// "Section", "document",
        /// "Entry/Lenguange", "Cs",
        /// "lang", "Spa",
        /// then we have to add the entry text and the attribute
        /// "Entry/Text", "My document"
        /// "resolution" "320x200"
        /// of this way we are creating the section with the next structure:
        /// <document>
        ///    <Lenguange lang="Spa">Cs</lenguange>
        ///    <title resolution="320x200">My Document</title>
        /// </document>
        /// </param>

        public void SetSection(Dictionary<String, String> section)
        {

            XmlNode parentNode = this.document.DocumentElement;
            XmlNode grandparent = this.document.DocumentElement;
            bool IsElementCreated = false;

            foreach (KeyValuePair<String, String> sectionEntry in section)
            {
                if (sectionEntry.Key.ToLower().StartsWith("section"))
                {
                    XmlNode newNode = null;

                    newNode = parentNode.SelectSingleNode(GetSectionsPath(sectionEntry.Value));

                    if (newNode == null)
                    {
                        XmlElement newElem = document.CreateElement(parentNode.Prefix, sectionEntry.Value, parentNode.NamespaceURI);
                        parentNode.AppendChild(newElem);
                        parentNode = newElem;
                        grandparent = parentNode;
                    }
                    else
                    {
                        parentNode = newNode;
                    }

                    modified = true;
                    IsElementCreated = true;


                }
                else if (sectionEntry.Key.ToLower().StartsWith("entry"))
                {

                    String entry = sectionEntry.Key.Substring(5);

                    if ((IsElementCreated == true) && (parentNode != grandparent))
                    {
                        // the section was found, not created: the entry starts a new one beside it
                        XmlElement newSection = document.CreateElement(parentNode.Prefix, parentNode.LocalName, parentNode.NamespaceURI);
                        parentNode = parentNode.ParentNode.AppendChild(newSection);
                    }

                    XmlNode newNode = parentNode.SelectSingleNode(GetSectionsPath(entry));

                    if (newNode == null)
                    {
                        XmlElement newElem = document.CreateElement(parentNode.Prefix, entry, parentNode.NamespaceURI);
                        newElem.InnerText = sectionEntry.Value;
                        parentNode.AppendChild(newElem);
                        grandparent = newElem;

                    }
                    IsElementCreated = false;
                    modified = true;

                }
                else
                {
                    if (parentNode.NamespaceURI == "" || parentNode.NamespaceURI == null)
                    {
                        if ((IsElementCreated == true) && (parentNode != grandparent))
                        {
                            XmlNode newNode = null;
                            newNode = grandparent.SelectSingleNode(this.GetSectionsAttPath(parentNode.LocalName, sectionEntry.Key, sectionEntry.Value));
                            if (newNode == null)
                            {
                                XmlElement newElem = document.CreateElement(parentNode.Prefix, parentNode.LocalName, parentNode.NamespaceURI);
                                grandparent.AppendChild(newElem);
                                parentNode = newElem;
                                grandparent = parentNode;
                                IsElementCreated = true;
                            }
                        }
                    }

                    XmlAttribute newAttrib = document.CreateAttribute(sectionEntry.Key);
                    newAttrib.Value = sectionEntry.Value;
                    grandparent.Attributes.Append(newAttrib);
                }

            }
        }

        #region Essentially private Methods

        /// <summary>
        /// Modify the value of an element. Create the element if it not exists.
        /// </summary>
        /// <param name="elements">queue with a section element and a subsection element</param>
        /// <param name="value">the value to be assigned</param>
        public void SetValue(Queue<String> elements, object value)
        {
            if (value == null)
            {
                Remove(elements);
                return;
            }
            String val = value.ToString();

            XmlNode parentNode = this.document.DocumentElement;
            XmlNode thisNode;
            XmlElement newElem;
            
                foreach (string node in elements)
                {
                    try
                    {
                        thisNode = parentNode.SelectSingleNode(GetSectionsPath(node));

                        if (thisNode == null)
                        {
                            newElem = document.CreateElement(parentNode.Prefix, node, parentNode.NamespaceURI);
                            thisNode = parentNode.AppendChild(newElem);
                        }
                        parentNode = thisNode;
                    }
                    catch (System.Xml.XPath.XPathException)
                    {
                    }
                }//; elements

                parentNode.InnerText = val;
                modified = true;
           
        }

        /// <summary>
        /// Remove an element
        /// </summary>
        /// <param name="elements">queue with a section element and a subsection element</param>
        public void Remove(Queue<String> elements)
        {
            if (this.document == null)
                return;

            XmlNode parentNode = this.document.DocumentElement;

            foreach (String node in elements)
            {
                try
                {
                    parentNode = parentNode.SelectSingleNode(GetSectionsPath(node));
                }
                catch (System.Xml.XPath.XPathException)
                {
                }
            }//; elements

            if (parentNode == null)
                return;

            parentNode.ParentNode.RemoveChild(parentNode);
            modified = true;
        }//Remove

        private String GetEntryPath(String section, String subsection, String entry)
        {
            return ("descendant::" + section + "[" + subsection + "/" + entry + "]");
        }

        private String GetSectionsPath(String section)
        {
            return "descendant::" + section;
        }

        private String GetSectionsAttPath(String section, String att, string value)
        {

            return "descendant::" + section + "[" + "@" + att + "=\"" + value + "\"]";
        }

        private String GetSubSectionPath(String section, String subsection)
        {
            return "descendant::" + section + "[" + subsection + "]";
        }

        #endregion

    }
}
