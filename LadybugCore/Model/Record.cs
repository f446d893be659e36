using ProtoBuf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace LadybugCore.Model
{
    /// <summary>
    /// Base of every model type. Id is not unique: a DataPoint's Id is its channel.
    /// </summary>
    [ProtoContract]
    [ProtoInclude(10, typeof(DataItemMeta))]
    [ProtoInclude(11, typeof(DataPoint))]
    [ProtoInclude(12, typeof(DatasourceCommand))]
    [ProtoInclude(13, typeof(DatasourceConfig))]
    [ProtoInclude(14, typeof(DataSourceDescriptor))]
    [ProtoInclude(15, typeof(GraphDescriptor))]
    [ProtoInclude(16, typeof(LogFilter))]
    [ProtoInclude(17, typeof(LogSettings))]
    [ProtoInclude(18, typeof(MathFunction))]
    [ProtoInclude(19, typeof(McuTargetStatus))]
    [ProtoInclude(20, typeof(UiSettings))]
    [ProtoInclude(21, typeof(TrendlineMeta))]
    [ProtoInclude(22, typeof(RequestData))]
    [ProtoInclude(23, typeof(Session))]
    [ProtoInclude(24, typeof(SeverityArgumentsConfig))]
    [ProtoInclude(25, typeof(CommandDescriptor))]
    [ProtoInclude(26, typeof(PenAndTouchConfig))]
    [ProtoInclude(27, typeof(MLModel))]
    public abstract class Record : INotifyPropertyChanged
    {
        private Guid id;
        private Guid parentId;

        /// <summary>
        /// Sets an option on the process-wide default protobuf-net model, so it affects every type
        /// serialized through that model, not only Records; it runs before any Record is first
        /// used.
        /// </summary>
        static Record()
        {
            // timestamps keep their DateTimeKind through protobuf
            ProtoBuf.Meta.RuntimeTypeModel.Default.IncludeDateTimeKind = true;
        }

        /// <summary>
        /// Tags 1 and 2 belong to the Record message. Subtype fields go in their own nested
        /// message, so subtypes may also start at tag 1. The ProtoInclude tags 10 to 27 must stay
        /// fixed and unique.
        /// </summary>
        [ProtoMember(1)]
        public Guid Id { get => id; set => SetProperty(ref id, value); }

        [ProtoMember(2)]
        public Guid ParentId { get => parentId; set => SetProperty(ref parentId, value); }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Sets the field and notifies when the value changed, or always when forced.
        /// A null property name notifies all properties.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null, bool force = false)
        {
            // The default comparer compares List and byte[] fields by reference, so assigning the
            // same instance does not notify, and changing its contents never does.
            if (!force && EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            // The field is written before notifying so handlers read the new value.
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Notifies a computed property without going through OnPropertyChanged.
        /// </summary>
        protected void SilentOnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
