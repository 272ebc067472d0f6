/*
 * Defines the base type for decompression add-ins. Subclasses report which file extensions they
 * handle through GetSupportedExtentions and unpack an archive through Decompress.
 * IsExtentionSupported checks an extension case-insensitively against m_supportedExtensionsList.
 * That list is filled in one of two ways: by the copy constructor, which asks another add-in for
 * its extensions, or by SetSupportedExtentions. The parameterless constructor leaves the list
 * null, and until it is set IsExtentionSupported throws InvalidDataException.
 */
using System;
using System.IO;
using System.Collections;
using Evritra.TVT.Core.Logging;

namespace Evritra.MCP.Core.DecompressionAddIn
{
    public abstract class CDecompressionAddIn
    {        
        /// <summary>
        /// Holds the extension strings, stored without a leading dot to match what the factory
        /// passes in. It is the same instance handed to SetSupportedExtentions or returned by
        /// SupportedExtentions.
        /// </summary>
        private ArrayList m_supportedExtensionsList; 

        /// <summary>
        /// Implementations append their extensions to the caller's list.
        /// </summary>
        public abstract bool GetSupportedExtentions(ArrayList supportedExtList);

        public abstract bool Decompress(string pathToCabFile, string uncompressLocation);
    
        protected CDecompressionAddIn()
        {            

        }

        protected CDecompressionAddIn(CDecompressionAddIn msgCompressionAddIn)
        {
            if (null == msgCompressionAddIn)
            {
                throw new ArgumentNullException("msgCompressionAddIn", "The parameter msgCompressionAddIn is null");
            }

            m_supportedExtensionsList = new ArrayList();

            // The bool result is ignored, so the list keeps whatever the source add-in added
            // before returning.
            msgCompressionAddIn.GetSupportedExtentions(m_supportedExtensionsList);
        }

        /// <summary>
        /// Both sides are upper-cased with the invariant culture, so "cab" matches a stored "CAB".
        /// The loop stops at the first match.
        /// </summary>
        public bool IsExtentionSupported(string ext)
        {
            bool retVal = false;

            if (null == ext)
            {
                throw new ArgumentNullException("ext", "the parameter ext is null");
            }

            if (null == m_supportedExtensionsList)
            {
                throw new InvalidDataException("The private member variable m_supportedExtensionsList is null");
            }

            try
            {
                // A non-string or null entry throws inside the loop. The catch-all logs it and the
                // method returns false.
                foreach (String supportedExt in m_supportedExtensionsList)
                {
                    if (ext.ToUpperInvariant() == supportedExt.ToUpperInvariant())
                    {
                        retVal = true;

                        break;
                    }
                }
            }
            catch (ArgumentNullException ane)
            {
                CLog.writeException(ane.Message, "Evritra.MCP.Core.DecompressionAddIn.CDeompressionAddIn IsExtentionSupported(string filePath)", ane, 0);
                retVal = false;
            }
            catch (Exception ex)
            {
                CLog.writeException(ex.Message, "Evritra.MCP.Core.DecompressionAddIn.CDeompressionAddIn IsExtentionSupported(string filePath)", ex, 0);
                retVal = false;
            }

            return retVal;
        }     
                     
        /// <summary>
        /// Returns the live list rather than a copy, so changes made by the caller affect later
        /// lookups.
        /// </summary>
        public ArrayList SupportedExtentions
        {                                                                                               
                get
                {                   
                    return m_supportedExtensionsList;
                }                
        }


        public void SetSupportedExtentions(ArrayList extList)
        {
            // Stores the reference as given. Passing null makes IsExtentionSupported throw
            // afterwards.
            m_supportedExtensionsList = extList;
        }
    }
}
