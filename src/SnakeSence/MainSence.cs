/*
 * Drives one play session as a singleton scene controller. A coroutine loads game data and prefabs
 * and spawns the stage space prefab. After that, each frame ticks the client shell, moves the
 * camera after the player and re-sorts sprite draw order. ChunkSpace waits for the loading flag to
 * clear and reports back through OnPostLoadSpace, which is what lets Update run. The scene mask
 * drives a reload path that destroys entities and rebuilds the space. Static GetSenceObject and
 * DestroySenceObject pool effect, bullet and die objects by integer key, capping hit and die
 * effects per ten-frame window.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Common;

namespace SnakeSence
{
    //场景类
    public class MainSence : MonoBehaviour
    {
        protected const string kSenceMask = "SenceMask";
        /// <summary>
        /// Update resets the hit and die effect count once every this many frames that get past its
        /// early returns.
        /// </summary>
        protected const int kEffectFrequency = 10;
        /// <summary>
        /// Between resets, GetSenceObject hands out at most this many hit and die effects; further
        /// requests for them return null.
        /// </summary>
        protected const int kMaxNumEffect = 25;
        protected const int kMaxEnemyTips = 5;

        public AchievementTips m_AchievementTips;
        public Transform m_Objects;
        public Transform m_AvataMap;
        public Transform m_DropObjects;
        public Transform m_EffectObjects;
        public Transform m_BulletObjects;
        public Transform m_InvalidObjects;

        [Header("Canvas")]
        public PauseCanvas m_PauseCanvas;
        public DebutCanvas m_DebutCanvas;
        public LoserCanvas m_LoserCanvas;
        public TutorialCanvas m_TutorialCanvas;
        public SenceMask m_SenceMask;

        [Header("Camera")]
        public Camera m_TerrainCamera;
        public Camera m_MainCamera;
        public Camera m_EffectCamera;

        public float m_CameraDistance = 7f;
        public float m_CameraSpeed = 1.2f;
        public float m_DebuffTime = 3f;
        public float[] m_DebuffEffect = new float[5];
        public float m_ShowHitPoints = 1.2f;
        public float m_LeisureTime = 4f;
        public float m_ProtectionTime = 3f;
        public float m_ComboTime = 3f;

        /// <summary>
        /// Starts true so Update and any waiting ChunkSpace hold off until LoadResources finishes;
        /// OnOpenMask sets it again for a reload.
        /// </summary>
        protected bool m_bLoading = true;
        protected int m_nMark = 0;
        protected int m_nSpaceIdentity;
        protected int m_nEffectFrequency = 0;
        /// <summary>
        /// Call counter for SortSprites, which skips every third call.
        /// </summary>
        protected int m_nSortCount = 0;
        protected int m_nNumEffect = 0;

        protected IClientShell m_ClientShell = null;
        protected SenceData m_SenceData = null;
        protected ChunkSpace m_ChunkSpace = null;
        protected SnakeCanvas m_SnakeCanvas = null;
        /// <summary>
        /// Shake spring whose position becomes the camera offset while its run flag is set.
        /// </summary>
        protected SpringVarTrack m_SpringVarTrack = new SpringVarTrack(Vector3.zero, Vector3.zero, 0f, 0f);
        protected List<GameObject> m_EnemyTips = new List<GameObject>();
        protected List<SortSprite> m_SortSprites = new List<SortSprite>();
        /// <summary>
        /// Pools of inactive reusable objects keyed by mark plus prefab index; DestroySenceObject
        /// fills them and GetSenceObject drains them.
        /// </summary>
        protected Dictionary<int, List<GameObject>> m_ObjectList = new Dictionary<int, List<GameObject>>();

        protected static MainSence s_Instance = null;
        public static MainSence instance
        {
            get { return s_Instance; }
        }

        private void Awake()
        {
        }

        // Use this for initialization
        private void Start()
        {
            // The singleton is set in Start, so anything reading instance earlier sees null;
            // ChunkSpace polls until it is set.
            MainSence.s_Instance = this;
            m_SnakeCanvas = this.GetComponent<SnakeCanvas>();
            StartCoroutine(this.LoadResources());
        }

        // Update is called once per frame
        private void Update()
        {
            // Nothing runs until loading ends and a space has reported in, nor while the scene
            // mask is animating.
            if (m_bLoading || m_ChunkSpace == null)
            {
                return;
            }
            if (m_SenceMask && m_SenceMask.isRunning)
            {
                return;
            }

            // With the post-increment, the reset happens on counts 0, 10, 20 and so on.
            if (m_nEffectFrequency++ % kEffectFrequency == 0)
            {
                m_nNumEffect = 0;
            }

            // Game logic gets a delta clamped to 0.025 seconds, so a 0.04 s hitch advances the
            // shell by only 0.025; the camera still follows the raw delta.
            float fTimeDelta = (Time.deltaTime >= 0.025f) ? 0.025f : Time.deltaTime;
            if (m_ClientShell != null)
                m_ClientShell.Tick(fTimeDelta);

            this.UpdateCameraPosition(Time.deltaTime);
            this.SortSprites();

            if (Input.GetKeyDown(KeyCode.Escape))
            {
                this.OnKeyCodeBack();
            }
        }

        private void OnApplicationPause()
        {
            // Shows the pause canvas whenever Unity reports an application pause change;
            // ShowPauseCanvas only opens it while the shell is running.
            this.ShowPauseCanvas();
        }

        private void OnApplicationFocus()
        {
        }

        private void OnDestroy()
        {
            // Pooled lists are emptied without destroying their objects, then the dictionary is
            // dropped and instance reset to null as this scene goes away.
            if (m_ObjectList != null)
            {
                foreach (KeyValuePair<int, List<GameObject>> KeyObjectPair in m_ObjectList)
                {
                    KeyObjectPair.Value.Clear();
                }
                m_ObjectList.Clear();
                m_ObjectList = null;
            }

            MainSence.s_Instance = null;
            Context.Destroy();
            Resources.UnloadUnusedAssets();
        }

        public void Save()
        {
            PlayerData playerData = PlayerData.instance;
            // Adds this session's guard kills to the selected hunter's running total before
            // writing the player data.
            playerData.hunterData[playerData.m_SelectIndex].killed += m_SenceData.killGuards;
            playerData.SaveData();
        }

        public void CreateSpace()
        {
            this.DestroySpace();
            
            // Stages count from 1 and wrap around the identity table: with four entries, stages 1
            // and 5 both use entry 0.
            m_nSpaceIdentity = Context.s_SpaceIdentity[(m_ClientShell.currentStage - 1) % Context.s_SpaceIdentity.Length];
            string szSpaceName = "Z-Prefabs/space/space" + m_nSpaceIdentity.ToString();
            Object prefab = RezManager.instance.LoadResource(szSpaceName, typeof(GameObject));
            // m_ChunkSpace stays null here; it is set later when a ChunkSpace in the new space
            // reports through OnPostLoadSpace, so Update idles until then.
            GameObject goSpace = GameObject.Instantiate(prefab) as GameObject;
            goSpace.transform.parent = this.m_Objects;
        }

        public void DestroySpace()
        {
            if (m_ChunkSpace != null)
            {
                GameObject.Destroy(m_ChunkSpace.gameObject);
                m_ChunkSpace = null;
            }
        }

        public void PickupCoin(int nCoin)
        {
            if (m_ChunkSpace != null)
            {
                // The coin popup appears at the center of the grid cell under the player, nudged
                // 0.8 units along z, and shows the session's accumulated coin total.
                ChunkTerrain.Grid grid = m_ChunkSpace.m_TerrainChunk.GetGrid(m_ClientShell.player.transform);
                Vector3 vPosition = grid.position + new Vector3(0f, 0f, 0.8f);

                m_SenceData.dropCoins += nCoin;
                m_SnakeCanvas.ShowCoin(vPosition, m_ComboTime, m_SenceData.dropCoins);
            }
        }

        public void AddSortSprite(SortSprite sprite)
        {
            if (sprite != null)
            {
                m_SortSprites.Add(sprite);
            }
        }

        public void RemoveSortSprite(SortSprite sprite)
        {
            if (sprite != null)
            {
                m_SortSprites.Remove(sprite);
            }
        }

        //摄像机抖动
        public void PlayShakeCamera(Vector3 vDirection, float fCycles, float fTotalTime)
        {
            if (m_SpringVarTrack != null)
            {
                // The spring starts from a zero offset with the given direction, cycle count and
                // duration; UpdateCameraPosition samples it each frame while it runs.
                m_SpringVarTrack.Run(Vector3.zero, vDirection, fCycles, fTotalTime);
            }
        }

        public void StopShakeCamera()
        {
            if (m_SpringVarTrack != null)
            {
                // Only the run flag is cleared, so the next camera update drops the shake offset
                // at once.
                m_SpringVarTrack.run = false;
            }
        }

        public bool isLoading
        {
            get { return m_bLoading; }
        }

        public int spaceIdentity
        {
            get { return m_nSpaceIdentity; }
        }

        public IClientShell clientShell
        {
            get { return m_ClientShell; }
        }

        public SenceData senceData
        {
            get { return this.m_SenceData; }
        }

        public ChunkSpace space
        {
            get { return this.m_ChunkSpace; }
        }

        public SnakeCanvas snakeCanvas
        {
            get { return this.m_SnakeCanvas; }
        }

        public void ShowPauseCanvas()
        {
            if (m_ClientShell.state == IClientShell.State.Running && m_PauseCanvas != null)
            {
                m_PauseCanvas.Show();
            }
        }
        public void ShowEnemyTips()
        {
            if (this.m_EnemyTips != null)
            {
                for (int i = 0; i < this.m_EnemyTips.Count; ++i)
                {
                    if (this.m_EnemyTips[i] != null)
                        this.m_EnemyTips[i].gameObject.SetActive(true);
                }
            }
        }
        public void HideEnemyTips()
        {
            if (this.m_EnemyTips != null)
            {
                for (int i = 0; i < this.m_EnemyTips.Count; ++i)
                {
                    if (this.m_EnemyTips[i] != null)
                        this.m_EnemyTips[i].gameObject.SetActive(false);
                }
            }
        }
        public void AddAchievementTips(int nIdentity)
        {
            if (m_AchievementTips != null)
            {
                m_AchievementTips.AddNewAchievement(nIdentity);
            }
        }

        public void DoOpenMask()
        {
            m_SenceMask.OpenMask();
        }

        public void DoCloseMask()
        {
            m_SenceMask.CloseMask();
        }

        public void OnPostLoadSpace(ChunkSpace space)
        {
            // A repeat report from the current space is ignored; a new one switches the shell to
            // its loading state and becomes the active space.
            if (m_ChunkSpace == space)
            {
                return;
            }

            m_ClientShell.state = IClientShell.State.Loading;
            m_ChunkSpace = space;
        }

        protected IEnumerator LoadResources()
        {
            // Scene data and the client shell must exist before CreateSpace, which reads the
            // shell's current stage.
            this.m_SenceData = new SenceData();
            this.m_SenceData.Init();
            this.m_ClientShell = IClientShell.Create();
            this.m_ClientShell.Initial();
            
            this.CreateSpace();

            Context.LoadRescoures();
            
            // The three data files load in order, each waiting for its download before its bytes
            // are parsed into Context; a failed download is not parsed, and each is released once
            // read.
            WWW www = new WWW(Globe.kAssetsURL + "CheckpointData.dat");
            yield return www;
            if (string.IsNullOrEmpty(www.error)) Globe.LoadData(www.bytes, ref Context.g_CheckpointData);
            www.Dispose();
            
            www = new WWW(Globe.kAssetsURL + "MonsterAttributes.dat");
            yield return www;
            if (string.IsNullOrEmpty(www.error)) Globe.LoadData(www.bytes, ref Context.g_MonsterAttributes);
            www.Dispose();

            www = new WWW(Globe.kAssetsURL + "SnakeAvatarSkills.dat");
            yield return www;
            if (string.IsNullOrEmpty(www.error)) Globe.LoadData(www.bytes, ref Context.g_AvatarSkills);
            www.Dispose();

            yield return 0;
            // Five tip objects are built up front under m_Objects at the local origin, each told
            // its slot index; ShowEnemyTips and HideEnemyTips later toggle them together.
            Object objEnemyTipPrefab = RezManager.instance.LoadResource("Z-Prefabs/item/EnemyTips", typeof(GameObject));
            if (objEnemyTipPrefab != null)
            {
                for (int i = 0; i < kMaxEnemyTips; ++i)
                {
                    GameObject objTip = GameObject.Instantiate(objEnemyTipPrefab) as GameObject;
                    if (objTip == null)
                        continue;
                    objTip.transform.parent = this.m_Objects;
                    objTip.transform.localPosition = Vector3.zero;
                    EnemyTips enemyTips = objTip.GetComponent<EnemyTips>();
                    if (enemyTips != null)
                    {
                        enemyTips.enemyLocal = i;
                    }
                    m_EnemyTips.Add(objTip);
                }
            }

            // 屏幕适配
            yield return 0;
            // Camera size blends linearly from 4.5 at 4:3 to 3.5 at 16:9 and clamps outside that
            // range; a 16:10 screen gives t = (1.6 - 1.333) / (1.778 - 1.333) = 0.6 and size 3.9.
            float fRatio = (float)Screen.width / Screen.height;
            float fRatioST = 4f / 3f;
            float fRatioED = 16f / 9f;
            float fT = (fRatio - fRatioST) / (fRatioED - fRatioST);
            if (fT < 0)
                fT = 0f;
            else if (fT > 1f)
                fT = 1f;
            float fBaseOrthographicSize = 4.5f;
            float fFix = -1f;
            float fOrthographicSize = fBaseOrthographicSize + fFix * fT;

            // All three cameras get the same size so terrain, objects and effects keep one scale.
            m_TerrainCamera.orthographicSize = fOrthographicSize;
            m_MainCamera.orthographicSize = fOrthographicSize;
            m_EffectCamera.orthographicSize = fOrthographicSize;

            if (m_AchievementTips != null)
            {
                m_AchievementTips.isRunning = true;
            }
            PlayerData playerData = PlayerData.instance;
            // Checks the pay-buff achievement against the player's stored count, passing
            // AddAchievementTips as the callback.
            playerData.CheckAchievement(Globe.AchievementType.kPayBuff, playerData.numPayBuff, AddAchievementTips, false);

            // Clearing the flag last is what releases ChunkSpace.LoadResources and lets Update
            // begin.
            m_bLoading = false;
        }
        /// <summary>
        /// Reload counterpart of LoadResources, started from OnOpenMask: rebuilds the space, waits
        /// one frame, then clears the loading flag.
        /// </summary>
        protected IEnumerator LoadSpace()
        {
            CreateSpace();
            yield return 0;

            m_bLoading = false;
        }

        protected void UpdateCameraPosition(float fTime)
        {
            if (m_ClientShell == null || m_ClientShell.player == null)
            {
                return;
            }

            Vector3 vOffset = Vector3.zero;
            if (m_SpringVarTrack != null && m_SpringVarTrack.run)
            {
                m_SpringVarTrack.Calculate(fTime);
                vOffset = m_SpringVarTrack.position;
            }

            // Holds this object m_CameraDistance units above the player along world up, plus any
            // shake offset.
            this.transform.position = m_ClientShell.player.transform.position + vOffset + m_CameraDistance * Vector3.up;
        }

        /// <summary>
        /// Orders by z, then by x; equal positions compare as equal.
        /// </summary>
        public class SortSpriteComparer : IComparer<SortSprite>
        {
            public int Compare(SortSprite left, SortSprite right)
            {
                if (left.transform.position.z > right.transform.position.z)
                {
                    return 1;
                }
                if (left.transform.position.z < right.transform.position.z)
                {
                    return -1;
                }
                if (left.transform.position.x > right.transform.position.x)
                {
                    return 1;
                }
                return left.transform.position.x < right.transform.position.x ? -1 : 0;
            }
        }

        /// <summary>
        /// Sorts on two of every three calls: counts 1 and 2 sort, counts 0 and 3 skip.
        /// </summary>
        protected void SortSprites()
        {
            if (m_nSortCount++ % 3 != 0)
            {
                int nCount = 1;
                // After sorting ascending by z then x, the loop walks from the largest z down and
                // hands increasing sortingOrder to every renderer of each sprite, so smaller z
                // draws on top; e.g. A at z 1 with two renderers and B at z 3 with one gives B
                // order 1 and A orders 2 and 3.
                m_SortSprites.Sort(new SortSpriteComparer());
                for (int i = m_SortSprites.Count - 1; i >= 0; --i)
                {
                    for (int j = 0; j < m_SortSprites[i].sprites.Count; ++j)
                    {
                        m_SortSprites[i].sprites[j].sortingOrder = nCount++;
                    }
                }
            }
        }

        protected void OnOpenMask()
        {
            // Sets loading so Update stops, resets the canvas, destroys the shell's entities, then
            // rebuilds the space through LoadSpace.
            m_bLoading = true;
            m_SnakeCanvas.Reset();
            m_ClientShell.DestroyEntities();
            StartCoroutine(this.LoadSpace());
        }

        protected void OnCloseMask()
        {
            if (m_ClientShell != null)
            {
                // Resumes play once the mask has closed.
                m_ClientShell.state = IClientShell.State.Running;
            }
        }

        protected void OnKeyCodeBack()
        {
            PlatformInterface.ApplicationQuit();
        }

        /// <summary>
        /// Reuses the first pooled object under key mark plus index, or instantiates the prefab.
        /// Returns null for an unknown mark, an out-of-range index, a missing prefab, or a reached
        /// effect cap. Callers hand objects back with DestroySenceObject under the same key.
        /// </summary>
        public static GameObject GetSenceObject(int nMark, int nIndex)
        {
            GameObject goObject = null;

            Dictionary<int, List<GameObject>> sceneObjects = MainSence.instance.m_ObjectList;
            switch (nMark)
            {
                case Context.kAttackEffectMark:
                    {
                        if (nIndex >=0 && nIndex < Context.s_AttackEffectPrefab.Length && Context.s_AttackEffectPrefab[nIndex])
                        {
                            int key = nMark + nIndex;
                            if (sceneObjects.ContainsKey(key) && sceneObjects[key].Count > 0)
                            {
                                goObject = sceneObjects[key][0];
                                sceneObjects[key].RemoveAt(0);
                                if (goObject != null)
                                {
                                    goObject.SetActive(true);
                                }
                            }
                            else
                            {
                                goObject = GameObject.Instantiate(Context.s_AttackEffectPrefab[nIndex]) as GameObject;
                            }
                        }
                    }
                    break;
                case Context.kHitEffectMark:
                    {
                        // A hit effect counts toward the cap whether reused or newly instantiated;
                        // a rejected index leaves the count unchanged.
                        if (MainSence.instance.m_nNumEffect >= kMaxNumEffect)
                        {
                            break;
                        }

                        if (nIndex >= 0 && nIndex < Context.s_HitEffectPrefab.Length && Context.s_HitEffectPrefab[nIndex])
                        {
                            int key = nMark + nIndex;
                            if (sceneObjects.ContainsKey(key) && sceneObjects[key].Count > 0)
                            {
                                goObject = sceneObjects[key][0];
                                sceneObjects[key].RemoveAt(0);
                                goObject.SetActive(true);
                            }
                            else
                            {
                                goObject = GameObject.Instantiate(Context.s_HitEffectPrefab[nIndex]) as GameObject;
                            }
                            MainSence.instance.m_nNumEffect++;
                        }
                    }
                    break;
                case Context.kBulletMark:
					{
						if (nIndex >= 0 && nIndex < Context.s_BulletPrefab.Length && Context.s_BulletPrefab[nIndex])
						{
							int key = nMark + nIndex;
							if (sceneObjects.ContainsKey(key) && sceneObjects[key].Count > 0)
							{
								goObject = sceneObjects[key][0];
								sceneObjects[key].RemoveAt(0);
								goObject.SetActive(true);
							}
							else
							{
								goObject = GameObject.Instantiate(Context.s_BulletPrefab[nIndex]) as GameObject;
							}
						}
					}
                    break;
                case Context.kDieEffectMark:
                    {
                        if (MainSence.instance.m_nNumEffect >= kMaxNumEffect || Context.s_DiePrefab == null)
                        {
                            break;
                        }

                        // Die effects have a single prefab, so the mark alone is the key and
                        // nIndex is ignored.
                        int key = Context.kDieEffectMark;
                        if (sceneObjects.ContainsKey(key) && sceneObjects[key].Count > 0)
                        {
                            goObject = sceneObjects[key][0];
                            sceneObjects[key].RemoveAt(0);
                            goObject.SetActive(true);
                        }
                        else
                        {
                            goObject = GameObject.Instantiate(Context.s_DiePrefab) as GameObject;
                        }
                        MainSence.instance.m_nNumEffect++;
                    }
                    break;
                default:
                    break;
            }
            return goObject;
        }
        /// <summary>
        /// Puts an object back in the pool list for nKey, creating the list on first use. It is
        /// parked under m_InvalidObjects when that exists, then deactivated.
        /// </summary>
        public static void DestroySenceObject(int nKey, GameObject obj)
        {
            if (MainSence.instance.m_ObjectList.ContainsKey(nKey))
            {
                MainSence.instance.m_ObjectList[nKey].Add(obj);
            }
            else
            {
                List<GameObject> list = new List<GameObject>();
                list.Add(obj);
                MainSence.instance.m_ObjectList.Add(nKey, list);
            }
            if (MainSence.instance.m_InvalidObjects != null)
            {
                obj.transform.parent = MainSence.instance.m_InvalidObjects;
            }
            obj.SetActive(false);
        }
        /// <summary>
        /// Destroys every pooled object and empties each list; the keys stay in the dictionary with
        /// empty lists.
        /// </summary>
        public static void ClearSenceObject()
        {
            Dictionary<int, List<GameObject>> sceneObjects = MainSence.instance.m_ObjectList;
            List<int> keys = new List<int>(sceneObjects.Keys);
            for (int i = 0; i < keys.Count; ++i)
            {
                List<GameObject> list = sceneObjects[keys[i]];
                for (int j = 0; j < list.Count; j++)
                {
                    if (list[j] != null)
                    {
                        Destroy(list[j]);
                        list[j] = null;
                    }
                }
                list.Clear();
            }
        }
    }
}
