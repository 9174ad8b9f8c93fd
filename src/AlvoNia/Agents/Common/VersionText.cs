/*
 * On each enable, writes the application version plus the first three lowercase letters of the
 * platform name.
 */
using TMPro;
using UnityEngine;

namespace AlvoNia.Agents.Common
{
    public class VersionText : MonoBehaviour
    {

        void OnEnable()
        {
            GetComponent<TMP_Text>().text = Application.version + "-" + Application.platform.ToString().Substring(0, 3).ToLower();
        }
    }
}
