using System;

namespace LadybugCore.Model
{
    /// <summary>
    /// A data item of an MCU command configuration file, see XmlParsing.McuCommandConfigParser.
    /// </summary>
    public class CommandResponseConfig
    {
        /// <summary>
        /// Not a Record and has no ProtoContract, so items raise no change notification and do not
        /// go through the Record protobuf contract.
        /// </summary>
        public enum DataCategory
        {
            SCALAR,
            LOG,
        }

        public string Name { get; set; }
        public DataCategory Category { get; set; }
        public Guid DataGuid { get; set; }
        public string Unit { get; set; }
        public string CommandName { get; set; }
        public string ProcessingFunction { get; set; }
        public string ParameterType { get; set; }
        public string Parameters { get; set; }
    }
}
