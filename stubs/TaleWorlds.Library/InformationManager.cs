// Stand-in for the engine's on-screen message log: each message is printed to the console.
namespace TaleWorlds.Library
{
    public static class InformationManager
    {
        public static void DisplayMessage(InformationMessage message)
        {
            Console.WriteLine(message.Information);
        }

        // An inquiry waits for the player's answer; on a server no player is there to give one.
        public static void ShowInquiry(InquiryData data)
        {
            Console.WriteLine(data.TitleText);
            PendingInquiries.Add(data);
        }

        public static List<InquiryData> PendingInquiries { get; } = new List<InquiryData>();
    }
}
