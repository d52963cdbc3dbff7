/*
 * Base component for the item system: it declares the item and effect enums, the sound ids, the
 * pooled entry types with their shared lists, and virtual hooks that GameItem overrides. ItemType
 * and EffectType values are used as integers for table rows, array indices and prefab path
 * suffixes, so their order decides which data and prefab each type gets.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ItemSystem
{
    public class ItemBase : MonoBehaviour
    {
        /// <summary>
        /// Where picked-up items are parked, far from play.
        /// </summary>
        protected Vector3 m_DesertPosition = new Vector3(-1000, -1000, -1000);
        /// <summary>
        /// Euler angles given to pooled effects: 90 degrees about X.
        /// </summary>
        protected Vector3 m_EffectVet = new Vector3(90.0f, 0, 0);


        /// <summary>
        /// SetPropsData reads types 0 to 6 in this order; LastAtAll marks none, not an item.
        /// </summary>
        public enum ItemType
        {
            kChest,
            kHp,
            kExp,
            kAbsorb,
            kBoom,
            kIceBoom,
            kCoinBig,
            kShell,
            kAttackSpeed,
            kCoinSmall,
            kEnergy,
            kGold,

            LastAtAll,
        }

        /// <summary>
        /// LastAtAll is the none value that CreateEffect starts from.
        /// </summary>
        protected enum EffectType
        {
            kHpEffect,
            kShell,
            kHpParticle,
            kCoinEffect,
            kGoldEffect,
            kBoomEffect,
            kLightEffect,
            kIceEffect,

            LastAtAll,
        }

        /// <summary>
        /// Sound ids that PlaySound turns into names such as s10 or s76.
        /// </summary>
        protected struct ItemSoundParameter
        {
            public const int kChest = 38;
            public const int kHp = 10;
            public const int kExp = 40;
            public const int kAbsorb = 36;
            public const int kBoom = 37;
            public const int kIceBoom = 6;
            public const int kCoinBig = 76;
            public const int kShell = 45;
            public const int kAttackSpeed = 39;
            public const int kCoinSmall = 81;
            public const int kEnergy = -1;
            public const int kGold = -1;
        }

        /// <summary>
        /// Pool entry paired by index with an item GameObject; activeTime at or below zero marks
        /// the slot free, and a new entry starts at 0 until InstantiateItem fills it.
        /// </summary>
        protected class DropItemType
        {
            protected ItemType m_ItemType;
            protected float m_fActiveTime;
            protected bool m_bAlphaEnabled;
            protected float m_fAlpha;

            public DropItemType()
            {
                m_fActiveTime = 0;
                m_fAlpha = 0;
            }

            public ItemType type
            {
                get { return m_ItemType; }
                set { m_ItemType = value; }
            }
            public float activeTime
            {
                get { return m_fActiveTime; }
                set { m_fActiveTime = value; }
            }
            public bool alphaEnabled
            {
                get { return m_bAlphaEnabled; }
                set { m_bAlphaEnabled = value; }
            }
            public float alpha
            {
                get { return m_fAlpha; }
                set { m_fAlpha = value; }
            }
        }

        /// <summary>
        /// Pool entry paired by index with an effect; m_ActiveTime at or below zero marks it free
        /// for reuse.
        /// </summary>
        protected class DropItemEffect
        {
            public EffectType m_EffectType;
            public float m_ActiveTime;

            public DropItemEffect() { }
        }

        /// <summary>
        /// Index i of each list matches index i of the matching Transform list in GameItem.
        /// </summary>
        protected List<DropItemEffect> _DropItemEffect = new List<DropItemEffect>();
        protected List<DropItemType> _DropItemType = new List<DropItemType>();

        protected virtual void Reset()
        {
        }

        protected virtual void CreateItem(Vector3 _pos)//創造道具
        {

        }

        protected virtual void CreateEffect(ItemType _type)//創造效果
        {
        }

        protected virtual void ActiveEffect(ItemType _type)//啟動效果
        {
        }

        /// <summary>
        /// The base hooks return -1, meaning nothing reusable was found.
        /// </summary>
        protected virtual int CheckItem(ItemType _type)//檢查道具是否存在(尚未被取得)
        {
            return -1;
        }

        protected virtual int CheckEffect(EffectType _type)//檢查特效是否存在
        {
            return -1;
        }

    }
}
