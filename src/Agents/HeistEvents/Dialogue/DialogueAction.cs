/*
 * Unity component with no fields or behaviour of its own.
 */
using UnityEngine;

namespace Agents.HeistEvents.Dialogue
{
  public class DialogueAction : MonoBehaviour
  {
  }
}
