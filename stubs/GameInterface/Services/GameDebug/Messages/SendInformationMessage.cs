// Stand-in for the coop framework's message that shows a line of text to the players.
using Common.Messaging;

namespace GameInterface.Services.GameDebug.Messages
{
    public sealed class SendInformationMessage : IMessage
    {
        public SendInformationMessage(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }
}
