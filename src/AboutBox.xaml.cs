/*
 * Shows an about window whose labels bind one time to the window's own string properties, because
 * the window makes itself the DataContext. Each text property first reads a named property of an
 * assembly-level attribute by reflection. If that gives an empty string, it falls back to an XPath
 * query on the XmlDataProvider stored in the window resources under the key aboutProvider. The
 * version always comes from the assembly name when it has one, and the link text and address come
 * only from that XML. Clicking the link passes its address to the shell.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Windows.Navigation;
using System.Xml;

namespace LMPWizard
{
    public partial class AboutBox : Window
    {
        /// <summary>
        /// Protected, so callers must use the overload that takes an owner. InitializeComponent
        /// builds the XAML tree, including the aboutProvider resource that the fallback lookups
        /// search.
        /// </summary>
        protected AboutBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Setting Owner lets WindowStartupLocation CenterOwner place the dialog over the given
        /// parent window.
        /// </summary>
        public AboutBox(Window parent) : this()
        {
            Owner = parent;
        }

        /// <summary>
        /// Opens the bound link through Process.Start so the shell's default handler shows it.
        /// Marking the event handled stops the Hyperlink from navigating inside the window. A link
        /// with no address is ignored and left unhandled.
        /// </summary>
        private void hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            if (e.Uri != null && !string.IsNullOrEmpty(e.Uri.OriginalString))
            {
                string uri = e.Uri.AbsoluteUri;
                Process.Start(new ProcessStartInfo(uri));
                e.Handled = true;
            }
        }

        #region Properties

        public string ProductTitle
        {
            get
            {
                // if the title string isn't loaded, use the name of the exe.
                string title = this.CalculatePropertyValue<AssemblyTitleAttribute>(propertyNameTitle, xPathTitle);
                if (string.IsNullOrEmpty(title))
                {
                    // CodeBase is a file URI, so this keeps only its last segment without the
                    // extension, for example LMPWizard from a path ending in LMPWizard.exe.
                    title = Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().CodeBase);
                }
                return title;
            }
        }

        public string Version
        {
            get
            {
                string version = string.Empty;
                // always use the assembly version
                Version ver = Assembly.GetExecutingAssembly().GetName().Version;
                if (ver != null)
                {
                    version = ver.ToString();
                }
                else
                {
                    // Reached only when the assembly name carries no version; the XML Version node
                    // then supplies the text.
                    version = GetLogicalResourceString(xPathVersion);
                }

                return version;
            }
        }

        public string Description
        {
            get
            {
                return this.CalculatePropertyValue<AssemblyDescriptionAttribute>(propertyNameDescription, xPathDescription);
            }
        }

        public string Product
        {
            get
            {
                return this.CalculatePropertyValue<AssemblyProductAttribute>(propertyNameProduct, xPathProduct);
            }
        }

        public string Copyright
        {
            get
            {
                return this.CalculatePropertyValue<AssemblyCopyrightAttribute>(propertyNameCopyright, xPathCopyright);
            }
        }

        public string Company
        {
            get
            {
                return this.CalculatePropertyValue<AssemblyCompanyAttribute>(propertyNameCompany, xPathCompany);
            }
        }

        public string LinkText
        {
            get
            {
                return GetLogicalResourceString(xPathLink);
            }
        }

        public string LinkUri
        {
            get
            {
                return GetLogicalResourceString(xPathLinkUri);
            }
        }

        #endregion

        // returns the string for the AssemblyAttribute
        // first looks at the string entry in the Assembly attribute
        // if that's empty, then it looks it up in the xmldataprovider
        private string CalculatePropertyValue<T>(string propertyName, string xpathQuery)
        {
            // first check the assembly attribute value
            string result = string.Empty;
            // Only attributes declared directly on the executing assembly count (inherit is
            // false), and only the first one found is read.
            object[] attributeValues = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(T), false);
            if (attributeValues.Length > 0)
            {
                T attrValue = (T)attributeValues[0];

                // get property value
                PropertyInfo pi = attrValue.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);
                if (pi != null)
                {
                    // The propertyName constants match property names on the Assembly*Attribute
                    // types, for example Title on AssemblyTitleAttribute.
                    result = pi.GetValue(attributeValues[0], null) as string;
                }
            }
            // Only an exactly empty string triggers the XML fallback, so a null from the attribute
            // property is returned as null.
            if (result == string.Empty)
            {
                // now try the logical resource xml file
                result = GetLogicalResourceString(xpathQuery);
            }
            return result;
        }

        /// <summary>
        /// Finds the aboutProvider resource on first use and caches its document in xmlDoc. Until a
        /// document is found, every call repeats the lookup and returns null.
        /// </summary>
        protected virtual XmlDocument ResourceXmlDocument
        {
            get
            {

                if (xmlDoc == null)
                {
                    XmlDataProvider provider = this.TryFindResource("aboutProvider") as XmlDataProvider;
                    if (provider != null)
                    {
                        xmlDoc = provider.Document;
                    }
                }
                return xmlDoc;
            }
        }

        /// <summary>
        /// Returns an empty string when the document or the node is missing. Attribute nodes give
        /// their value and elements give their combined inner text.
        /// </summary>
        protected virtual string GetLogicalResourceString(string xpathQuery)
        {
            string result = string.Empty;

            XmlDocument xDoc = ResourceXmlDocument;

            if (xDoc != null)
            {
                XmlNode node = xDoc.SelectSingleNode(xpathQuery);
                if (node != null)
                {
                    // if it's an attribute node, then use the node's value
                    if (node is XmlAttribute)
                    {
                        result = node.Value;
                    }
                    else
                    {
                        result = node.InnerText;
                    }
                }
            }

            return result;
        }

        private XmlDocument xmlDoc;
        private const string propertyNameTitle = "Title";
        private const string propertyNameDescription = "Description";
        private const string propertyNameProduct = "Product";
        private const string propertyNameCopyright = "Copyright";
        private const string propertyNameCompany = "Company";
        private const string xPathRoot = "ApplicationInfo/";
        const string xPathTitle = xPathRoot + "Title";
        const string xPathVersion = xPathRoot + "Version";
        const string xPathDescription = xPathRoot + "Description";
        const string xPathProduct = xPathRoot + "Product";
        const string xPathCopyright = xPathRoot + "Copyright";
        const string xPathCompany = xPathRoot + "Company";
        const string xPathLink = xPathRoot + "Link";
        const string xPathLinkUri = xPathRoot + "Link" + "/@Uri";
    }
}
