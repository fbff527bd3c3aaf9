// Stand-in for the engine's character base: its name, culture, sex, race and body range.
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.Core
{
    public class BasicCharacterObject : MBObjectBase
    {
        private TextObject _basicName;

        public BasicCharacterObject(string stringId) : base(stringId)
        {
        }

        public TextObject Name
        {
            get => _basicName;
            set => _basicName = value;
        }

        public BasicCultureObject Culture { get; set; }

        public bool IsFemale { get; set; }

        public int Race { get; set; }

        public MBBodyProperty BodyPropertyRange { get; internal set; }
    }
}
