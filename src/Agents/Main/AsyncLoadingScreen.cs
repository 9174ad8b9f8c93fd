/*
 * Loading-screen control that, on Awake, shows one randomly chosen tip translated by id.
 */
using Animation;
using CALRIVAN.Generics;
using UnityEngine;
using UnityEngine.AddressableAssets;
using TMPro;

namespace Agents.Main
{
    public class LoadingScreenControl : ScreenControl
    {
        public TMP_Text tipText;
        public string[] tipIds;

        public override void Awake()
        {
            base.Awake();
            // Random.Range with int bounds excludes the upper one, so any index from 0 to Length-1
            // can be picked. tipIds must not be empty.
            var tipId = tipIds[Random.Range(0, tipIds.Length)];
            tipText.text = CALRIVAN.I18n.translation.ById(tipId);
        }

    }
}
