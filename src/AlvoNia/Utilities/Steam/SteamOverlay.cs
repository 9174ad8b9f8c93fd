/*
 * Opens a web page in the Steam overlay when Steam is initialised and in the system browser
 * otherwise, and logs when the overlay opens or closes.
 */
using Steamworks;
using UnityEngine;

namespace AlvoNia.Utilities.Steam
{
    public class SteamOverlay : MonoBehaviour
    {
        protected Callback<GameOverlayActivated_t> m_GameOverlayActivated;

        public void ActivateGameOverlayToWebPage(string URL)
        {
            if (SteamManager.Initialized)
            {
                // Each call replaces the stored registration with a new one for overlay events.
                m_GameOverlayActivated = Callback<GameOverlayActivated_t>.Create(OnGameOverlayActivated);
                SteamFriends.ActivateGameOverlayToWebPage(URL, EActivateGameOverlayToWebPageMode.k_EActivateGameOverlayToWebPageMode_Default);
                return;
            }

            Application.OpenURL(URL);
        }

        private void OnGameOverlayActivated(GameOverlayActivated_t pCallback)
        {
            // A nonzero flag means the overlay opened.
            if (pCallback.m_bActive != 0)
                Debug.Log("Steam Overlay has been activated");
            else
                Debug.Log("Steam Overlay has been closed");
        }
    }
}
