/*
 * Tracks which child of this object is selected and shows it. The previously selected object gets
 * its Animators disabled and sprites tinted gray, while the new one gets its Animators enabled and
 * sprites set to white. The index is found by name among this object's direct children, and
 * subclasses react through OnRefreshEvent.
 */
using UnityEngine;

namespace MainSence//主場景
{
    public class BaseSelect : MonoBehaviour//用於交換待機遊戲物件副本(可使用箭頭按鈕)
    {
        protected Color _blackColor = Color.black;
        protected int m_nSelectIndex;
        protected GameObject m_SelectObject;

        /// <summary>
        /// Unity creates MonoBehaviours itself; this only sets the index to -1 until something is
        /// selected.
        /// </summary>
        public BaseSelect()
        {
            m_nSelectIndex = -1;
        }

        /// <summary>
        /// Selecting the object that is already selected does nothing. If obj's name matches no
        /// child, the index keeps its old value and OnRefreshEvent is not called. If several
        /// children share the name, each match calls OnRefreshEvent and the last match's index
        /// stays.
        /// </summary>
        protected virtual void OnSelectEvent(GameObject obj)//呼叫SelectObject.cs中的OnSelectEvent()方法
        {
            if (m_SelectObject != obj)
            {
                if (m_SelectObject != null)
                {
                    Animator[] anims = m_SelectObject.GetComponentsInChildren<Animator>();
                    foreach (Animator each in anims)
                    {
                        each.enabled = false;
                    }
                    SpriteRenderer[] renders = m_SelectObject.GetComponentsInChildren<SpriteRenderer>();
                    foreach (SpriteRenderer each in renders)
                    {
                        each.color = Color.gray;
                    }
                }
                m_SelectObject = obj;
                Animator[] anim = m_SelectObject.GetComponentsInChildren<Animator>();
                foreach (Animator each in anim)
                {
                    each.enabled = true;
                }
                SpriteRenderer[] render = m_SelectObject.GetComponentsInChildren<SpriteRenderer>();
                foreach (SpriteRenderer each in render)
                {
                    each.color = Color.white;
                }
                
                for (int i = 0; i < transform.childCount; ++i)//獲取當前選中物件的索引
                {
                    if (m_SelectObject.name == transform.GetChild(i).name)
                    {
                        m_nSelectIndex = i;
                        OnRefreshEvent();
                    }
                }
            }
        }

        /// <summary>
        /// Hook run after m_nSelectIndex has been set to the new selection.
        /// </summary>
        protected virtual void OnRefreshEvent()
        {
        }

        public int selectIndex//獲取選中物件的索引(外部)
        {
            get { return m_nSelectIndex; }
        }

        public GameObject selectObject//獲取選中物件(外部)
        {
            get { return m_SelectObject; }
        }
    }
}
