/*
 * Loads decompression add-ins from DLLs described by CDecompressionAddinInfo entries and picks one
 * for a file by its extension. The constructor stores the info array and calls
 * loadDecompressionAddins at once. For each entry, that method loads the assembly, resolves the
 * named class, creates an instance with its parameterless constructor and appends it to
 * m_decompressionAddInList. Entries that fail are logged and skipped. GetDecompressionAddIn strips
 * the dots from the file's extension and returns the first loaded add-in, in load order, that
 * accepts it, or null. The copy constructor shares both collections with the source factory.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections;
using System.Runtime.InteropServices;
using Evritra.MCP.Core.DecompressionAddIn.Properties;
using Evritra.TVT.Core.Logging;

namespace Evritra.MCP.Core.DecompressionAddIn
{
    public class CDecompressionAddInFactory
    {
        /// <summary>
        /// The caller's array, kept by reference rather than copied.
        /// </summary>
        private CDecompressionAddinInfo[] m_decompressionAddInInfoList;
        /// <summary>
        /// Add-ins in the same order as their info entries. When several claim one extension, the
        /// earliest entry wins.
        /// </summary>
        private ArrayList m_decompressionAddInList;

        public CDecompressionAddInFactory(CDecompressionAddinInfo[] decompressionAddInInfoList)
        {
            if (null == decompressionAddInInfoList)
            {
                throw new ArgumentNullException("decompressionAddInInfoList", "The parameter decompressionAddInInfoList is null");
            }

            m_decompressionAddInInfoList = decompressionAddInInfoList;

            // Must exist before loading, because loadDecompressionAddins appends to it.
            m_decompressionAddInList = new ArrayList();

            this.loadDecompressionAddins();
        }

        public CDecompressionAddInFactory(CDecompressionAddInFactory decompressionAddInFactory)
        {
            if (null == decompressionAddInFactory)
            {
                throw new ArgumentNullException("decompressionAddInFactory", "The parameter decompressionAddInFactory is null");
            }

            // Both references are shared, so the two factories use the same add-in objects and the
            // same list.
            m_decompressionAddInInfoList = decompressionAddInFactory.m_decompressionAddInInfoList;
            m_decompressionAddInList = decompressionAddInFactory.m_decompressionAddInList;
      
        }

        /// <summary>
        /// The null and existence checks sit outside the try, so they reach the caller as
        /// exceptions. Any failure inside the search is logged and turned into a null result.
        /// </summary>
        public CDecompressionAddIn GetDecompressionAddIn(string filePath)
        {
            if (null == filePath)
            {
                throw new ArgumentNullException("filePath", "the parameter filePath is null");
            }

            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException("the file " + filePath + " does not exist");
            }

            CDecompressionAddIn ret = null;
            FileInfo fileInfo = null;

            try
            {
                fileInfo = new FileInfo(filePath);

                if (null == m_decompressionAddInList)
                {
                    throw new InvalidDataException("The private variable m_decompressionAddInList is null");
                }

                foreach (CDecompressionAddIn decompressionAddIn in m_decompressionAddInList)
                {
                    // Trim strips dots from both ends, so "data.cab" gives ".cab" and then "cab".
                    // A file without an extension gives "". If one add-in throws here, for example
                    // because its list is null, the catch ends the whole search and later add-ins
                    // are not tried.
                    if (decompressionAddIn.IsExtentionSupported(fileInfo.Extension.Trim(new char[1] { '.' })))
                    {
                        ret = decompressionAddIn;

                        break;
                    }
                }
            }
            catch (ArgumentNullException ane)
            {
                CLog.writeException(ane.Message, "Evritra.MCP.Core.DecompressionAddIn.CDeompressionAddInFactory GetDecompressionAddIn(string filePath)", ane, 0);
                ret = null;
            }
            catch (Exception ex)
            {
                CLog.writeException(ex.Message, "Evritra.MCP.Core.DecompressionAddIn.CDeompressionAddInFactory GetDecompressionAddIn(string filePath)", ex, 0);
                ret = null;
            }

            return ret;
        }

        /// <summary>
        /// Runs once from the constructor. Each entry gets its own try, so one bad DLL or class
        /// does not stop the remaining entries from loading.
        /// </summary>
        private void loadDecompressionAddins()
        {
            if (null == m_decompressionAddInInfoList)
            {
                throw new InvalidDataException("The parameter m_decompressionAddInInfoList is null");
            }
            
            Assembly assembly = null;
            Type decompressionAddInType = null;
            CDecompressionAddIn decompressionAddIn = null;

            foreach (CDecompressionAddinInfo addInInfo in m_decompressionAddInInfoList)
            {                
                try
                {
                    if (addInInfo == null)
                    {
                        CLog.writeError("While searching for addInInfo objects, a null element was found", "Evritra.MCP.Core.DecompressionAddIn.CDeompressionAddInFactory loadDecompressionAddins(string filePath)", 0);
                        continue;
                    }                    

                    if (addInInfo.pathToDll == null)
                    {
                        CLog.writeError("While searching for addInInfo objects, a path to a dll in an addInInfo object was found to be null", "Evritra.MCP.Core.DecompressionAddIn.CDeompressionAddInFactory loadDecompressionAddins(string filePath)", 0);
                        continue;
                    }

                    // An entry built with the parameterless CDecompressionAddinInfo constructor
                    // has an empty path, which fails this check and is skipped.
                    if (!File.Exists(addInInfo.pathToDll))
                    {
                        CLog.writeError("While searching for addInInfo objects, a path to a dll in an addInInfo " + addInInfo.pathToDll + " was found to not exist", "Evritra.MCP.Core.DecompressionAddIn.CDeompressionAddInFactory loadDecompressionAddins(string filePath)", 0);
                        continue;
                    }

                    // A file that is not a valid assembly raises BadImageFormatException, and one
                    // that cannot be loaded raises FileLoadException. Both are caught below.
                    assembly = Assembly.LoadFile(addInInfo.pathToDll);
                    
                    if (null == assembly)
                    {
                        CLog.writeError("While reflecting a class from a dll, an error has occured: filePath = " + addInInfo.pathToDll, "Evritra.MCP.Core.DecompressionAddIn.CDeompressionAddInFactory loadDecompressionAddins(string filePath)", 0);
                        continue;
                    }

                    // With throwOnError set to true, a class that cannot be found throws
                    // TypeLoadException, and a null class name throws ArgumentNullException. Both
                    // are caught per entry.
                    decompressionAddInType = assembly.GetType(addInInfo.className, true);

                    if (null == decompressionAddInType)
                    {
                        CLog.writeError("While reflecting a class from a dll, an error has occured while attempting to get a type from the assembly: filePath = " + addInInfo.pathToDll, "Evritra.MCP.Core.DecompressionAddIn.CDeompressionAddInFactory loadDecompressionAddins(string filePath)", 0);
                        continue;
                    }

                    // A missing public parameterless constructor throws MissingMethodException,
                    // and a constructor that throws surfaces as TargetInvocationException. A type
                    // that is not a CDecompressionAddIn fails the cast with InvalidCastException,
                    // which the final catch-all handles.
                    decompressionAddIn = (CDecompressionAddIn)Activator.CreateInstance(decompressionAddInType);
                    
                    if (null == decompressionAddIn)
                    {
                        CLog.writeError("While reflecting a class from a dll, an error has occured while attempting to get a type from the assembly: filePath = " + addInInfo.pathToDll, "Evritra.MCP.Core.DecompressionAddIn.CDeompressionAddInFactory loadDecompressionAddins(string filePath)", 0);
                        continue;
                    }

                    m_decompressionAddInList.Add(decompressionAddIn);
                }
                catch (ArgumentNullException ane)
                {
                    // Each handler only logs, so the failed entry is skipped and the loop moves
                    // on. ArgumentNullException must come before ArgumentException because it
                    // derives from it, and MissingMethodException and MethodAccessException come
                    // before MemberAccessException for the same reason.
                    CLog.writeException(ane.Message, "Evritra.MCP.Core.DecompressionAddIn.CDeompressionAddInFactory loadDecompressionAddins(string filePath)", ane, 0);                    
                }
                catch (ArgumentException ae)
                {
                    CLog.writeException(ae.Message, "Evritra.MCP.Core.DecompressionAddIn.CDeompressionAddInFactory loadDecompressionAddins(string filePath)", ae, 0);                   
                }
                catch (NotSupportedException nse)
                {
                    CLog.writeException(nse.Message, "Evritra.MCP.Core.DecompressionAddIn.CDeompressionAddInFactory loadDecompressionAddins(string filePath)", nse, 0);                    
                }
                catch (TypeLoadException tle)
                {
                    CLog.writeException(tle.Message, "Evritra.MCP.Core.DecompressionAddIn.CDeompressionAddInFactory loadDecompressionAddins(string filePath)", tle, 0);                    
                }
                catch (TargetInvocationException tie)
                {
                    CLog.writeException(tie.Message, "Evritra.MCP.Core.DecompressionAddIn.CDeompressionAddInFactory loadDecompressionAddins(string filePath)", tie, 0);                    
                }
                catch (MissingMethodException mme)
                {
                    CLog.writeException(mme.Message, "Evritra.MCP.Core.DecompressionAddIn.CDeompressionAddInFactory loadDecompressionAddins(string filePath)", mme, 0);                    
                }
                catch (MethodAccessException mae)
                {
                    CLog.writeException(mae.Message, "Evritra.MCP.Core.DecompressionAddIn.CDeompressionAddInFactory loadDecompressionAddins(string filePath)", mae, 0);                    
                }
                catch (MemberAccessException mea)
                {
                    CLog.writeException(mea.Message, "Evritra.MCP.Core.DecompressionAddIn.CDeompressionAddInFactory loadDecompressionAddins(string filePath)", mea, 0);                    
                }                
                catch (InvalidComObjectException ico)
                {
                    CLog.writeException(ico.Message, "Evritra.MCP.Core.DecompressionAddIn.CDeompressionAddInFactory loadDecompressionAddins(string filePath)", ico, 0);                    
                }
                catch (COMException ce)
                {
                    CLog.writeException(ce.Message, "Evritra.MCP.Core.DecompressionAddIn.CDeompressionAddInFactory loadDecompressionAddins(string filePath)", ce, 0);                    
                }
                catch (FileLoadException fle)
                {
                    CLog.writeException(fle.Message, "Evritra.MCP.Core.DecompressionAddIn.CDeompressionAddInFactory loadDecompressionAddins(string filePath)", fle, 0);                    
                }
                catch (FileNotFoundException fnfe)
                {
                    CLog.writeException(fnfe.Message, "Evritra.MCP.Core.DecompressionAddIn.CDeompressionAddInFactory loadDecompressionAddins(string filePath)", fnfe, 0);                    
                }
                catch (BadImageFormatException bife)
                {
                    CLog.writeException(bife.Message, "Evritra.MCP.Core.DecompressionAddIn.CDeompressionAddInFactory loadDecompressionAddins(string filePath)", bife, 0);                    
                }
                catch (Exception ex)
                {
                    // Catches anything not listed above, such as InvalidCastException from the
                    // cast to CDecompressionAddIn.
                    CLog.writeException(ex.Message, "Evritra.MCP.Core.DecompressionAddIn.CDeompressionAddInFactory loadDecompressionAddins(string filePath)", ex, 0);
                }
            }
        }        
    }
}
