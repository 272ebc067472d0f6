/*
 * Looks up localized strings by name in the StringTable resource set embedded in this assembly.
 */
using System.Text;
using System.Resources;
using System.Reflection;
using System.Globalization;

namespace Evritra.MCP.Core.Application
{
    class IndexedResourceStrings
    {
        private ResourceManager m_resourceManager = new ResourceManager("Evritra.MCP.Core.Application.StringTables.StringTable", Assembly.GetExecutingAssembly());
        public IndexedResourceStrings()
        {
        }

        public string this[string strID]
        {
            get
            {
                // The culture is read on every call, so a UI culture change applies at once;
                // unknown names return null.
                return m_resourceManager.GetString(strID, CultureInfo.CurrentUICulture);
            }
        }
    }
}
