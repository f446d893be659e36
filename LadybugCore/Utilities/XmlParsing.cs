/*
 * Reads an XML file of DataItem elements, each with nested Command elements, into a list of
 * CommandResponseConfig objects.
 */
using LadybugCore.Model;
using System;
using System.Collections.Generic;
using System.Xml;

namespace LadybugCore.Utilities
{
    public static class XmlParsing
    {
        public static List<CommandResponseConfig> McuCommandConfigParser(string filePath)
        {
            List<CommandResponseConfig> commandsResponses = new List<CommandResponseConfig>();

            XmlTextReader reader = new XmlTextReader(filePath);
            // A null resolver stops the reader from fetching external resources such as DTDs.
            reader.XmlResolver = null;

            // Read until end of file
            CommandResponseConfig commandResponse = new CommandResponseConfig();
            while (reader.Read())
            {
                // Determine what kind of node we have
                switch (reader.NodeType)
                {
                    //individual XML elements
                    case XmlNodeType.Element:
                        // Category must name a DataCategory member and DataIdName must name a
                        // static Guid field of RequestData; a missing or unknown value throws.
                        if (reader.Name == "DataItem")
                        {
                            commandResponse = new CommandResponseConfig();
                            commandResponse.Name = reader.GetAttribute("Name");
                            commandResponse.Category = (CommandResponseConfig.DataCategory)Enum.Parse(typeof(CommandResponseConfig.DataCategory), reader.GetAttribute("Category"));
                            commandResponse.DataGuid = (Guid)typeof(RequestData).GetField(reader.GetAttribute("DataIdName")).GetValue(null);
                            commandResponse.Unit = reader.GetAttribute("Unit");
                        }
                        else if (reader.Name == "Command")
                        {
                            // Command attributes fill the most recent DataItem, so when one
                            // DataItem has several Commands, the last one wins.
                            commandResponse.CommandName = reader.GetAttribute("Name");
                            commandResponse.ProcessingFunction = reader.GetAttribute("Function");
                            commandResponse.ParameterType = reader.GetAttribute("ParameterType");
                            commandResponse.Parameters = reader.GetAttribute("Parameters");
                        }

                        break;

                    //end of an element
                    case XmlNodeType.EndElement:
                        // An item is added only at its closing tag, so a self-closing <DataItem/>,
                        // which yields no EndElement, is never added.
                        if(reader.Name == "DataItem")
                            commandsResponses.Add(commandResponse);
                        break; // break inside switch!
                }
            }
            return commandsResponses;
        }
    }
}
