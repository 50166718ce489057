/*
 * Editor real-time multiplayer client that keeps its base class's unsupported behaviour but asks
 * for testing on an iOS or Android device.
 */
namespace EasyMobile.Internal.GameServices
{
    internal class EditorRealTimeMultiplayerClient : UnsupportedRealTimeMultiplayerClient
    {
        protected override string mUnavailableMessage
        {
            get
            {
                return "Please test Real-Time multiplayer functionalities on an iOS or Android device.";
            }
        }
    }
}
