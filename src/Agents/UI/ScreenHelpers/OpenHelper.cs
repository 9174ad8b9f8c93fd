/*
 * Makes the assigned helperScreen the main control's helper screen when Open is called.
 */
using CALRIVAN.Generics;

namespace Agents.UI.ScreenHelpers
{
    public class OpenHelper : Control
    {
        public ScreenControl helperScreen;

        public void Open()
        {
            MainControl.SetHelperScreen(helperScreen);
        }
    }
}
