// Part of the plain stand-in for the Unity engine (see UnityEngine.cs): its scene manager and slider.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        private static string activeName = "";

        public static Scene GetActiveScene() => new Scene { name = activeName };

        public static void LoadScene(string name)
        {
            Engine.Clear();
            activeName = name;
        }
    }
}

namespace UnityEngine.UI
{
    public class Slider : Behaviour
    {
        public float maxValue = 1;
        public float value;
    }
}
