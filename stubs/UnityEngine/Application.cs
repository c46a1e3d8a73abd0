// Stand-in for the Unity engine: Application. Quit ends the run that the host side drives.
namespace UnityEngine
{
    public static class Application
    {
        public static bool isPlaying => true;

        public static void Quit()
        {
            Debug.Log("Application.Quit");
            Runtime.quit = true;
        }
    }
}
