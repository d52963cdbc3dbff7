using UnityEngine;

namespace SnakeSence
{
    /// <summary>
    /// 敌人提示: a component on the Z-Prefabs/item/EnemyTips prefab. MainSence makes
    /// kMaxEnemyTips (5) of them and numbers them; nothing in the game reads the number yet.
    /// </summary>
    public class EnemyTips : MonoBehaviour
    {
        // Which of the tips this is, 0..4, set by MainSence.LoadResources.
        public int enemyLocal = 0;
    }
}
