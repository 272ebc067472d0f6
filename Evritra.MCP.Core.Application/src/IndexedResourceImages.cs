/*
 * Looks up bitmaps by name in the resource set that the generated ImageResources class also reads.
 */
using System.Resources;
using System.Reflection;
using System.Drawing;

namespace Evritra.MCP.Core.Application
{
    class IndexedResourceImages
    {
        private ResourceManager m_resourceManager = new ResourceManager("Evritra.MCP.Core.Application.ImageResources", Assembly.GetExecutingAssembly());
        public IndexedResourceImages()
        {
        }
        
        public System.Drawing.Bitmap this[string strID]
        {
            get
            {
                // Missing names return null, but a non-bitmap entry, such as the Icon named Apos,
                // makes the cast throw.
                return (System.Drawing.Bitmap)m_resourceManager.GetObject(strID);
            }
        }
    }
}
