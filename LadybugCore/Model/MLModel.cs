/*
 * Defines a protobuf-serialized ML model record and the enum of model kinds. Each property setter
 * goes through the base Record's SetProperty. ProtoMember numbers 1 to 5 fix the wire field tags,
 * so renumbering them makes previously serialized models read into the wrong properties.
 */
using ProtoBuf;
using System;

namespace LadybugCore.Model
{
    /// <summary>
    /// Members take implicit ordinals starting at zero, so reordering them changes any stored
    /// numeric values.
    /// </summary>
    public enum MLModelType
    {
        SmartSlider,
        PCC,
    }

    /// <summary>
    /// ML model record: FileName lists the embedded model resources, comma-separated.
    /// </summary>
    [ProtoContract]
    public class MLModel : Record
    {
        private string name;
        private Guid dataSourceDescriptorId;
        private int pollRateMs;
        private string fileName;
        private bool outputBehaviorEnabled;

        [ProtoMember(1)] public string Name { get => name; set => SetProperty(ref name, value); }
        [ProtoMember(2)] public Guid DataSourceDescriptorId { get => dataSourceDescriptorId; set => SetProperty(ref dataSourceDescriptorId, value); }
        [ProtoMember(3)] public int PollRateMs { get => pollRateMs; set => SetProperty(ref pollRateMs, value); }
        [ProtoMember(4)] public string FileName { get => fileName; set => SetProperty(ref fileName, value); }
        [ProtoMember(5)] public bool OutputBehaviorEnabled { get => outputBehaviorEnabled; set => SetProperty(ref outputBehaviorEnabled, value); }
    }
}
