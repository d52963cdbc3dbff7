/*
 * Builds a horizontal strip of shop items that can be centred on any item. The centred item is
 * animated and in full colour, while the rest are grey. LoadResources waits for RootSence to
 * finish loading. CreateItems then clones the scene's ShopItemPrototype once per player item, adds
 * each item's effect prefab and asks ShopPage to fill in that item's info. Centring calls
 * OnSelectEvent, which dims the previous item and lets OnRefreshEvent light the new one and send
 * its index to the ShopPage object.
 */
namespace MainSence
{
    using UnityEngine;
    using System.Collections;
    using System.Collections.Generic;

    public class ItemSelect : BaseSelect
    {
        protected const string kShopItemPrototype = "ShopItemPrototype";

        protected UIGrid m_SelfGrid;

        // Use this for initialization
        void Start()
        {
            StartCoroutine(LoadResources());
        }

        // Update is called once per frame
        void Update()
        {

        }

        protected IEnumerator LoadResources()
        {
            yield return 0;
            while (RootSence.instance.isLoading)
            {
                yield return 0;
            }
            m_SelfGrid = GetComponent<UIGrid>();

            CreateItems();

            UICenterOnChild centerChild = GetComponent<UICenterOnChild>();
            centerChild.onCenter = this.OnSelectEvent;
            // The centring callback is hooked first, so centring on the saved
            // PlayerData.m_SelectItemIndex selects that item.
            centerChild.CenterOn(transform.GetChild(PlayerData.instance.m_SelectItemIndex));
        }

        protected void CreateItems()
        {
            // ShopPage and the prototype are both found by name with GameObject.Find, which only
            // finds active objects, so the prototype must be active when this runs.
            ShopPage shopPage = GameObject.Find("ShopPage").GetComponent<ShopPage>();
            GameObject itemTemplete = GameObject.Find(kShopItemPrototype);
            List<PlayerData.ItemData> lstItemData = PlayerData.instance.itemData;
            for (int i = 0; i < lstItemData.Count; ++i)
            {
                GameObject obj = NGUITools.AddChild(gameObject, itemTemplete);
                if(obj != null)
                {
                    obj.name = "Item"+i;
                    obj.transform.localPosition = new Vector3(1f*i*m_SelfGrid.cellWidth, 0f, 0f);
                    BoxCollider collider = obj.GetComponent<BoxCollider>();
                    if (collider != null)
                    {
                        collider.enabled = true;
                        Vector3 center = collider.center;
                        Vector3 size = collider.size;
                        // End colliders are widened to 1000 and shifted 350 outward, so drags
                        // beyond either end of the strip still land on an item.
                        if (i == 0)
                        {
                            center.x = -350f;
                            size.x = 1000f;
                        }
                        else if (i == lstItemData.Count - 1)
                        {
                            center.x = 350f;
                            size.x = 1000f;
                        }
                        collider.center = center;
                        collider.size = size;
                    }
                    // Effect prefabs are picked by position: item i uses ShopItem + i.
                    UnityEngine.Object item = Common.RezManager.instance.LoadResource("Z-Prefabs/Effect/ShopItem"+i, typeof(GameObject));
                    if (item != null)
                    {
                        GameObject preItem = Object.Instantiate(item) as GameObject;
                        preItem.transform.parent = obj.transform;
                        preItem.transform.localPosition = Vector3.zero;
                        preItem.transform.localScale = new Vector3(100, 100, 100);
                    }

                    TintItem(obj.transform, Color.gray);
                    // ShopPage fills in cell i's info right after the cell is created.
                    shopPage.RefreshInfo(i);
                }
            }
            // The prototype is hidden only after all clones are made, so the clones keep its
            // active state.
            itemTemplete.SetActive(false);
        }

        protected void TintItem(Transform trans, Color color)
        {
            SpriteRenderer[] arrSprites = trans.GetComponentsInChildren<SpriteRenderer>();
            foreach (var sprite in arrSprites)
            {
                sprite.color = color;
            }
        }

        /// <summary>
        /// Dims the previous selection unless the index is still -1, then finds the new index by
        /// the child's "Item" + i name and refreshes.
        /// </summary>
        protected override void OnSelectEvent(GameObject obj)
        {
            if (m_SelectObject != obj)
            {
                if (m_nSelectIndex != -1)
                {
                    m_SelectObject.GetComponentInChildren<Animator>().enabled = false;
                    TintItem(m_SelectObject.transform, Color.gray);
                }

                m_SelectObject = obj;
                for (int i = 0; i < transform.childCount; ++i)
                {
                    if (m_SelectObject.name == transform.GetChild(i).name)
                    {
                        m_nSelectIndex = i;
                        OnRefreshEvent();
                    }
                }
            }
        }

        protected override void OnRefreshEvent()
        {
            m_SelectObject.GetComponentInChildren<Animator>().enabled = true;
            TintItem(m_SelectObject.transform, Color.white);
            // The index goes to the ShopPage object's SelectItem method, and DontRequireReceiver
            // avoids an error if it has none. The s12 sound only plays while the Shop page is
            // current.
            GameObject.Find("ShopPage").SendMessage("SelectItem", m_nSelectIndex, SendMessageOptions.DontRequireReceiver);

            if (RootSence.instance.currentPage == RootSence.PageKey.Shop)
            {
                if (SoundManager.Instance != null)
                {
                    SoundManager.Instance.PlaySound("s12");
                }
            }
        }
    }
}
