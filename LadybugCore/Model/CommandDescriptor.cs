using ProtoBuf;

namespace LadybugCore.Model
{
    /// <summary>
    /// Describes a command that a data source accepts.
    /// </summary>
    [ProtoContract]
    public class CommandDescriptor : Record
    {
        /// <summary>
        /// Not read or serialized by this class; Name, tag 1, is the only field this record adds to
        /// Record.
        /// </summary>
        public enum McuTarget
        {
            UEFI,
            SAM,
        }

        private string name;

        [ProtoMember(1)]
        public string Name { get => name; set => SetProperty(ref name, value); }
    }

    /// <summary>
    /// Configuration for the pen and touch source, routed by ParentId.
    /// </summary>
    [ProtoContract]
    public class PenAndTouchConfig : Record
    {
    }
}
