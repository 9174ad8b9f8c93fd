/*
 * Opens the given URL through Unity's Application.OpenURL.
 */
using CALRIVAN.Generics;
using UnityEngine;

namespace Agents.UI.ScreenHelpers
{
    public class OpenURL : Control
    {
        public void Open(string url)
        {
            Application.OpenURL(url);
        }
    }
}
