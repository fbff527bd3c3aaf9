// Stand-in for the engine's character code, what a character thumbnail is drawn from; the stand-in
// renderer draws every thumbnail alike, so it carries nothing.
namespace TaleWorlds.Core
{
    public sealed class CharacterCode
    {
        public static CharacterCode CreateFrom(BasicCharacterObject character) => new CharacterCode();
    }
}
