/*
 * Forwards the splash screen's finished signal to the main control.
 */
using CALRIVAN.Generics;
using UnityEngine;

namespace Agents.Main
{
    public class SplashScreenControl : Control
    {
        public void OnSplashScreenFinished()
        {
            MainControl.OnSplashScreenFinished();
        }
    }
}
