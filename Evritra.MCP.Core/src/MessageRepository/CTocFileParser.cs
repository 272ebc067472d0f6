using System;
using System.Collections;
using System.Xml;
using System.Globalization;
using System.IO;

using Evritra.MCP.Core.Message;
using Evritra.TVT.Core.Logging;

namespace Evritra.MCP.Core.MessageRepository
{
    //////////////////////////////////////////////////////////
    //This is the class responsible for parsing the
    //toc.xml file. It reads the TOC file from the given
    //path and returns all the messages in it.
    //////////////////////////////////////////////////////////
    public class CTocFileParser
    {
        /// <summary>
        /// Each member name is turned into a tag string with ToString(), so renaming a member
        /// changes which XML element or attribute it matches.
        /// </summary>
        private enum MessageMetadataTags
        {
            Msg,
            Name,
            Path,
            MetadataLastModified,
            ContentsLastModified,
            Platform,
            Cultures,
            Relevancy,
            Repeat,
            Frequency,
            MTM,
            Type,
            Test,
            FormFactor,
            Activate,
            Priority,
            Expires,
            Offline,
            Recycle,
            Log,
            Level,
            HideDoNotShow,
            TrumpDDNI
        };
        private string m_pathToTocFile = null;
        private XmlDocument m_tocXMLDocument = null;
        
        public CTocFileParser(string pathToTocFile)
        {
            ///throw exception if file does not exist
            if (pathToTocFile == null)
            {
                // The path is checked for existence here and checked again on every ParseMessages
                // call.
                throw new ArgumentNullException("pathToTocFile", "argument <string> pathToTocFile cannot be null");
            }
            if (!System.IO.File.Exists(pathToTocFile))  //if file does not exists, throw exception, expect caller to handle it
            {
                throw new FileNotFoundException("the file path" + pathToTocFile + " could not be found");
            }
            m_pathToTocFile = pathToTocFile;
        }

        /// <summary>
        /// An instance built this way has no path, so ParseMessages throws InvalidDataException for
        /// it.
        /// </summary>
        public CTocFileParser()
        {
        }

        //////////////////////////////////////////////
        //this method parses the Toc file at the given path and
        //returns an array of CMessages objects in it
        ///
        public ArrayList ParseMessages()
        {
            ///catch all errors log and return null in all cases
            ArrayList messageList = null;
            CMessage tempMessageObject = null;        //used to store a single message out of the list


            //////////////////////////////////////////////////////////////            
            //This is an unexpected exception that should not occur
            if (m_pathToTocFile == null) //toc file path cannot be empty, if it is then it's a serious logic error
            {
                //throw InvalidDataExcetion, expect caller to handle it
                throw new InvalidDataException("path to TOC file cannot be null");
            }
            //////////////////////////////////////////////////////////////

            if (!System.IO.File.Exists(m_pathToTocFile))  //if file does not exists, throw exception, expect caller to handle it
            {
                // The file is checked again here because it may have been removed since
                // construction. If it disappears between this check and Load, the IOException is
                // caught below and null is returned.
                throw new FileNotFoundException("The file " + m_pathToTocFile + " does not exist", m_pathToTocFile);
            }
            // Every exception raised from here on is logged and turns the result into null. The
            // null-path and missing-file checks above sit outside the try, so they still reach the
            // caller as exceptions.
            try
            {
                m_tocXMLDocument = new XmlDocument();
                // Setting the resolver to null stops the loader from fetching any external DTD or
                // entity the file refers to. Loading then depends only on the file's own contents.
                m_tocXMLDocument.XmlResolver = null;
                m_tocXMLDocument.Load(m_pathToTocFile);


                XmlNodeList msgNodes = null;
                // Unlike GetChildNode, this lookup is case-sensitive and searches the whole
                // document at any depth, so only elements spelled exactly "Msg" are read, wherever
                // they sit.
                msgNodes = m_tocXMLDocument.GetElementsByTagName(MessageMetadataTags.Msg.ToString());

                // GetElementsByTagName returns an empty list rather than null when there are no
                // matches, so a file without Msg elements yields an empty ArrayList, not null.
                if (msgNodes == null)
                {
                    //this should not happen because there should exist XmlNode with the name <Msg> in the 
                    //toc file, if that does not exist then there is something serioulsy wrong with the file
                    throw new InvalidDataException("the variable msgNodes is null");
                }


                //create a new arraylist object
                messageList = new ArrayList();

                //iterater through the XmlNodeList and grab the messages one by one
                foreach (XmlNode msgNode in msgNodes)
                {
                    // A new object is built for each Msg so that entries already added to
                    // messageList are not changed by later iterations.
                    tempMessageObject = new CMessage();


                    //////////////////////////////////////////////////////////
                    //get the message Activate node value
                    tempMessageObject.Activate = GetActivateValue(msgNode);

                    //get the message Expires node value
                    tempMessageObject.Expires = GetExpiresValue(msgNode);

                    //get the message formafactor node value
                    tempMessageObject.FormFactor = GetFormFactorValue(msgNode);

                    //get the message frequency node value
                    tempMessageObject.Frequency = GetFrequencyValue(msgNode);

                    //get the message last modified node value
                    tempMessageObject.MetadataLastModified = GetMetadataLastModifiedValue(msgNode);

                    //get the conent last modified node value
                    tempMessageObject.ContentsLastModified = GetContentsLastModifiedValue(msgNode);

                    //get the message log node value
                    tempMessageObject.Log = GetLogValue(msgNode);

                    //get the mesage log level node attribute value 
                    tempMessageObject.LogLevel = GetLogLevelValue(msgNode);

                    //get the message path node value
                    tempMessageObject.MessagePath = GetPathValue(msgNode);

                    //get the message name node value
                    tempMessageObject.Name = GetNameValue(msgNode);

                    //get the message offline node value
                    tempMessageObject.Offline = GetOfflineValue(msgNode);

                    //get the message priority node value
                    tempMessageObject.Priority = GetPriorityValue(msgNode);

                    //get the message recycle node value
                    tempMessageObject.Recycle = GetRecycleValue(msgNode);

                    //get the message relevancy node value
                    tempMessageObject.Relevancy = GetRelevancyValue(msgNode);

                    //get the message repeat node value
                    tempMessageObject.Repeat = GetRepeatValue(msgNode);

                    //get the message test node value
                    tempMessageObject.Test = GetTestValue(msgNode);

                    //get the message type node value
                    tempMessageObject.Type = GetTypeValue(msgNode);

                    /////////////////////////////////////////////////////////////////
                    //start parsing ArrayList objects
                    //get the message cultures node value
                    tempMessageObject.SetCultures(GetCultureInfoValues(msgNode));

                    //get the message MTM node value, they need to be put in an arrayList object
                    tempMessageObject.SetMTM(GetMTMValues(msgNode));

                    //get the PlatformValues node value, they need to be put into an arraylist object
                    tempMessageObject.SetPlatforms(GetPlatformValues(msgNode));
                    //finished parsing ArrayList objects
                    ////////////////////////////////////////////////////////////////////

                    //get the Hide Do Not Show node value
                    tempMessageObject.HideDoNotShow = GetHideDoNotShowValue(msgNode);

                    //get the TrumpDDNI node value
                    tempMessageObject.TrumpDDNI = GetTrumpDDNIValue(msgNode);

                    //////////////Finished getting values of messages/////////////
                    //VALIDATE THE MESSAGE OBJECT. NEED Name Path, and LastModified
                    if (validateMessage(tempMessageObject))
                    {
                        //if the messageList already contains the current message, ignore adding it...most likely a bug in the file, but we still need to keep the app function
                        if (!messageList.Contains(tempMessageObject))
                        {
                            //put the message into the ArrayList object of the CTocFileParser
                            messageList.Add(tempMessageObject);
                        }
                        else
                        {
                            // Duplicates are decided by CMessage's own equality through
                            // ArrayList.Contains. The first occurrence is kept and each later one
                            // is only logged.
                            CLog.writeError("CMessage object " + tempMessageObject.Name + " is a duplicate message, skipping", "Evritra.MCP.Core.MessageRepository.CTocFileParser ParseMessages");
                        }

                    }

                }//finished running loop for each Message node in the TocFile


            }//finished TRY

            //catch XmlException, log it and make messageList null
            catch (XmlException xmlExcetion)
            {
                CLog.writeException(xmlExcetion.Message, "Evritra.MCP.Core.MessageRepository.CTocFileParser ParseMessages", xmlExcetion);
                messageList = null;
            }
            //catch IOException, log it and make messageList null
            catch (IOException ioException)
            {
                CLog.writeException(ioException.Message, "Evritra.MCP.Core.MessageRepository.CTocFileParser ParseMessages", ioException);
                messageList = null;
            }
            //catch ArgumentException, log it and make messageList null
            catch (ArgumentException argumentException)
            {
                CLog.writeException(argumentException.Message, "Evritra.MCP.Core.MessageRepository.CTocFileParser ParseMessages", argumentException);
                messageList = null;
            }
            //catch SecurityException, log it and make messageList null
            catch (System.Security.SecurityException securityException)
            {
                CLog.writeException(securityException.Message, "Evritra.MCP.Core.MessageRepository.CTocFileParser ParseMessages", securityException);
                messageList = null;
            }
            //catch Exception, log it and make messageList null
            catch (Exception e)
            {
                CLog.writeException(e.Message, "Evritra.MCP.Core.MessageRepository.CTocFileParser ParseMessages", e);
                messageList = null;
            }
            // The result is null after any caught failure, and otherwise a list, possibly empty,
            // of messages that passed validation without duplicates.
            return messageList;
        }
    
 

        ///////////////////////////////////////////////////////////
        //gets the message activate time of Message xmlnode
        //if anything goes wrong, the function returns null
        ///////////////////////////////////////////////////////////
        private static Nullable<DateTime> GetActivateValue(XmlNode msgNode)
        {
            // Callers only pass nodes taken from the Msg list, so this guard does not fire in
            // normal flow.
            if (msgNode == null)
                throw new ArgumentNullException("msgNode", "the XmlNode paramter is null");

            // Activate and Expires are parsed without the UTC flags, unlike the two LastModified
            // dates.
            return GetDateValue(msgNode, MessageMetadataTags.Activate.ToString(), false);
        }




        //////////////////////////////////////////////////////////
        //this function gets the cultures node of Xml node
        //<Msg>
        // and returns the result as an ArrayList of CultureInfo objects
        ///
        private static ArrayList GetCultureInfoValues(XmlNode msgNode)
        {
            if (msgNode == null)
                throw new ArgumentNullException("msgNode", "the XmlNode paramter is null");

            // A missing Cultures node returns null, while an empty node returns an empty list.
            ArrayList cultureInfoValues = null;
            XmlNode childNode = null;
            String[] cultures = null;

            try
            {
                childNode = GetChildNode(MessageMetadataTags.Cultures.ToString(), msgNode);
                //the value of this variable should be in the form of cultures="en-US, ja-JP" etc

                if ((childNode != null) && (childNode.InnerText != null))
                {
                    char[] seperator = { ',' };
                    // The text is split on commas and empty pieces are dropped, so "en-US, ja-JP,"
                    // gives two names. Each name is trimmed before the culture is looked up.
                    cultures = childNode.InnerText.Split(seperator, StringSplitOptions.RemoveEmptyEntries);

                    if (cultures == null)  //It is unexpected for these variable not to have a value
                    {
                        //InvalidDataException is thrown and handled here, but never expected by design
                        throw new InvalidDataException("The inner text value of the Cultures Node is null");
                    }


                    //////////////////////////////////////////////////////////
                    cultureInfoValues = new ArrayList();

                    //convert the strings into CultureInfo objects and put them in the ArrayList
                    for (int i = 0; i < cultures.Length; i++)
                    {
                        try
                        {
                            // An unknown culture name throws an ArgumentException-derived error.
                            // It is logged and that entry is skipped, so one bad name does not
                            // drop the others.
                            CultureInfo cultureInfoObject = new System.Globalization.CultureInfo((cultures[i].Trim()));
                            cultureInfoValues.Add(cultureInfoObject);
                        }
                        catch (ArgumentException argumentException)
                        {
                            CLog.writeException(argumentException.Message, "Evritra.MCP.Core.MessageRepository.CTocFileParser GetCultureInfoValues", argumentException);
                            //nothing else I can do, just log it
                        }
                    }//finished running loop for validating the info cultures

                }//Finished IF (childNode != null)
            }//Finished Try

            //such a situation should never occur, because even if the node for Cultures is not in the file
            ///the value of childNode in teh try block will be  null and no ArgumentNullException will be thrown
            ///but anyways, if it happens, log it and make the cultureInfoValues NULLs
            catch (ArgumentNullException argumentNullException)
            {
                CLog.writeException(argumentNullException.Message, "Evritra.MCP.Core.MessageRepository.CTocFileParser GetCultureInfoValues", argumentNullException);
                cultureInfoValues = null;
            }
            //catch all exceptions, log them and make cultureInfo null
            catch (Exception exception)
            {
                CLog.writeException(exception.Message, "Evritra.MCP.Core.MessageRepository.CTocFileParser GetCultureInfoValues", exception);
                cultureInfoValues = null;
            }


            // Null here means the node was missing or an unexpected error occurred. A list is
            // returned even when every culture in it was rejected.
            return cultureInfoValues;
        }//Finished GetCultureInfoValues




        ///////////////////////////////////////////////////////////
        //extracts the innertext value of message xmlnode Name
        //if anything goes wrong, returns Null by design
        ///////////////////////////////////////////////////////////
        private static String GetNameValue(XmlNode msgNode)
        {
            if (msgNode == null)
                throw new ArgumentNullException("msgNode", "the XmlNode paramter is null");

            XmlNode nameNode = null;
            // Null is returned for a missing node, empty text or any exception. Each case leads
            // validateMessage to reject the message.
            String name = null;

            try
            {
                //get the Name XMLNode 
                nameNode = GetChildNode(MessageMetadataTags.Name.ToString(), msgNode);
                if (nameNode != null)
                {
                    // A whitespace-only name passes this check and becomes "" after Trim.
                    // validateMessage then rejects it by its zero length.
                    if ((nameNode.InnerText != null) && (nameNode.InnerText.Length > 0))
                    {
                        name = nameNode.InnerText.Trim();
                    }
                    else
                    {
                        CLog.writeError("Innertext value of Xml Node \"Name\" is null", "Evritra.MCP.Core.MessageRepository.CTocFileParser GetNameValue");
                    }
                }//Finished if m_NameNode is not null
                else
                {
                    CLog.writeError("Name node is null, could not find name node in XmlNode " + msgNode.ToString(), "Evritra.MCP.Core.MessageRepository.CTocFileParser GetNameValue");
                }
            }//Finished TRY

            //if an ArgumentNullException occurs, make name null and log it
            catch (ArgumentNullException argumentNullException)
            {
                name = null;
                CLog.writeException(argumentNullException.Message, "Evritra.MCP.Core.MessageRepository.CTocFileParser GetNameValue", argumentNullException);
            }
            //catch all exceptions, log them and make name null
            catch (Exception e)
            {
                name = null;
                CLog.writeException(e.Message, "Evritra.MCP.Core.MessageRepository.CTocFileParser GetNameValue", e);
            }

            return name;
        }



        ////////////////////////////////////////////////////////////////////////
        //Gets the innerText value of <Msg><Path> node of the message from XmlNode
        //if no such node (Path) exists, it returns a null
        ///////////////////////////////////////////////////////////////////////
        private static String GetPathValue(XmlNode msgNode)
        {
            if (msgNode == null)
                throw new ArgumentNullException("msgNode", "the XmlNode paramter is null");

            XmlNode pathNode = null;
            String path = null;



            try
            {
                pathNode = GetChildNode( MessageMetadataTags.Path.ToString(), msgNode);
                if (pathNode != null)
                {
                    if (pathNode.InnerText != null)
                    {
                        // A whitespace-only path becomes "" and is rejected later by
                        // validateMessage.
                        path = pathNode.InnerText.Trim();
                    }

                    else
                    {
                        CLog.writeError("The Innertex value of Msg Node \"Path\" is null", "Evritra.MCP.Core.MessageRepository.CTocFileParser GetPathValue");
                    }
                }
                else
                {
                    CLog.writeError("The \"Path\" node does not exist in the Msg node " + msgNode.ToString(), "Evritra.MCP.Core.MessageRepository.CTocFileParser GetPathValue");
                }

            }//Finished TRY

            //if an ArgumentException occurs, make path null, and log it
            catch (ArgumentException argumentException)
            {
                CLog.writeException(argumentException.Message, "Evritra.MCP.Core.MessageRepository.CTocFileParser GetPathValue", argumentException);
                path = null;
            }
            //catch all exceptions, make path null and log them
            catch (Exception e)
            {
                CLog.writeException(e.Message, "Evritra.MCP.Core.MessageRepository.CTocFileParser GetPathValue", e);
                path = null;
            }

            return path;
        }//Finished GetPathValue



        private static Nullable<DateTime> GetMetadataLastModifiedValue(XmlNode msgNode)
        {
            if (msgNode == null)
                throw new ArgumentNullException("msgNode", "the paramter msgNode is null");

            // The LastModified dates are always normalised to UTC, so values compared against them
            // should also be UTC.
            return GetDateValue(msgNode, MessageMetadataTags.MetadataLastModified.ToString(), true);
        }

        private static Nullable<DateTime> GetContentsLastModifiedValue(XmlNode msgNode)
        {
            if (msgNode == null)
                throw new ArgumentNullException("msgNode", "the XmlNode paramter is null");

            return GetDateValue(msgNode, MessageMetadataTags.ContentsLastModified.ToString(), true);
        }
        ///////////////////////////////////////////////////////////////////////////
        //This function takes the child xmlnode with the name <Platform> inside the
        //  <Msg> xmlNode. It splits the string into sting array and then returnns the array
        //  as the message platfoms
        //
        ///////////////////////////////////////////////////////////////////////////
        private static ArrayList GetPlatformValues(XmlNode msgNode)
        {
            if (msgNode == null)
                throw new ArgumentNullException("msgNode", "The XmlNode paramter is null");

            XmlNode platformNode = null;
            string[] platformValues = null;
            // A missing Platform node gives null, while an empty one gives an empty list.
            ArrayList platforms = null;

            ///////////////////////////////////////////////
            try
            {
                platformNode = GetChildNode(MessageMetadataTags.Platform.ToString(), msgNode);
                if (platformNode != null)
                {
                    if (platformNode.InnerText != null)
                    {
                        char[] seperator = { ',' };
                        //this string will contain values like "ST5", "ST6" etc, need to be put in a string
                        string platformsList = platformNode.InnerText.Trim();
                        // Only the whole string is trimmed, not each piece, so "ST5, ST6" yields
                        // "ST5" and " ST6" with a leading space.
                        platformValues = platformsList.Split(seperator, StringSplitOptions.RemoveEmptyEntries);

                        if (platformValues != null)
                        {
                            platforms = new ArrayList();
                            for (int i = 0; i < platformValues.Length; i++)
                            {
                                platforms.Add(platformValues[i]);
                            }
                        }
                        else
                        {
                            CLog.writeError("Could not parse the InnerText value of the msg node" + msgNode.ToString(), "Evritra.MCP.Core.MessageRepository.CTocFileParser GetPlatformValues(XmlNode msgNode)");
                        }

                    }
                }
            }//Try
            //if exception occurs log it and make platformValuse null
            catch (ArgumentNullException argumentNullException)
            {
                CLog.writeException(argumentNullException.Message, "Evritra.MCP.Core.MessageRepository.CTocFileParser GetPlatformValues(XmlNode msgNode)", argumentNullException);
                platforms = null;
            }
            //if exception occurs log it and make platformValuse null
            catch (Exception exception)
            {
                CLog.writeException(exception.Message, "Evritra.MCP.Core.MessageRepository.CTocFileParser GetPlatformValues(XmlNode msgNode)", exception);
                platforms = null;
            }
            return platforms;
            
        }


        ///////////////////////////////////////////////////////////////
        //trims the innerText property of the child xmlnode with the name <relevancy>
        //inside the parent <Msg> xmlnode
        //////////////////////////////////////////////////////////////
        private static String GetRelevancyValue(XmlNode msgNode)
        {
            if (msgNode == null)
                throw new ArgumentNullException("msgNode", "The XmlNode paramter is null");

            XmlNode relevancyNode = null;
            String relevancy = null;
            
            try
            {
                relevancyNode = GetChildNode(MessageMetadataTags.Relevancy.ToString(), msgNode);
                if ((relevancyNode != null) && (relevancyNode.InnerText != null))
                {
                    // Relevancy is kept as trimmed raw text with no parsing, so any value is
                    // accepted. A missing node gives null.
                    relevancy = relevancyNode.InnerText.Trim();
                }
            }//try

            //Should never happen
            //if it happens, make relevancy  null and log it
            catch (ArgumentNullException argumentNullException)
            {
                CLog.writeException(argumentNullException.Message, "Evritra.MCP.Core.MessageRepository.CTocFileParser GetRelevancyValue(XmlNode msgNode)", argumentNullException);
                relevancy = null;
            }
            //catch all exceptions, make relevancy null and log it
            catch (Exception exception)
            {
                CLog.writeException(exception.Message, "Evritra.MCP.Core.MessageRepository.CTocFileParser GetRelevancyValue(XmlNode msgNode)", exception);
                relevancy = null;
            }

            return relevancy;
        }


        //////////////////////////////////////////////////////
        //converts the Repeat node value of the Xml node <Msg> into a short
        //////////////////////////////////////////////////////
        private static Nullable<Int16> GetRepeatValue(XmlNode msgNode)
        {
            if (msgNode == null)
                throw new ArgumentNullException("msgNode", "The parameter msgNode is null");

            ///local variables
            XmlNode repeatNode = null;
            Nullable<Int16> repeat = null;

            try
            {
                repeatNode = GetChildNode(MessageMetadataTags.Repeat.ToString(), msgNode);
                if ((repeatNode != null) && (repeatNode.InnerText != null))
                {
                    // A missing node returns null, but an empty or non-numeric node or one outside
                    // -32768..32767 throws inside Convert and returns 0. Missing and malformed
                    // input therefore give different results.
                    repeat = Convert.ToInt16(repeatNode.InnerText.Trim(), CultureInfo.InvariantCulture.NumberFormat);
                }
            }//Try

            //if ArgumentNullException thrown, make repeat 0, and log it
            catch (ArgumentNullException argumentNullException)
            {
                CLog.writeException(argumentNullException.Message, "Evritra.MCP.Core.MessageRepository.CTocFileParser GetRepeatValue(XmlNode msgNode)", argumentNullException);
                repeat = 0;
            }
            //catch all exceptions, log them and make repeat 0
            catch (Exception exception)
            {
                CLog.writeException(exception.Message, "Evritra.MCP.Core.MessageRepository.CTocFileParser GetRepeatValue(XmlNode msgNode)", exception);
                repeat = 0;
            }

            return repeat;

        }


        //////////////////////////////////////////////////////////////////
        //converts the innerText value of message node <Frequency> of the Xml node <Msg> into a Int16 value
        //in case anything goes wrong, Int16 value 0 is returned
        //////////////////////////////////////////////////////////////////
        private static Nullable<Int16> GetFrequencyValue(XmlNode msgNode)
        {
            if (msgNode == null)
                throw new ArgumentNullException("msgNode", "The parameter msgNode is null");

            //local variables
            XmlNode frequencyNode = null;
            Nullable<Int16> frequency = null;

            try
            {
                frequencyNode = GetChildNode(MessageMetadataTags.Frequency.ToString(), msgNode);
                if ((frequencyNode != null) && (frequencyNode.InnerText != null))
                {
                    // As with Repeat, a missing node gives null while text such as "abc" or
                    // "40000" gives 0.
                    frequency = Convert.ToInt16(frequencyNode.InnerText.Trim(), CultureInfo.InvariantCulture.NumberFormat);
                }
            }//finished TRY

            //if ArgumentNullException thrown, make frequency 0, and log it
            catch (ArgumentNullException argumentNullException)
            {
                CLog.writeException(argumentNullException.Message, "Evritra.MCP.Core.MessageRepository.CTocFileParser GetFrequencyValue(XmlNode msgNode)", argumentNullException);
                frequency = 0;
            }
            //catch all exceptions, log them and make frequency 0
            catch (Exception exception)
            {
                CLog.writeException(exception.Message, "Evritra.MCP.Core.MessageRepository.CTocFileParser GetFrequencyValue(XmlNode msgNode)", exception);
                frequency =  0;
            }

            return frequency;

        }


        ///////////////////////////////////////////////////////////
        //gets the child Msg Node (from Msg node) with the name <MTM> and returns its innerText values
        //in case of a problem, it returns null
        ///////////////////////////////////////////////////////////
        private static ArrayList GetMTMValues(XmlNode msgNode)
        {
            if (msgNode == null)
                throw new ArgumentNullException("msgNode", "The parameter msgNode is null");

            //local variables
            XmlNode MTMNode = null;
            String[] MTMvalue = null;
            // A missing MTM node gives null, while an empty one gives an empty list.
            ArrayList MTMValues = null;

            try
            {
                MTMNode = GetChildNode(MessageMetadataTags.MTM.ToString(), msgNode);
                if ((MTMNode != null) && (MTMNode.InnerText != null))
                {
                    char[] seperator = { ',' };
                    //this string will contain values like "(null), 10123, Z3X3K0" etc, need to be put in a string
                    string MTMsList = MTMNode.InnerText.Trim();
                    // As with platforms, only the whole string is trimmed, so entries after a
                    // comma keep any leading spaces.
                    MTMvalue = MTMsList.Split(seperator, StringSplitOptions.RemoveEmptyEntries);

                    if (MTMvalue != null)
                    {
                        MTMValues = new ArrayList();
                        for (int i = 0; i < MTMvalue.Length; i++)
                        {
                            MTMValues.Add(MTMvalue[i]);
                        }
                    }
                }
            }//Finished TRY
        
            //if the argumentNullException is thrown, the XmlNode was null, log it and make MTMValues null
            catch (ArgumentNullException argumentNullException)
            {
                CLog.writeException(argumentNullException.Message, "Evritra.MCP.Core.MessageRepository.CTocFileParser GetMTMValues(XmlNode msgNode)", argumentNullException);
                MTMValues = null;
            }

            //catch all other exceptions, log them and make MTMValues null
            catch (Exception exception)
            {
                CLog.writeException(exception.Message, "Evritra.MCP.Core.MessageRepository.CTocFileParser GetMTMValues(XmlNode msgNode)", exception);
                MTMValues = null;
            }

            return MTMValues;
        }

        ///////////////////////////////////////////////////////////
        //parses the Xml node <MSG><Type> node and returns its MessageType value
        ///////////////////////////////////////////////////////////
        private static MessageTypes GetTypeValue(XmlNode msgNode)
        {
            if (msgNode == null)
                throw new ArgumentNullException("msgNode", "the parameter msgNode is null");

            //local variable
            XmlNode typeChildNode = null;
            // System is the result for a missing node, a zero, text that cannot be read and any
            // exception.
            MessageTypes msgTypeValue = MessageTypes.System;

            try
            {
                typeChildNode = GetChildNode(MessageMetadataTags.Type.ToString(), msgNode);
                if ((typeChildNode != null) && (typeChildNode.InnerText != null))
                {
                    // Any integer is cast to MessageTypes without checking it is a defined member,
                    // so an unknown number passes through as is. Text that is not a number falls
                    // back to System.
                    msgTypeValue = (MessageTypes)(Convert.ToInt32(typeChildNode.InnerText.Trim(), CultureInfo.InvariantCulture.NumberFormat));
                    // Zero is mapped explicitly because the file writes 0 for an empty type.
                    if (msgTypeValue == (MessageTypes)0) //a value of 0 exists in the toc file, when message type value is empty, so it should be interpreted as System
                    {
                        msgTypeValue = MessageTypes.System;
                    }
                }
            }//Finished Try

            //if the argumentNullExcpetion is thrown, make msgType System, log it
            catch (ArgumentNullException argumentNullException)
            {
                CLog.writeException(argumentNullException.Message, "Evritra.MCP.Core.MessageRepository.CTocFileParser GetTypeValue(XmlNode msgNode)", argumentNullException);
                msgTypeValue = MessageTypes.System;
            }

            //catch all other exceptions, make msgType System and log it.
            catch (Exception exception)
            {
                CLog.writeException(exception.Message, "Evritra.MCP.Core.MessageRepository.CTocFileParser GetTypeValue(XmlNode msgNode)", exception);
                msgTypeValue = MessageTypes.System;
            }
            return msgTypeValue;          
        }



        ///////////////////////////////////////////////////////////
        //Extracts the innerText attribute value of <msg><Test></test> xmlnode
        //and converts it into bool value
        //default false is returned in case of any exception
        ///////////////////////////////////////////////////////////
        private static Boolean GetTestValue(XmlNode msgNode)
        {
            if (msgNode == null)
                throw new ArgumentNullException("msgNode", "the parameter msgNode is null");


            //localvariable
            XmlNode testChildNode = null;
            // The default of false is also returned when the node is missing.
            Boolean testValue = false;
            
            try
            {
                testChildNode = GetChildNode(MessageMetadataTags.Test.ToString(), msgNode);

                if ((testChildNode != null) && (testChildNode.InnerText != null))
                {
                    // Convert.ToBoolean accepts only "True" or "False" in any case. "1", "yes" or
                    // an empty node throw and fall back to false.
                    testValue = Convert.ToBoolean(testChildNode.InnerText.Trim(), CultureInfo.InvariantCulture.NumberFormat);
                }
            }//Finished TRY


            //if the argumentNullExcpetion is thrown, make testValue false, log it
            catch (ArgumentNullException argumentNullException)
            {
                CLog.writeException(argumentNullException.Message, "Evritra.MCP.Core.MessageRepository.CTocFileParser GetTestValue(XmlNode msgNode)", argumentNullException);
                testValue = false;
            }

            //catch all other exceptions, make testValue false and log it.
            catch (Exception exception)
            {
                CLog.writeException(exception.Message, "Evritra.MCP.Core.MessageRepository.CTocFileParser GetTestValue(XmlNode msgNode)", exception);
                testValue = false;
            }


            return testValue;
        }


        /////////////////////////////////////////////////////////////////
        //parses the innerText attribute value of the xmlnode <Msg><FormFactor>
        //for the Formafactors of the message
        //defaults to don't care, if the value is not found in the toc.xml, or there is exception
        /////////////////////////////////////////////////////////////////
        private static FormFactors GetFormFactorValue(XmlNode msgNode)
        {
            if (msgNode == null)
                throw new ArgumentNullException("msgNode", "The parameter msgNode is null");

            //local variables
           XmlNode formFactorNode = null;
           // DontCare is used for a missing node, for non-numeric text and on any exception.
           FormFactors formFactorValue = FormFactors.DontCare;


            try
            {
                formFactorNode = GetChildNode(MessageMetadataTags.FormFactor.ToString(), msgNode);
                if ((formFactorNode != null) && (formFactorNode.InnerText != null))
                {
                    // The text is not trimmed here. Convert.ToInt32 still accepts surrounding
                    // whitespace, and any integer is cast to FormFactors without a range check.
                    formFactorValue = (FormFactors)(Convert.ToInt32(formFactorNode.InnerText, CultureInfo.InvariantCulture.NumberFormat ));
                }
            } //Finished TRY

            //if the argumentNullExcpetion is thrown, make formFactorValue DontCare, log it
            catch (ArgumentNullException argumentNullException)
            {
                CLog.writeException(argumentNullException.Message, "Evritra.MCP.Core.MessageRepository.CTocFileParser GetFormFactorValue(XmlNode msgNode)", argumentNullException);
                formFactorValue = FormFactors.DontCare;
            }

            //catch all other exceptions, make formFactorValue DontCare and log it.
            catch (Exception exception)
            {
                CLog.writeException(exception.Message, "Evritra.MCP.Core.MessageRepository.CTocFileParser GetFormFactorValue(XmlNode msgNode)", exception);
                formFactorValue = FormFactors.DontCare;
            }

            return formFactorValue;
        }


        //////////////////////////////////////////////////////////
        //parses the innerText attribute value of the Msg xml node
        //<Msg> <Priority>
        //and converts that into a Byte to be returned
        //////////////////////////////////////////////////////////
        private static Byte GetPriorityValue(XmlNode msgNode)
        {
            if (msgNode == null)
                throw new ArgumentNullException("msgNode", "The parameter msgNode is null");

            //local variables
            XmlNode priorityChildNode = null;
            // 5 is returned for a missing node, an unreadable value and any exception alike.
            Byte priorityValue = 5; 

            try
            {
                priorityChildNode = GetChildNode(MessageMetadataTags.Priority.ToString(), msgNode);
                if ((priorityChildNode != null) && (priorityChildNode.InnerText != null))
                {
                    // Byte accepts only 0..255. A value such as "256" or "-1" throws, and the
                    // fallback of 5 is used, the same as when the node is missing.
                    priorityValue = Convert.ToByte(priorityChildNode.InnerText.Trim(), CultureInfo.InvariantCulture.NumberFormat);
                }
            }//Finished Try

            //catch ArgumentNull exception, log it and make priorityValue 5
            catch (ArgumentNullException argumentNullException)
            {
                CLog.writeException(argumentNullException.Message, "Evritra.MCP.Core.MessageRepository.CTocFileParser GetPriorityValue(XmlNode msgNode)", argumentNullException);
                priorityValue = 5;
            }

            //catch all other exceptions, make priorityvalue 5 by default and log them
            catch (Exception exception)
            {
                CLog.writeException(exception.Message, "Evritra.MCP.Core.MessageRepository.CTocFileParser GetPriorityValue(XmlNode msgNode)", exception);
                priorityValue = 5;
            }
            return priorityValue;
        }
 

        ///////////////////////////////////////////////////////////////
        //Extracts innertext value from XmlNode <Msg><Expires></Expires></Msg>
        //if there is any exception, the function will return null. this does NOT indicate that the xmlnode does not exist. it can just be an empty node
        //converts the string innertext values to Legal DateTime value
        //////////////////////////////////////////////////////
        private static Nullable<DateTime> GetExpiresValue(XmlNode msgNode)
        {
            if (msgNode == null)
                throw new ArgumentNullException("msgNode", "The parameter msgNode is null");


            return GetDateValue(msgNode, MessageMetadataTags.Expires.ToString(), false);
        }


        //////////////////////////////////////////////////////////
        //gets the innertext value of the <Msg><Offline></Offline></Msg>
        //if no node of the offline exists, it returns true;
        //if it fails to conver the stringn value to boolean, again
        //it returns true
        //////////////////////////////////////////////////////////
        private static Boolean GetOfflineValue(XmlNode msgNode)
        {
            if (msgNode == null)
                throw new ArgumentNullException("msgNode", "the parameter xmlNode is null");

            //local variables
            XmlNode  offlineChildNode = null;
            // Offline defaults to true, so a missing node and an unparsable value such as "1" both
            // leave the message marked offline.
            Boolean offline = true;

            try
            {
                offlineChildNode = GetChildNode(MessageMetadataTags.Offline.ToString(), msgNode);
                if ((offlineChildNode != null) && (offlineChildNode.InnerText != null))
                {
                    // Only text reading "false", in any case, turns Offline off.
                    offline = Convert.ToBoolean(offlineChildNode.InnerText.Trim(), CultureInfo.InvariantCulture.NumberFormat);
                }
            }//Finished Try

            //if ArgumentNullException then log it and make default value as true
            catch (ArgumentNullException argumentNullException)
            {
                CLog.writeException(argumentNullException.Message, "Evritra.MCP.Core.MessageRepository.CTocFileParser GetOfflineValue(XmlNode msgNode)", argumentNullException);
                offline = true; 
            }
          
            //log all exceptions
            catch (Exception exception)
            {
                CLog.writeException(exception.Message, "Evritra.MCP.Core.MessageRepository.CTocFileParser GetOfflineValue(XmlNode msgNode)", exception);
                offline = true; 
            }

            return offline;

        }
  

        ////////////////////////////////////////////////////////////////////////////
        ///gets the innerText attribute value of <Msg><TrumpDDNI></TrumpDDNI></Msg>
        ///and converts it into a bool. 
        //////////////////////////////////////////////////////////////////////////
        private static Boolean GetTrumpDDNIValue(XmlNode msgNode)
        {
            if (msgNode == null)
                throw new ArgumentNullException("msgNode", "the parameter xmlNode is null");

            //local variables
            XmlNode trumpDDNICHildNode = null;
            // A missing node or text other than "true"/"false" leaves TrumpDDNI false.
            Boolean trumpDDNI = false; 

            try
            {
                trumpDDNICHildNode = GetChildNode(MessageMetadataTags.TrumpDDNI.ToString(), msgNode);
                if ((trumpDDNICHildNode != null) && (trumpDDNICHildNode.InnerText != null))
                {
                    trumpDDNI = Convert.ToBoolean(trumpDDNICHildNode.InnerText.Trim(), CultureInfo.InvariantCulture.NumberFormat);
                }
            }//Finished Try

            //if argumentNullexception is thrown, log it and make trumpDDNI false
            catch (ArgumentNullException argumentNullException)
            {
                CLog.writeException(argumentNullException.Message, "Evritra.MCP.Core.MessageRepository.CTocFileParser GetTrumpDDNIValue(XmlNode msgNode)", argumentNullException);
                trumpDDNI = false; 
            }

            //if any other exception is thrown, the return false as trumpDDNI, and log it
            catch (Exception exception)
            {
                CLog.writeException(exception.Message, "Evritra.MCP.Core.MessageRepository.CTocFileParser GetTrumpDDNIValue(XmlNode msgNode)", exception);
                trumpDDNI = false;     
            }

            return trumpDDNI;
        }  


        //////////////////////////////////////////////////////////
        //this function extracts the innerText of <Msg><Recycle></Recycle></Msg>
        //if no such node exists, then it returns a default value fallse
        ///in case of any exception, it wuill log it and reutrn default value
        ////////////////////////////////////////////////////////
        private static Boolean GetRecycleValue(XmlNode msgNode)
        {
            if (msgNode == null)
                throw new ArgumentNullException("msgNode", "the parameter msgNode is null");

            //local variables
            XmlNode recycleChildNode = null;
            // A missing node or text other than "true"/"false" leaves Recycle false.
            Boolean recycle = false;

            try
            {
                recycleChildNode = GetChildNode(MessageMetadataTags.Recycle.ToString(), msgNode);
                if ((recycleChildNode != null) && (recycleChildNode.InnerText != null))
                {
                    recycle = Convert.ToBoolean(recycleChildNode.InnerText.Trim(), CultureInfo.InvariantCulture.NumberFormat);
                }
            }//Finished Try


            //if the ArgumentNullException is thrown, log it and make recycle false (recycle is made false by default)
            catch (ArgumentNullException argumentNullException)
            {
                CLog.writeException(argumentNullException.Message, "Evritra.MCP.Core.MessageRepository.CTocFileParser GetGetRecycleValueLogValue(XmlNode msgNode)", argumentNullException);
                recycle = false;   
            }

            //if any exceptions is thrown, make recycle false and log it
            catch (Exception exception)
            {
                CLog.writeException(exception.Message, "Evritra.MCP.Core.MessageRepository.CTocFileParser GetRecycleValue(XmlNode msgNode)", exception);
                recycle = false;
            }
  
                                                    
             return recycle;                       
        }


        //////////////////////////////////////////////////////
        //this function extracts the value of the innerText of the Xmlnode <Msg><Log></Log></Msg>
        //the innertext value corresponds to the logfile to be used by the lgo utility to log message
        //exceution status and its log level
        //log = null means no log will be used
        //////////////////////////////////////////////////////
        private static String GetLogValue(XmlNode msgNode)
        {
            if (msgNode == null)
                throw new ArgumentNullException("msgNode", "The XmlNode parameter is null");

            //local variables
            XmlNode logChildNode = null;
            String log = null;

            try
            {
                logChildNode = GetChildNode(MessageMetadataTags.Log.ToString(), msgNode);
                if ((logChildNode != null) && (logChildNode.InnerText != null))
                {
                    // An empty Log element gives an empty string, not null, while a missing one
                    // gives null. Callers that test only for null treat these two cases
                    // differently.
                    log = logChildNode.InnerText.Trim();
                }
            }//Finished Try
                
            //if the ArgumentNullExcetion is thrown, log it and make log = null
            catch (ArgumentNullException argumentNullException)
            {
                CLog.writeException(argumentNullException.Message, "Evritra.MCP.Core.MessageRepository.CTocFileParser GetLogValue(XmlNode msgNode)", argumentNullException);
                log = null;
            }

            //if any other exception is thrown, log it and make log = null
            catch (Exception exception)
            {
                CLog.writeException(exception.Message, "Evritra.MCP.Core.MessageRepository.CTocFileParser GetLogValue(XmlNode msgNode)", exception);
                log = null;
            }

            return log;
        }

        ///////////////////////////////////////////////////////////
        //this function is used to get the level attribute of the message xmlnode
        //<Msg><Log Level=""></Log></Msg> log level attribut
        //it converts the integer value of the attribute to its
        //corresponding enum value
        ///////////////////////////////////////////////////////////
        private static LogLevel GetLogLevelValue(XmlNode msgNode)
        {
            if (msgNode == null)
                throw new ArgumentNullException("msgNode", "The XmlNode parameter is null");

            //private variables
            XmlNode logChildNode = null;
            XmlNode logAttributeNode = null;
            LogLevel logLevel = (LogLevel)32;

            try 
            {
                logChildNode = GetChildNode(MessageMetadataTags.Log.ToString(), msgNode);
                if (logChildNode != null)
                {
                    // Level is read as an attribute of the Log element, not as a child element,
                    // and its name is matched ignoring case.
                    logAttributeNode = GetAttributeNode(MessageMetadataTags.Level.ToString(), logChildNode);
                    if ((logAttributeNode != null) && (logAttributeNode.InnerText != null))
                    {
                        // Any integer in the Level attribute is cast to LogLevel unchecked. A
                        // missing Log element, a missing attribute or unreadable text all keep the
                        // default of (LogLevel)32.
                        logLevel = (LogLevel)(Convert.ToInt32(logAttributeNode.InnerText, CultureInfo.InvariantCulture.NumberFormat));
                    }
                }
            }//Finished Try
    
            //if the ArgumentNullExcetion is thrown, log it and make loglevel default
            catch (ArgumentNullException argumentNullException)
            {
                CLog.writeException(argumentNullException.Message, "Evritra.MCP.Core.MessageRepository.CTocFileParser GetLogLevelValue(XmlNode msgNode)", argumentNullException);
                logLevel = (LogLevel)32;
            }

            //if any other exception is thrown, log it and make loglevel default
            catch (Exception exception)
            {
                CLog.writeException(exception.Message, "Evritra.MCP.Core.MessageRepository.CTocFileParser GetLogLevelValue(XmlNode msgNode)", exception);
                logLevel = (LogLevel)32; 
            }
            return logLevel;

        }


        /////////////////////////////////////////////////////
        //gets the innerText value of the <Msg><HideDoNotShow></HideDoNotShow></Msg>
        //if anything goes wrong
        //it returns false by default
        /////////////////////////////////////////////////////
        private static Boolean GetHideDoNotShowValue(XmlNode msgNode)
        {

            if (msgNode == null)
                throw new ArgumentNullException("msgNode", "The XmlNode parameter is null");

            //local variables
            XmlNode hideDNSChildNode = null;
            // A missing node or text other than "true"/"false" leaves HideDoNotShow false.
            Boolean hideDNS = false;

            try
            {
                hideDNSChildNode = GetChildNode(MessageMetadataTags.HideDoNotShow.ToString(),msgNode);
                if ((hideDNSChildNode != null) && (hideDNSChildNode.InnerText != null))
                {
                    hideDNS = Convert.ToBoolean(hideDNSChildNode.InnerText.Trim(), CultureInfo.InvariantCulture.NumberFormat);
                }
            }//Finished Try

            //if ArgumentNullException is thrown, log it and make hideDNS false
            catch (ArgumentNullException argumentNullException)
            {
                CLog.writeException(argumentNullException.Message, "Evritra.MCP.Core.MessageRepository.CTocFileParser GetHideDoNotShowValue(XmlNode msgNode)", argumentNullException);
                hideDNS = false; 
            }

            //if any other exception is thrown, log it and make hideNDS false
            catch (Exception exception)
            {
                CLog.writeException(exception.Message, "Evritra.MCP.Core.MessageRepository.CTocFileParser GetHideDoNotShowValue(XmlNode msgNode)", exception);
                hideDNS = false;
            }

            return hideDNS;
        }


        ///////////////////////////////////////////////////////
        //method validates the message metadata and determines if the message is a valid CMessage object 
        // checks the value of the name, path, contents and metadata date
        //it is mandatory that all the above attributes are present in the
        //toc.xml file for the message
        //////////////////////////////////////////////////////
        private static Boolean validateMessage(CMessage msg)
        {
            // valid stays false unless every nested check passes, so an exception inside the
            // checks also rejects the message.
            Boolean valid = false;
            if (msg == null)
            {
                throw new ArgumentNullException("msg", "the CMessage parameter is null");
            }
            try
            {
                // A message is valid only with a non-empty Name, a non-empty MessagePath and
                // non-null MetadataLastModified and ContentsLastModified. Any other field may be
                // missing or defaulted.
                if (msg.Name != null)
                {
                    if (msg.Name.Length > 0)
                    {
                        if (msg.MessagePath != null)
                        {
                            if (msg.MessagePath.Length > 0)
                            {
                                if (msg.MetadataLastModified != null)
                                {
                                    if (msg.MetadataLastModified != null)
                                    {
                                        if (msg.ContentsLastModified != null)
                                        {
                                            if (msg.ContentsLastModified != null)
                                            {
                                                valid = true;
                                            }
                                        }
                                        else
                                            CLog.writeError("The MetadataLastModified value of the Message is empty", "Evritra.MCP.Core.MessageRepository.CTocFileParser validateMessage(CMessage msg)");
                                    }
                                    else
                                        CLog.writeError("The DateLastModified value of the Message is empty", "Evritra.MCP.Core.MessageRepository.CTocFileParser validateMessage(CMessage msg)");
                                }
                                else
                                    CLog.writeError("The DateLastModified  value of the Message is null", "Evritra.MCP.Core.MessageRepository.CTocFileParser validateMessage(CMessage msg)");
                            }
                            else
                            {
                                CLog.writeError("The Message Path value of the Message is empty", "Evritra.MCP.Core.MessageRepository.CTocFileParser validateMessage(CMessage msg)");
                            }
                        }
                        else
                        {
                            CLog.writeError("The Message Path value of the Message is null", "Evritra.MCP.Core.MessageRepository.CTocFileParser validateMessage(CMessage msg)");
                        }
                    }
                    else
                    {
                        CLog.writeError("The Name value of the Message is empty", "Evritra.MCP.Core.MessageRepository.CTocFileParser validateMessage(CMessage msg)");
                    }
                }
                else
                {
                    CLog.writeError("The Name value of the Message is null", "Evritra.MCP.Core.MessageRepository.CTocFileParser validateMessage(CMessage msg)");
                }
            }
            //if ArgumentNullException (which will never occur in flow) occurs log it 
            catch (ArgumentNullException argumentNullException)
            {
                CLog.writeException(argumentNullException.Message, "Evritra.MCP.Core.MessageRepository.CTocFileParser validateMessage(CMessage msg)", argumentNullException);
            }
            //if any other exception occurs, log it
            catch (Exception exception)
            {
                CLog.writeException(exception.Message, "Evritra.MCP.Core.MessageRepository.CTocFileParser validateMessage(CMessage msg)", exception);
            }
            return valid;
        }


        ////////////////////////////////////////////////////
        //method takes the <msg> XMLNode and the name of the date child node,
        //extracts the innertext value of that child node and converts it
        //to a DateTime object which is returned; if bAssumeUTC is set the
        //value is treated and returned as UTC
        //if any any thing goes wrong it returns null
        ////////////////////////////////////////////////////
        private static Nullable<DateTime> GetDateValue(XmlNode msgNode, string tag, bool bAssumeUTC)
        {
            if (msgNode == null)
            {
                throw new ArgumentNullException("msgNode", "the XmlNode paramter is null");
            }
            if (tag == null)
            {
                throw new ArgumentNullException("tag", "the \"Tag\" parameter is null");
            }
            //local variables
            XmlNode childNode = null;
            Nullable<DateTime> retValue = null;
            try
            {
                // A missing node leaves the result null without an exception. Text that
                // DateTime.Parse cannot read raises FormatException, which also yields null, so
                // the caller cannot tell the two cases apart.
                childNode = GetChildNode(tag, msgNode);
                if (childNode != null)
                {
                    if (childNode.InnerText != null)
                    {                              
                        // With bAssumeUTC set, a value with no offset is read as UTC and one with
                        // an offset is shifted to UTC, so "10:00+02:00" becomes 08:00 with Kind
                        // Utc. Without it, a value with an offset is converted to local time and
                        // one without keeps Kind Unspecified.
                        retValue = DateTime.Parse(childNode.InnerText.Trim(), CultureInfo.InvariantCulture, bAssumeUTC ? (DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal) : DateTimeStyles.None);
                    }
                    else
                        CLog.writeError("The inner text node of Date Value Node is null", "Evritra.MCP.Core.MessageRepository.CTocFileParser GetDateValue(XmlNode msgNode, \"" + tag + "\")");                 
                }
                else
                {
                    // Only the two mandatory date tags are logged when absent. A missing Activate
                    // or Expires is normal and just yields null.
                    if ((MessageMetadataTags.ContentsLastModified.ToString() == tag) || ((MessageMetadataTags.MetadataLastModified.ToString() == tag)))
                        CLog.writeError("The node \"" + tag + "\" does not exist in the msg node " + msgNode.ToString(), "Evritra.MCP.Core.MessageRepository.CTocFileParser GetDateValue(XmlNode msgNode, \"" + tag + "\")");
                }
            }
            catch (FormatException formatException)
            {
                CLog.writeException(formatException.Message, "Evritra.MCP.Core.MessageRepository.CTocFileParser GetDateValue(XmlNode msgNode, \"" + tag + "\")", formatException);
                retValue = null;                
            }
            //catch all other exceptions, just return null
            catch (Exception exception)
            {
                CLog.writeException(exception.Message, "Evritra.MCP.Core.MessageRepository.CTocFileParser GetDateValue(XmlNode msgNode, \"" + tag + "\")", exception);
                retValue = null;
            }                                                
            // Null means the node was missing, was unreadable or an error occurred. A present,
            // parseable value is the only way to get a date.
            return retValue;                        
        }//Finshed GetDateValue function


        ////////////////////////////////////////
        //fumction to search the XmlNode object for a specific child Node with the name parameter
        ///if found it is returned
        ////////////////////////////////////////
        private static XmlNode GetChildNode(string name, XmlNode xmlNode)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name", "The parameter \"Name\" is null");
            }
            if (xmlNode == null)
            {
                throw new ArgumentNullException("xmlNode", "the XmlNode paramter is null");
            }
            
            // Null means no child with that name exists or the search failed. The cause is logged
            // only in the failure case.
            XmlNode retValue = null;

            try
            {              
                foreach (XmlNode childNode in xmlNode.ChildNodes)
                {
                    // The comparison ignores case, so <name>, <NAME> and <Name> all match the Name
                    // tag. When several children match, the first one in document order wins and
                    // later ones are ignored.
                    if (childNode.Name.ToUpperInvariant() == name.ToUpperInvariant())//the node name in the file and the tag name may differ in case
                    {
                        retValue = childNode;
                        // The loop stops at the first attribute whose name matches ignoring case.
                        break;
                    }
                }//Finished forach loop that goes through every child node
               
            }
            catch (Exception exception)
            {
                CLog.writeException(exception.Message, "Evritra.MCP.Core.MessageRepository.CTocFileParser GetChildNode(string name, XmlNode msgNode)", exception);
                retValue = null;
            }
            return retValue;
        }


        //////////////////////////////////////////////////////////////
        //this function returns the XmlNode of the name attribute object passed in
        //the name parameter, if it is found under the XmlNode object passed in 
        //the xmlnode paramte
        //////////////////////////////////////////////////////////////
        private static XmlNode GetAttributeNode(string name, XmlNode xmlNode)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name", "The parameter \"Name\" is null");
            }
            if (xmlNode == null)
            {
                throw new ArgumentNullException("xmlNode", "the XmlNode paramter is null");
            }


            XmlNode retValue = null;
            try
            {                
                // Attributes is read from an element here. A node without attributes yields no
                // match and null.
                foreach (XmlNode attributeNode in xmlNode.Attributes)
                {
                    //compare each node's name with the TAG name..if found retValue = attributeNode;
                    if (attributeNode.Name.ToUpperInvariant() == name.ToUpperInvariant())
                    {
                        retValue = attributeNode;
                        break;  //escape loop when node is found
                    }
                }//Finished forach loop that goes through every attribute node
            }//Finished TRY
            //if ArgumentNullException is thrown, log it and make retValue null
            catch (ArgumentNullException argumentNullException)
            {
                CLog.writeException(argumentNullException.Message, "Evritra.MCP.Core.MessageRepository.CTocFileParser GetAttributeNode(string name, XmlNode msgNode)", argumentNullException);
                retValue = null;
            }
            //if any exception is thrown, log it and make retValue null
            catch (Exception exception)
            {
                CLog.writeException(exception.Message, "Evritra.MCP.Core.MessageRepository.CTocFileParser GetAttributeNode(string name, XmlNode msgNode)", exception);
                retValue = null;
            }
            return retValue;
        }
    }
}
