// Stand-in for the engine's localizable text: the text as it was given.
namespace TaleWorlds.Localization
{
    public class TextObject
    {
        private readonly string _value;

        public TextObject(string value = "")
        {
            _value = value;
        }

        public override string ToString() => _value;
    }
}
