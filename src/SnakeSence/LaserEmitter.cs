/*
 * Draws a growing beam attack tied to an owner avatar and applies its damage. Each unpaused frame,
 * Update counts the lifetime down, lengthens the beam and scrolls its texture. TestLaserWidth then
 * searches a strip of the terrain grid in front of the owner for the nearest living opponent, cuts
 * the beam short of it, moves the hit effect to the tip and deals damage on a fixed interval.
 * Last, UpdateMeshFilter rewrites the quad. All three steps share the length field, so they must
 * run in that order. The owner set through Init needs an Avatar component, because both the mesh
 * and the target search read its direction.
 */
namespace SnakeSence
{
    using System.Collections.Generic;
    using Common;
    using UnityEngine;
    using SnakeSence.AttackSystem;

    /// <summary>
    /// The beam is a single four-vertex quad on this object's own MeshFilter and MeshRenderer;
    /// m_Owner, OnFinishAttack and DestroySelf are not defined here and come from the base class.
    /// </summary>
    public class LaserEmitter : Common.AnimationOwner
    {
        #region 成员变量
        // 伤害间隔
        protected const float kAttackInterval = 0.05f;

        // 最大生存时间
        public float m_MaxLifeTime = 2.4f;

        // 光束粗细
        public float m_LaserHeight = 0.8f;

        // 光束变长速度
        public float m_LaserSpeed = 2.4f;

        // 光束贴图移动速度
        public float m_TexcoordSpeed = 3.2f;
        
        // 命中特效
        public GameObject m_HitEffect;
        
        // 光束贴图
        public Texture2D m_MainTexture;

        // 是否暂停
        protected bool m_bPause;

        // 当前生存时间
        protected float m_fLifeTime;

        // 下一次伤害时间
        protected float m_fNextAttack;

        // 光束当前长度
        protected float m_fLaserWidth;

        // 当前贴图偏移
        protected float m_fTexcoordOffset;

        // 贴图比例修正
        protected float m_fTextureRatio;

        // 顶点坐标
        protected Vector3[] m_VertexPosition;

        // 贴图坐标
        protected Vector2[] m_VertexTexcoord;

        // 贴图网格
        protected MeshFilter m_MeshFilter;

        // 渲染对象
        protected MeshRenderer m_MeshRenderer;

        #endregion

        #region 重载方法

        /// <summary>
        /// Clears the pause flag so a new emitter starts running.
        /// </summary>
        public LaserEmitter()
        {
            m_bPause = false;
        }

        private void Start()
        {
            // Start runs after Init, so these values overwrite what Init set; the width stays at
            // 0 and the texture ratio is only set again below.
            m_fLaserWidth = 0.0f;
            m_fTexcoordOffset = 0.0f;
            m_fTextureRatio = 0.0f;

            // Reuses a MeshFilter already on the object or adds one, so the emitter works whether
            // or not the object carries one.
            if (m_MeshFilter == null)
            {
                if (gameObject.GetComponent<MeshFilter>() != null)
                {
                    m_MeshFilter = gameObject.GetComponent<MeshFilter>();
                }
                else
                {
                    m_MeshFilter = gameObject.AddComponent<MeshFilter>();
                }
            }
            // Both arrays are kept as fields and rewritten in place by UpdateMeshFilter; they
            // start zeroed, so the quad has no area until the first rebuild.
            m_VertexPosition = new Vector3[4];
            m_VertexTexcoord = new Vector2[4];

            // The normals stay zero vectors and are never changed afterwards.
            Vector3[] normals = new Vector3[4];

            // Opaque white vertex colours leave the texture's own colour and alpha unchanged.
            Color[] VertexColor = new Color[4];
            VertexColor[0] = new Color(1.0f, 1.0f, 1.0f, 1.0f);
            VertexColor[1] = new Color(1.0f, 1.0f, 1.0f, 1.0f);
            VertexColor[2] = new Color(1.0f, 1.0f, 1.0f, 1.0f);
            VertexColor[3] = new Color(1.0f, 1.0f, 1.0f, 1.0f);

            // Two triangles, 0-1-3 and 3-1-2, share the 1-3 diagonal and cover the rectangle whose
            // corners UpdateMeshFilter places in order around its edge.
            int[] triangleIndices = { 0, 1, 3, 3, 1, 2 };

            // Clearing first removes any old index data, so four new vertices cannot conflict with
            // triangles from an earlier mesh.
            m_MeshFilter.mesh.Clear();
            m_MeshFilter.mesh.vertices = m_VertexPosition;
            m_MeshFilter.mesh.uv = m_VertexTexcoord;
            m_MeshFilter.mesh.colors = VertexColor;
            m_MeshFilter.mesh.normals = normals;
            m_MeshFilter.mesh.triangles = triangleIndices;
            m_MeshFilter.mesh.RecalculateBounds();

            if (m_MeshRenderer == null)
            {
                if (gameObject.GetComponent<MeshRenderer>() != null)
                {
                    m_MeshRenderer = gameObject.GetComponent<MeshRenderer>();
                }
                else
                {
                    m_MeshRenderer = gameObject.AddComponent<MeshRenderer>();
                }
            }

            // Reading material gives this renderer its own material instance, so the tint, shader
            // and texture set here change only this beam.
            m_MeshRenderer.material.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);

            m_MeshRenderer.material.shader = Shader.Find("Unlit/Transparent Colored");

            if (m_MainTexture != null)
            {
                // U units per world unit of beam length, chosen so the texture keeps its aspect
                // ratio. For example, a 256x64 texture on a 0.8-high beam gives 64 / (0.8 * 256) =
                // 0.3125, so one texture copy spans 3.2 units of length. With no texture the ratio
                // stays 0, and every vertex gets the same U.
                m_fTextureRatio = 1.0f * m_MainTexture.height / (m_LaserHeight * m_MainTexture.width);
                m_MeshRenderer.material.mainTexture = m_MainTexture;
            }
        }

        /// <summary>
        /// Nothing runs while paused, so lifetime, growth, targeting, damage timing and texture
        /// scrolling all freeze together.
        /// </summary>
        private void Update()
        {
            if (!m_bPause)
            {
                m_fLifeTime -= Time.deltaTime;

                // Returns at once after destruction so no mesh or target work runs on a finished
                // beam.
                if (m_fLifeTime <= 0.0f)
                {
                    OnFinishAttack();
                    DestroySelf();
                    return;
                }
                
                // Growth comes before the target test, so TestLaserWidth can pull the length back
                // to the target in the same frame; while a target stays in range, the beam is
                // re-clamped each frame and does not grow past it.
                m_fLaserWidth += m_LaserSpeed * Time.deltaTime;
                m_fTexcoordOffset += m_TexcoordSpeed * Time.deltaTime;

                TestLaserWidth();
                
                UpdateMeshFilter();
            }
        }
        
        /// <summary>
        /// Resets the per-attack state: lifetime restarts from m_MaxLifeTime, and a zero damage
        /// timer lets the first hit land as soon as a target is found.
        /// </summary>
        public override void Init(GameObject owner)
        {
            base.Init(owner);

            m_fLifeTime = m_MaxLifeTime;
            m_fNextAttack = 0.0f;
            m_fLaserWidth = 0.0f;
            m_fTexcoordOffset = 0.0f;

            // Only rebuilds if a MeshFilter is already assigned; otherwise it is found or added
            // later in Start.
            UpdateMeshFilter();
        }

        #endregion

        #region 方法

        /// <summary>
        /// Rebuilds the quad from the current length and texture offset. It lies flat in the local
        /// XZ plane, is m_LaserHeight wide across Z and is centred on the object's origin.
        /// </summary>
        protected void UpdateMeshFilter()
        {
            if (m_MeshFilter)
            {
                Avatar avatar = m_Owner.GetComponent<Avatar>();

                // Forward, Left and Backward all extend the quad along local +X; only Right
                // extends it along -X.
                switch (avatar.direction)
                {
                    case Globe.Direction.Forward:
                    case Globe.Direction.Left:
                    case Globe.Direction.Backward:
                        {
                            m_VertexPosition[0] = new Vector3(0.0f, 0.0f, 0.5f * m_LaserHeight);
                            m_VertexPosition[1] = new Vector3(m_fLaserWidth, 0.0f, 0.5f * m_LaserHeight);
                            m_VertexPosition[2] = new Vector3(m_fLaserWidth, 0.0f, -0.5f * m_LaserHeight);
                            m_VertexPosition[3] = new Vector3(0.0f, 0.0f, -0.5f * m_LaserHeight);
                        }
                        break;
                    case Globe.Direction.Right:
                        {
                            m_VertexPosition[0] = new Vector3(0.0f, 0.0f, 0.5f * m_LaserHeight);
                            m_VertexPosition[1] = new Vector3(-m_fLaserWidth, 0.0f, 0.5f * m_LaserHeight);
                            m_VertexPosition[2] = new Vector3(-m_fLaserWidth, 0.0f, -0.5f * m_LaserHeight);
                            m_VertexPosition[3] = new Vector3(0.0f, 0.0f, -0.5f * m_LaserHeight);
                        }
                        break;
                }

                // The start edge has U equal to the scroll offset, and U falls by length times
                // ratio toward the tip, so the texture repeats along the beam and slides as the
                // offset grows. V runs from 0 on the +Z edge to 1 on the -Z edge.
                m_VertexTexcoord[0] = new Vector2(m_fTexcoordOffset, 0.0f);
                m_VertexTexcoord[1] = new Vector2(m_fTexcoordOffset - m_fLaserWidth * m_fTextureRatio, 0.0f);
                m_VertexTexcoord[2] = new Vector2(m_fTexcoordOffset - m_fLaserWidth * m_fTextureRatio, 1.0f);
                m_VertexTexcoord[3] = new Vector2(m_fTexcoordOffset, 1.0f);

                // Reassigning the arrays is what sends the edits to the mesh; changing the field
                // arrays alone would not update it.
                m_MeshFilter.mesh.vertices = m_VertexPosition;
                m_MeshFilter.mesh.uv = m_VertexTexcoord;
            }
        }

        /// <summary>
        /// Clears the pause flag that Update checks, so the beam carries on from where it stopped.
        /// </summary>
        private void OnPlayerGame()
        {
            m_bPause = false;
        }
        
        /// <summary>
        /// Sets the pause flag, so Update skips all work until it is cleared again.
        /// </summary>
        private void OnPauseGame()
        {
            m_bPause = true;
        }

        /// <summary>
        /// Finds the nearest living opponent in front of the owner, clamps the beam length to stop
        /// before it, places the hit effect and deals timed damage. It does nothing unless the
        /// owner, the scene space, its terrain chunk and an Avatar on the owner all exist.
        /// </summary>
        protected void TestLaserWidth()
        {
            if (m_Owner != null && MainSence.instance.space != null && MainSence.instance.space.m_TerrainChunk != null && m_Owner.GetComponent<Avatar>())
            {
                Avatar avatar = m_Owner.GetComponent<Avatar>();

                int left = avatar.gridX;
                int right = avatar.gridX;
                int bottom = avatar.gridZ;
                int top = avatar.gridZ;

                // The search reach in whole grid cells, truncated toward zero; a length of 2.5
                // cell spacings searches 2 cells ahead.
                int hurtRange = (int)(m_fLaserWidth / Context.kGridSpacing);

                List<Avatar> avatarList = new List<Avatar>();

                Avatar TargetAvatar = null;

                Vector3 hitEffOffset = Vector3.zero;

                switch (avatar.direction)
                {
                    // The search box starts at the owner's cell, reaches hurtRange cells toward
                    // lower X and spans 3 cells on each side in Z. Player owners query guards, and
                    // other owners query players.
                    case Globe.Direction.Left:
                        {
                            left = left - hurtRange;
                            bottom = bottom - 3;
                            top = top + 3;

                            if (avatar.isPlayer)
                            {
                                MainSence.instance.space.m_TerrainChunk.GetGuardAvatar(ref avatarList, left, right, bottom, top);
                            }
                            else
                            {
                                MainSence.instance.space.m_TerrainChunk.GetPlayerAvatar(ref avatarList, left, right, bottom, top);
                            }

                            for (int i = 0; i < avatarList.Count; ++i)
                            {
                                // Skips opponents with no health or flagged as empty or dead.
                                if (avatarList[i].hp <= 0.0f || (avatarList[i].flags & (Globe.eTarget.EMPTY | Globe.eTarget.DEAD)) != 0)
                                {
                                    continue;
                                }
                                // Keeps the largest gridX, which is the opponent closest to an
                                // owner firing toward lower X.
                                if (TargetAvatar == null)
                                {
                                    TargetAvatar = avatarList[i];
                                }
                                else
                                {
                                    if (TargetAvatar.gridX < avatarList[i].gridX)
                                    {
                                        TargetAvatar = avatarList[i];
                                    }
                                }
                            }

                            if (TargetAvatar != null)
                            {
                                // The beam stops two cells short of the target: owner at gridX 10
                                // and target at 6 gives 2 spacings. A target only one cell away
                                // gives a negative length.
                                m_fLaserWidth = Context.kGridSpacing * (avatar.gridX - TargetAvatar.gridX - 2);
                            }

                            // The tip lies toward -X in world space, at the final length whether
                            // or not a target was found.
                            hitEffOffset.x = -m_fLaserWidth;
                        }
                        break;
                    case Globe.Direction.Right:
                        {
                            // Mirror of the Left case: the box reaches toward higher X, and the
                            // smallest gridX is the closest opponent.
                            right = right + hurtRange;
                            bottom = bottom - 3;
                            top = top + 3;

                            if (avatar.isPlayer)
                            {
                                MainSence.instance.space.m_TerrainChunk.GetGuardAvatar(ref avatarList, left, right, bottom, top);
                            }
                            else
                            {
                                MainSence.instance.space.m_TerrainChunk.GetPlayerAvatar(ref avatarList, left, right, bottom, top);
                            }

                            for (int i = 0; i < avatarList.Count; ++i)
                            {
                                if (avatarList[i].hp <= 0.0f || (avatarList[i].flags & (Globe.eTarget.EMPTY | Globe.eTarget.DEAD)) != 0)
                                {
                                    continue;
                                }
                                if (TargetAvatar == null)
                                {
                                    TargetAvatar = avatarList[i];
                                }
                                else
                                {
                                    if (TargetAvatar.gridX > avatarList[i].gridX)
                                    {
                                        TargetAvatar = avatarList[i];
                                    }
                                }
                            }

                            if (TargetAvatar != null)
                            {
                                m_fLaserWidth = Context.kGridSpacing * (TargetAvatar.gridX - avatar.gridX - 2);
                            }

                            hitEffOffset.x = m_fLaserWidth;
                        }
                        break;
                    case Globe.Direction.Forward:
                        {
                            // The box spans 3 cells on each side in X and reaches hurtRange cells
                            // toward lower Z; the largest gridZ is the closest opponent.
                            left = left - 3;
                            right = right + 3;
                            bottom = bottom - hurtRange;

                            if (avatar.isPlayer)
                            {
                                MainSence.instance.space.m_TerrainChunk.GetGuardAvatar(ref avatarList, left, right, bottom, top);
                            }
                            else
                            {
                                MainSence.instance.space.m_TerrainChunk.GetPlayerAvatar(ref avatarList, left, right, bottom, top);
                            }

                            for (int i = 0; i < avatarList.Count; ++i)
                            {
                                if (avatarList[i].hp <= 0.0f || (avatarList[i].flags & (Globe.eTarget.EMPTY | Globe.eTarget.DEAD)) != 0)
                                {
                                    continue;
                                }
                                if (TargetAvatar == null)
                                {
                                    TargetAvatar = avatarList[i];
                                }
                                else
                                {
                                    if (TargetAvatar.gridZ < avatarList[i].gridZ)
                                    {
                                        TargetAvatar = avatarList[i];
                                    }
                                }
                            }

                            if (TargetAvatar != null)
                            {
                                m_fLaserWidth = Context.kGridSpacing * (avatar.gridZ - TargetAvatar.gridZ - 2);
                            }

                            hitEffOffset.z = -m_fLaserWidth;
                        }
                        break;
                    case Globe.Direction.Backward:
                        {
                            // Mirror of the Forward case: the box reaches toward higher Z, and the
                            // smallest gridZ is the closest opponent.
                            left = left - 3;
                            right = right + 3;
                            top = top + hurtRange;

                            if (avatar.isPlayer)
                            {
                                MainSence.instance.space.m_TerrainChunk.GetGuardAvatar(ref avatarList, left, right, bottom, top);
                            }
                            else
                            {
                                MainSence.instance.space.m_TerrainChunk.GetPlayerAvatar(ref avatarList, left, right, bottom, top);
                            }

                            for (int i = 0; i < avatarList.Count; ++i)
                            {
                                if (avatarList[i].hp <= 0.0f || (avatarList[i].flags & (Globe.eTarget.EMPTY | Globe.eTarget.DEAD)) != 0)
                                {
                                    continue;
                                }
                                if (TargetAvatar == null)
                                {
                                    TargetAvatar = avatarList[i];
                                }
                                else
                                {
                                    if (TargetAvatar.gridZ > avatarList[i].gridZ)
                                    {
                                        TargetAvatar = avatarList[i];
                                    }
                                }
                            }

                            if (TargetAvatar != null)
                            {
                                m_fLaserWidth = Context.kGridSpacing * (TargetAvatar.gridZ - avatar.gridZ - 2);
                            }

                            hitEffOffset.z = m_fLaserWidth;
                        }
                        break;
                }

                if (m_HitEffect != null)
                {
                    // The effect follows the beam tip every frame, even when there is no target.
                    m_HitEffect.transform.position = transform.position + hitEffOffset;
                }

                // 伤害计时
                m_fNextAttack -= Time.deltaTime;

                // Hits land at most once every kAttackInterval (0.05 s, about 20 per second).
                // Damage values come fresh from the owner's GetAttackData each time.
                if(m_fNextAttack <= 0.0f && TargetAvatar != null)
                {
                    Data data = new Data();
                    avatar.GetAttackData(ref data);

                    TargetAvatar.Injury(data);
                    
                    m_fNextAttack = kAttackInterval;

                    // 命中音效
                    if (SoundManager.Instance != null && data.hitSound != 0)
                    {
                        // Sound ids below 10 are padded to two digits: 5 plays "s05" and 12 plays
                        // "s12". An id of 0 plays no sound.
                        if (data.hitSound < 10)
                        {
                            SoundManager.Instance.PlaySound("s0" + data.hitSound);
                        }
                        else
                        {
                            SoundManager.Instance.PlaySound("s" + data.hitSound);
                        }
                    }
                }
            }
        }

        #endregion
    }
}
