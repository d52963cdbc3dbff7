/*
 * Builds a horizontal strip of heroes from the player's hunter list that can be centred on any
 * hero. The centred hero is shown in colour and animated, while the rest stay grey and still.
 * Start runs LoadResources, which waits for RootSence to finish loading, creates one cell per
 * hunter with its avatar, aura and lock overlay, then hooks UICenterOnChild and centres on the
 * saved hero. OnSelectEvent greys the previous hero, finds the new index from the child's name and
 * calls OnRefreshEvent. OnRefreshEvent styles the hero by its lock state and tells the
 * CharacterPage object which hero is selected. Throughout, child i of this object is taken to
 * match hunterData[i].
 */
namespace MainSence
{
    using UnityEngine;
    using System.Collections;
    using System.Collections.Generic;

    public class HeroSelect : BaseSelect
    {
        /// <summary>
        /// Resource path of the prefab cloned for each hero cell.
        /// </summary>
        protected const string kHeroItem = "Z-Prefabs/gui/HeroItem";
        /// <summary>
        /// Lock overlay cloned into every hero cell and named "Lock", so that OnRestore and
        /// OnUnlockHero can find it.
        /// </summary>
        public GameObject m_CharacterLock;

        protected UIGrid m_SelfGrid;
        /// <summary>
        /// Hero cell prefab; LoadResources loads it before CreateHeros clones it.
        /// </summary>
        protected UnityEngine.Object m_GridItem;

#region MonoBehaviour Methods
	    // Use this for initialization
	    void Start ()
        {
            StartCoroutine(LoadResources());
	    }
	
	    // Update is called once per frame
	    void Update ()
        {
	
	    }
#endregion

#region PUBLIC ACCESSOR
        /// <summary>
        /// Re-applies the lock overlays and the selected hero's tint from the current hunter data,
        /// matching child i to hunterData[i]. A block value of 0 means the hero is unlocked.
        /// </summary>
        public void OnRestore()
        {
            List<PlayerData.HunterData> lstHunterData = PlayerData.instance.hunterData;
            for (int i = 0; i < transform.childCount; ++i)
            {
                Transform item = transform.GetChild(i);
                Transform trLock = item.FindChild("Lock");
                if (trLock != null)
                {
                    if (lstHunterData[i].block != 0)
                    {
                        trLock.GetComponent<UIPanel>().alpha = 1f;
                    }
                    else
                    {
                        trLock.GetComponent<UIPanel>().alpha = 0.0f;
                    }
                }

                // Only the selected hero is restyled; the others are left as they are.
                if (m_nSelectIndex == i)
                {
                    if (lstHunterData[i].block == 0)
                    {
                        m_SelectObject.GetComponentInChildren<SpriteRenderer>().color = Color.white;
                        ActiveAnimator(m_SelectObject, true);
                    }
                    else
                    {
                        m_SelectObject.GetComponentInChildren<SpriteRenderer>().color = Color.gray;
                        ActiveAnimator(m_SelectObject, false);
                    }
                }
            }
        }
#endregion

#region PROTECTED ACCESSOR
        protected IEnumerator LoadResources()
        {
            yield return 0;
            while (RootSence.instance.isLoading)
            {
                yield return 0;
            }
            // The grid and prefab are fetched only after loading ends, because CreateHeros needs
            // both.
            m_SelfGrid = GetComponent<UIGrid>();

            m_GridItem = Common.RezManager.instance.LoadResource(kHeroItem, typeof(GameObject));
            CreateHeros();

            UICenterOnChild centerChild = GetComponent<UICenterOnChild>();
            // onCenter is set before CenterOn, so centring on the saved PlayerData.m_SelectIndex
            // selects that hero through OnSelectEvent.
            centerChild.onCenter = this.OnSelectEvent;
            centerChild.CenterOn(transform.GetChild(PlayerData.instance.m_SelectIndex));
        }

        protected void CreateHeros()
        {
            List<PlayerData.HunterData> lstHunterData = PlayerData.instance.hunterData;
            for (int i = 0; i < lstHunterData.Count; ++i)
            {
                GameObject obj = NGUITools.AddChild(gameObject, (GameObject)m_GridItem);
                if(obj != null)
                {
                    obj.name = "Hero"+i;
                    // Cells are laid out left to right, one cellWidth apart, in hunter order.
                    obj.transform.localPosition = new Vector3(1f*i*m_SelfGrid.cellWidth, 0f, 0f);
                    BoxCollider collider = obj.GetComponent<BoxCollider>();
                    if (collider != null)
                    {
                        collider.enabled = true;
                        Vector3 center = collider.center;
                        Vector3 size = collider.size;
                        // The first cell's collider is widened to 1000 and shifted left, and the
                        // last cell's is widened and shifted right, so drags and taps beyond
                        // either end of the strip still hit a cell. With a single hero, only the
                        // first-cell branch runs.
                        if (i == 0)
                        {
                            center.x = -410f;
                            size.x = 1000f;
                        }
                        else if (i == lstHunterData.Count - 1)
                        {
                            center.x = 410f;
                            size.x = 1000f;
                        }
                        collider.center = center;
                        collider.size = size;
                    }

                    PlayerData.HunterData hunterData = PlayerData.instance.hunterData[i];
                    int characterId = hunterData.identity;
                    // The hunter's identity picks its attribute row: the kPrefab entry names the
                    // Debut avatar prefab, and the kBuffColor entry picks the aura prefab.
                    int[] arrHunter = Common.Globe.g_AvatarAttributes[characterId];

                    //角色
                    UnityEngine.Object hunter = Common.RezManager.instance.LoadResource("Z-Prefabs/avatar/Debut/Debut" + arrHunter[SnakeSence.PlayerAvatar.Parameter.kPrefab], typeof(GameObject));
                    if (hunter != null)
                    {
                        GameObject preHunter = Object.Instantiate(hunter) as GameObject;
                        preHunter.transform.parent = obj.transform;
                        preHunter.transform.localPosition = Vector3.zero;
                        // Avatars are scaled by 100 and start grey with animation off; only
                        // OnRefreshEvent and OnRestore light up the selected one.
                        preHunter.transform.localScale = new Vector3(100, 100, 100);
                        preHunter.GetComponentInChildren<Animator>().enabled = false;
                        preHunter.GetComponentInChildren<SpriteRenderer>().color = Color.gray;

                        // kBuffColor is one-based, so a value of 1 picks the first aura prefab
                        // file.
                        string auraFile = SnakeSence.Context.s_PlayerAuraPrefabFile[arrHunter[SnakeSence.PlayerAvatar.Parameter.kBuffColor] - 1];
                        UnityEngine.Object aura = Common.RezManager.instance.LoadResource(auraFile, typeof(GameObject));
                        if (aura != null)
                        {
                            GameObject preAura = Object.Instantiate(aura) as GameObject;
                            preAura.name = "aura";
                            preAura.transform.parent = preHunter.transform;
                            preAura.transform.localPosition = Vector3.zero;
                            preAura.transform.localScale = Vector3.one;

                            // Every transform under this strip, not only the new aura, is moved to
                            // the UI layer, and this step only runs when an aura prefab has
                            // loaded.
                            Transform[] arrTrans = GetComponentsInChildren<Transform>();
                            foreach (Transform item in arrTrans)
                            {
                                item.gameObject.layer = LayerMask.NameToLayer("UI");
                            }
                        }
                        ActiveAnimator(preHunter, false);
                    }

                    if(m_CharacterLock != null)
                    {
                        GameObject preLock = Object.Instantiate(m_CharacterLock) as GameObject;
                        preLock.name = "Lock";
                        preLock.transform.parent = obj.transform;
                        preLock.transform.localPosition = Vector3.zero;
                        preLock.transform.localScale = Vector3.one;
                        // Locked heroes get a fully opaque overlay; unlocked heroes keep the
                        // overlay prefab's own alpha.
                        if (PlayerData.instance.hunterData[i].block != 0)
                        {
                            preLock.GetComponent<UIPanel>().alpha = 1f;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Enables or disables the first Animator under obj, then activates or deactivates each
        /// direct child of that animator's object that has its own Animator.
        /// </summary>
        protected void ActiveAnimator(GameObject obj, bool bActive)
        {
            Animator animator = obj.GetComponentInChildren<Animator>();
            if (animator != null)
            {
                animator.enabled = bActive;
                // This lookup starts on the animator's own object, so it returns that same
                // animator.
                animator = animator.gameObject.GetComponentInChildren<Animator>();
                for (int i = 0; i < animator.transform.childCount; ++i)
                {
                    if (animator.transform.GetChild(i).GetComponent<Animator>() != null)
                    {
                        animator.transform.GetChild(i).gameObject.SetActive(bActive);
                    }
                }
            }
        }

        protected void PlayEffect()
        {
            RootSence.instance.PlayUpgradeEffect(m_SelectObject.transform);
        }

        /// <summary>
        /// Centring callback. It ignores the object that is already selected; otherwise it dims the
        /// previous selection if one exists (an index of -1 means none yet) and takes the new
        /// object's position among the children as the index.
        /// </summary>
        protected override void OnSelectEvent(GameObject obj)
        {
            if (m_SelectObject != obj)
            {
                if (m_nSelectIndex != -1)
                {
                    m_SelectObject.GetComponentInChildren<SpriteRenderer>().color = Color.gray;
                    ActiveAnimator(m_SelectObject, false);
                }

                m_SelectObject = obj;
                for (int i = 0; i < transform.childCount; ++i)
                {
                    // Matching is by child name, which CreateHeros makes unique as "Hero" + i.
                    if (m_SelectObject.name == transform.GetChild(i).name)
                    {
                        m_nSelectIndex = i;
                        OnRefreshEvent();
                    }
                }
            }
        }

        /// <summary>
        /// Plays the upgrade effect on the selected hero, restyles it from its data and hides its
        /// lock. The hunter's block value must already be 0 for OnRefreshEvent to show the hero in
        /// colour.
        /// </summary>
        protected void OnUnlockHero()
        {
            PlayEffect();
            OnRefreshEvent();
            
            Transform trLock = m_SelectObject.transform.FindChild("Lock");
            trLock.GetComponent<UIPanel>().alpha = 0.0f;
            
            if (SoundManager.Instance != null)
            {
                SoundManager.Instance.PlaySound("s64");
            }
        }

        protected override void OnRefreshEvent()
        {
            PlayerData.HunterData hunterData = PlayerData.instance.hunterData[m_nSelectIndex];
            if (hunterData.block == 0)
            {
                m_SelectObject.GetComponentInChildren<SpriteRenderer>().color = Color.white;
                ActiveAnimator(m_SelectObject, true);
            }
            else
            {
                m_SelectObject.GetComponentInChildren<SpriteRenderer>().color = Color.gray;
                ActiveAnimator(m_SelectObject, false);
            }

            // The selected index is sent by name to the CharacterPage object; with
            // DontRequireReceiver, no error is raised if that object has no SelectCharacter
            // method.
            GameObject.Find("CharacterPage").SendMessage("SelectCharacter", m_nSelectIndex, SendMessageOptions.DontRequireReceiver);

            // The selection sound only plays while the Character page is current.
            if (RootSence.instance.currentPage == RootSence.PageKey.Character)
            {
                if (SoundManager.Instance != null)
                {
                    SoundManager.Instance.PlaySound("s24");
                }
            }
        }

#endregion
    }
}
