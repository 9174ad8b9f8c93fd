using Agents.Main;
using CALRIVAN.Generics;
using UnityEngine;

namespace Start
{
    public class SceneObjects : MonoBehaviour
    {
        public ScreenControl screen;

        public void Place(MainControl main, ScreenControl placed)
        {
            main.development = true;
            main.activeScreen = screen = placed;
        }

        private void Awake()
        {
            GetComponent<MainControl>().LoadConfiguration();
            screen.gameObject.SetActive(true);
        }
    }
}
