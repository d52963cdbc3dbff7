/*
 * Gathers the assigned SpriteRenderer and any direct children carrying one, then registers itself
 * with MainSence for sorting and unregisters on destroy. Registration waits in a coroutine until
 * MainSence.instance exists, then one more frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace SnakeSence
{
    public class SortSprite : MonoBehaviour
    {
        public SpriteRenderer m_SpriteRenderer;
        protected List<SpriteRenderer> m_Sprites;
        public List<SpriteRenderer> sprites {
            get { return m_Sprites; }
        }

        // Use this for initialization
        void Start()
        {
            // Without a renderer nothing is collected or registered, and sprites stays null.
            if (m_SpriteRenderer == null)  return;
            m_Sprites = new List<SpriteRenderer>();
            m_Sprites.Add(m_SpriteRenderer);
            // Enumerating a Transform yields only direct children, so deeper descendants are not
            // included.
            foreach (Transform child in m_SpriteRenderer.transform) {
                SpriteRenderer spriteChild = child.GetComponent<SpriteRenderer>();
                if (spriteChild != null) {
                    m_Sprites.Add(spriteChild);
                }
            }
            StartCoroutine(Load());
        }

        // Update is called once per frame
        void Update()
        {

        }

        protected IEnumerator Load() {
            while (MainSence.instance == null) {
                yield return 0;
            }
            yield return 0;
            MainSence.instance.AddSortSprite(this);

        }

        void OnDestroy() {
            if (MainSence.instance != null) {
                MainSence.instance.RemoveSortSprite(this);
            }
        }
    }
}
