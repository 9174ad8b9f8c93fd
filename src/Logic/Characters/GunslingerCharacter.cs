/*
 * AbstractCharacter subclass with no members, giving a separate asset type and menu entry.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Logic.Characters
{
    [CreateAssetMenu(fileName = "GunslingerCharacter", menuName = "Characters/GunslingerCharacter")]
    public class GunslingerCharacter : AbstractCharacter
    {
    }
}
