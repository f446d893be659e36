/*
 * Holds display settings for one trendline as a protobuf record, with every setter routed through
 * the base SetProperty. Tags 1 to 12 are serialized, while AxisPosList and HasError carry no
 * ProtoMember and exist only in memory. The DefaultValue attributes mirror the field initializers,
 * which matters because protobuf-net skips writing a value equal to its declared default and
 * leaves the initializer in place when reading.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace LadybugCore.Model
{
    [ProtoBuf.ProtoContract]
    public class TrendlineMeta : Record
    {
        public enum AxisPosition
        {
            Left,
            Right,
        }

        /// <summary>
        /// Filled from Enum.GetValues with every AxisPosition in declaration order, Left then
        /// Right; it has no ProtoMember, so each new instance rebuilds it instead of reading it
        /// from data.
        /// </summary>
        private List<AxisPosition> axisPosList = System.Enum.GetValues(typeof(AxisPosition)).Cast<AxisPosition>().ToList();
        public List<AxisPosition> AxisPosList
        {
            get => axisPosList;
            set
            {
                SetProperty(ref axisPosList, value);
            }
        }

        private double lineThickness = 1;
        /// <summary>
        /// The initializer 1 and DefaultValue(1d) must agree: a thickness of 1 is not written, and
        /// on read the field keeps its initializer value.
        /// </summary>
        [ProtoBuf.ProtoMember(1)]
        [DefaultValue(1d)]
        public double LineThickness
        {
            get => lineThickness;
            set
            {
                SetProperty(ref lineThickness, value);
            }
        }
        private double markerThickness = 2;
        [ProtoBuf.ProtoMember(2)]
        [DefaultValue(2d)]
        public double MarkerThickness
        {
            get => markerThickness;
            set
            {
                SetProperty(ref markerThickness, value);
            }
        }
        private double yMax;
        [ProtoBuf.ProtoMember(3)]
        [DefaultValue(0)]
        public double YMax
        {
            get => yMax;
            set
            {
                // Rounds to four decimal places before storing, e.g. 3.141592 becomes 3.1416 and
                // 2.00004 becomes 2.0.
                value = System.Math.Round(value, 4);
                SetProperty(ref yMax, value);
            }
        }
        private double yMin;
        [ProtoBuf.ProtoMember(4)]
        [DefaultValue(0)]
        public double YMin
        {
            get => yMin;
            set
            {
                // Uses the same four-decimal rounding as YMax, so both limits are stored at equal
                // precision.
                value = System.Math.Round(value, 4);
                SetProperty(ref yMin, value);
            }
        }
        private int axisDirection;
        [ProtoBuf.ProtoMember(5)]
        [DefaultValue(0)]
        public int AxisDirection
        {
            get => axisDirection;
            set
            {
                SetProperty(ref axisDirection, value);
            }
        }
        private System.Guid dataGuid;
        [ProtoBuf.ProtoMember(6)]
        public System.Guid DataGuid
        {
            get => dataGuid;
            set
            {
                SetProperty(ref dataGuid, value);
            }
        }
        private bool autoScale = true;
        [ProtoBuf.ProtoMember(7)]
        [DefaultValue(true)]
        public bool AutoScale
        {
            get => autoScale;
            set
            {
                SetProperty(ref autoScale, value);
            }
        }
        private string titleColor;
        [ProtoBuf.ProtoMember(8)]
        public string TitleColor
        {
            get => titleColor;
            set
            {
                SetProperty(ref titleColor, value);
            }
        }
        private string title;
        [ProtoBuf.ProtoMember(9)]
        public string Title
        {
            get => title;
            set
            {
                SetProperty(ref title, value);
            }
        }

        /// <summary>
        /// Starts as an empty string rather than null, so a new instance exposes a non-null key.
        /// </summary>
        private string key = string.Empty;
        [ProtoBuf.ProtoMember(10)]
        public string Key
        {
            get => key;
            set => SetProperty(ref key, value);
        }

        private bool isAxisVisible = true;
        [ProtoBuf.ProtoMember(11)]
        [DefaultValue(true)]
        public bool IsAxisVisible
        {
            get => isAxisVisible;
            set => SetProperty(ref isAxisVisible, value);
        }

        private bool active = true;
        [ProtoBuf.ProtoMember(12)]
        [DefaultValue(true)]
        public bool Active
        {
            get => active;
            set => SetProperty(ref active, value);
        }

        /// <summary>
        /// Without a ProtoMember this flag is not serialized and starts false on each new instance.
        /// </summary>
        private bool hasError;
        public bool HasError
        {
            get => hasError;
            set => SetProperty(ref hasError, value);
        }
    }
}
