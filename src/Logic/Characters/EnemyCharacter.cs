/*
 * AbstractCharacter subclass with no members, creatable from its own asset menu entry.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Logic.Characters
{
    [CreateAssetMenu(fileName = "EnemyCharacter", menuName = "Characters/EnemyCharacter")]
    public class EnemyCharacter : AbstractCharacter
    {
    }
}
