using LanviTia.Gen7.Swimming.Common.Enums;
using LanviTia.WpfHelpers.BaseClasses;

namespace LanviTia.Gen7.Swimming.WpfCommon.ViewModels
{
    /// <summary>A dialog choosing how athlete names appear on the scoreboard: name order and letter case.</summary>
    public class NameFormattingViewModel : ConfirmationViewModelBase
    {
        private NameCasing _nameCasing = NameCasing.Standard;
        private NameFormat _nameFormat = NameFormat.LastNameFirstName;

        public NameFormattingViewModel()
        {
            Title = "Name Formatting";
            CanEscape = true;
        }

        /// <summary>The choices offered (every value but None, which means "not chosen").</summary>
        public IReadOnlyList<NameFormat> NameFormats { get; } = Enum.GetValues<NameFormat>().Where(f => f != NameFormat.None).ToList();

        public IReadOnlyList<NameCasing> NameCasings { get; } = Enum.GetValues<NameCasing>().Where(c => c != NameCasing.None).ToList();

        public NameFormat NameFormat
        {
            get => _nameFormat;
            set => SetProperty(ref _nameFormat, value);
        }

        public NameCasing NameCasing
        {
            get => _nameCasing;
            set => SetProperty(ref _nameCasing, value);
        }
    }
}
