/*
 * Base model component; its Init is called from the owning control's Init.
 */
using UnityEngine;

namespace CALRIVAN.Generics
{
  public class Model : MonoBehaviour
  {
    public virtual void Init()
    {
    }
  }
}
