// Stand-in for the engine's question to the player, with the action for each answer.
namespace TaleWorlds.Library
{
    public class InquiryData
    {
        public InquiryData(string titleText, string text, Action affirmativeAction, Action negativeAction)
        {
            TitleText = titleText;
            Text = text;
            AffirmativeAction = affirmativeAction;
            NegativeAction = negativeAction;
        }

        public string TitleText { get; }

        public string Text { get; }

        public Action AffirmativeAction { get; }

        public Action NegativeAction { get; }
    }
}
