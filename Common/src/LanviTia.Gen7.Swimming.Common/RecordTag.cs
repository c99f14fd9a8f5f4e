using LanviTia.Gen7.Swimming.Common.BaseClasses;

namespace LanviTia.Gen7.Swimming.Common
{
    /// <summary>
    /// A kind of record or time standard defined for a meet (e.g. "MR" for meet record); each
    /// event's record times refer to a tag by its code.
    /// </summary>
    public class RecordTag : ModelBase
    {
        private string _code;
        private bool _isTimeStandard;
        private int _order;
        private string _originalCode;
        private bool _usedForScoreboard;

        public string Code { get => _code; set => SetProperty(ref _code, value); }

        /// <summary>The code the tag had when editing began, so a renamed tag can be matched to its record times.</summary>
        public string OriginalCode { get => _originalCode; set => SetProperty(ref _originalCode, value); }

        /// <summary>A time standard (qualifying time) rather than a record.</summary>
        public bool IsTimeStandard { get => _isTimeStandard; set => SetProperty(ref _isTimeStandard, value); }

        public bool UsedForScoreboard { get => _usedForScoreboard; set => SetProperty(ref _usedForScoreboard, value); }

        /// <summary>Display order among the meet's tags.</summary>
        public int Order { get => _order; set => SetProperty(ref _order, value); }

        /// <summary>A copy with the same values and no change subscribers.</summary>
        public RecordTag Clone()
        {
            return new RecordTag
            {
                Id = Id,
                Code = Code,
                OriginalCode = OriginalCode,
                IsTimeStandard = IsTimeStandard,
                UsedForScoreboard = UsedForScoreboard,
                Order = Order
            };
        }
    }
}
