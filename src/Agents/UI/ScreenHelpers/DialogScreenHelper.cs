/*
 * Screen that hosts one dialog at a time. SetDialog destroys the current instance and clones
 * either a given prefab or the positive or negative preset under the child "UI". GetDialog returns
 * it cast to the caller's type. ActivateDialog shows it and runs OnOpen, then OnResume. The
 * expected order is SetDialog, then configuration through the returned object or GetDialog, then
 * ActivateDialog.
 */
using System;
using Agents.UI.Components;
using CALRIVAN.Generics;
using UnityEngine;
using UnityEngine.InputSystem;
using Object = UnityEngine.Object;

namespace Agents.UI.ScreenHelpers
{
    public class DialogScreenHelper : ScreenControl
    {
        public enum DialogType
        {
            Positive = 1,
            Negative = 2
        }

        public DialogControl dialog;
        public DialogControl positiveDialog;
        public DialogControl negativeDialog;

        private void Dismiss(InputAction.CallbackContext obj)
        {
            MainControl.DismissHelperScreen();
        }

        public DialogControl SetDialog(DialogType type)
        {
            switch (type)
            {
                case DialogType.Positive:
                    // Positive and Negative map to their preset dialog prefabs.
                    return SetDialog(positiveDialog);
                case DialogType.Negative:
                    return SetDialog(negativeDialog);
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        public T SetDialog<T>(T newDialog) where T : DialogControl
        {
            // Destroy the previous dialog if any
            if (dialog != null)
            {
                Object.Destroy(dialog.gameObject);
            }

            // Instantiate a new dialog
            newDialog.enabled = false;
            // The prefab's component is disabled around Instantiate, so the clone starts with the
            // component disabled and its OnEnable does not run yet; the prefab is re-enabled right
            // after.
            var newDialogObject = Object.Instantiate(newDialog, transform.Find("UI"));
            newDialog.enabled = true;
            dialog = newDialogObject;

            return newDialogObject;
        }

        /// <summary>
        /// Assumes that ActivateDialog will be
        /// called later.
        /// </summary>
        public T GetDialog<T>() where T : DialogControl
        {
            // Throws InvalidCastException when the current dialog is not a T; with no dialog set
            // it returns null.
            return (T)dialog;
        }

        public void ActivateDialog()
        {
            // The dialog object is activated before OnOpen and OnResume run, so those calls act on
            // a live object.
            dialog.gameObject.SetActive(true);
            dialog.OnOpen();
            dialog.OnResume();
        }
    }
}
