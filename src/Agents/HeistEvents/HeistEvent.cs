/*
 * Base screen for heist events that passes node outcomes to MainControl: FinalizeNode finishes the
 * active node and FailNode fails it. DevIncreaseAlertness raises the current scope's alertness by
 * one. The non-generic subclass fixes the base Model and View types.
 */
using Agents.Main;
using CALRIVAN.Generics;
using Agents.Common.Cards.CardInstance;
using Agents.UI.Components;
using UnityEngine;

namespace Agents.HeistEvents
{
    public class HeistEventScreenControl<TModel, TView> : ScreenControl<TModel, TView> where TModel : Model where TView : View
    {
        public void FinalizeNode()
        {
            MainControl.FinishActiveNode();
        }

        public void FailNode()
        {
            MainControl.FailActiveNode();
        }

        public void DevIncreaseAlertness()
        {
            MainControl.CurrentProgressScope().IncreaseAlertness(1);
        }
    }

    public class HeistEventScreenControl : HeistEventScreenControl<Model, View>
    {
    }
}
