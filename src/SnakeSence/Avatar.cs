/*
 * Drives one unit of a grid-based snake: a leader avatar and the followers linked behind it
 * through m_Prev and m_Next. The frame driver, Tick, is called on the head and recurses down the
 * chain. The leader steers through UpdateMove and drops waypoint cells into the next follower's
 * queue via SendDestination. Each follower consumes its queue in UpdateFollow and forwards cells
 * to the one behind it. Combat runs on a cooldown in Tick: melee or bullet attacks, cures and
 * death skills. Debuffs, timed immunities and hit-point bar fading are counted down every frame,
 * and empty virtual hooks are left for subclasses.
 */
using System.Collections.Generic;
using Common;
using UnityEngine;

namespace SnakeSence {
	public class Avatar : MonoBehaviour {
		/// <summary>
		/// Values stored in m_nType; within this class only kBoss is tested, so that StartupDebuff
		/// ignores bosses.
		/// </summary>
		public struct Type {
			public const int kPlayer			= 1;
			public const int kGuard				= 2;
			public const int kElite				= 3;
			public const int kLeader			= 4;
			public const int kBoss				= 5;
			public const int kLockCharacter		= 6;
			public const int kUpgrade			= 7;
			public const int kOpenCharacter		= 8;
		}
		
		public struct Animation {
			public const int kMove				= 0;
			public const int kJump				= 1;
		}

		/// <summary>
		/// Bit values combined in m_nFlags, each a distinct power of two so they can be set with |=
		/// and cleared with &amp;= ~. kFollow switches Tick from UpdateMove to UpdateFollow,
		/// kLeader marks the chain head, and the immune and leisure bits are timed and cleared by
		/// countdowns.
		/// </summary>
		public struct Flag {
			public const int kLeader			= 1;
			public const int kFollow			= 2;
			public const int kAlone				= 4;
			public const int kLeisure			= 8;
			public const int kImmuneAttack		= 16;
			public const int kImmuneCollision	= 32;
			public const int kImmuneDamage		= 64;
			public const int kChaos				= 128;
		}
		
		/// <summary>
		/// EnterSence is the state AddFollow gives a new follower, Move advances the position every
		/// tick, Standby waits for a turn or destination, and Wait hands control to DoWait.
		/// </summary>
		public enum State {
			Unknown	= -1,
			EnterSence = 0,
			Standby = 1,
			Move = 2,
			Wait = 3,
		}
			
		/// <summary>
		/// One grid cell a follower must reach; m_DestinationData holds these first-in first-out,
		/// filled by the predecessor's SendDestination.
		/// </summary>
		public struct DestinationData {
			public int	nDestGridX;
			public int	nDestGridZ;
		}
		/// <summary>
		/// Once cooled down, Tick tries to attack or cure only on every third tick, counted by
		/// m_nAttackMark.
		/// </summary>
		protected const int kAttackInterval				= 3;
		public GameObject m_HitPoints;
		public GameObject m_AttackSocket;
		protected int m_nIdentity = -1;
		protected int m_nType;
		protected bool m_bPlayer = false;
		protected bool m_bDie = false;
		protected bool m_bAllowAttack = true;
		/// <summary>
		/// Footprint extents in grid cells to the left, to the right and vertically, set in Start
		/// and used by GetLocalGrids and GetMoveToGrids.
		/// </summary>
		protected int m_nLeftGrid;
		protected int m_nRightGrid;
		protected int m_nVerticalGrid;
		protected State m_State = State.Standby;
		/// <summary>
		/// Bitmask of Flag values.
		/// </summary>
		protected int m_nFlags = 0;
		/// <summary>
		/// While kImmuneDamage is set, incoming damage is multiplied by m_fDamageRatio instead of
		/// the defense factor; at its default of 0 the avatar takes no damage.
		/// </summary>
		protected float m_fImmuneDamageTime = 0f;
		protected float m_fDamageRatio = 0f;

		protected int m_nBuffColor = 0;
		protected int m_nAttackType = 0;
		protected int m_nAttackRange = 1;
		protected float m_fBulletSpeed = 0f;
		/// <summary>
		/// m_Direction is the current heading; m_NextDirection is a requested turn, applied at the
		/// next grid-cell check, with Unknown meaning no request.
		/// </summary>
		protected Globe.Direction m_Direction = Globe.Direction.Unknown;
		protected Globe.Direction m_NextDirection = Globe.Direction.Unknown;
		protected float m_fSpeed = 0f;
		/// <summary>
		/// Follower catch-up multiplier: 2 while more than one waypoint is queued, 1.5 after a
		/// chain member dies, otherwise 1.
		/// </summary>
		protected float m_fSpeedMultiples = 1f;
		/// <summary>
		/// Unit vector of the heading on the x/z plane, scaled by CalculationSpeed when moving.
		/// </summary>
		protected Vector3 m_vDirection = Vector3.zero;
		protected float m_fHitPoints;
		protected float m_fMaxHitPoints;
		protected float m_fAttack;
		protected float m_fAttackInterval;
		/// <summary>
		/// Counts down to zero before Tick may schedule the next attack; OnFinishAttack reloads it
		/// from CalculationAttackInterval.
		/// </summary>
		protected float m_fCoolingTime;
		protected Context.Debuff m_Debuff = Context.Debuff.Unknown;
		/// <summary>
		/// Remaining debuff duration; m_fDebuffAlpha is the fade window at the end, set to 30% of
		/// the duration when the debuff starts.
		/// </summary>
		protected float m_fDebuffTime = 0f;
		protected float m_fDebuffAlpha = 0f;
		protected GameObject m_DebuffEffect = null;
		/// <summary>
		/// Seconds the hit-point bar stays visible; UpdateHitPoints fades it out as this runs down.
		/// </summary>
		protected float	m_fShowHitPoints = 0f;
		protected float m_fLeisureTime;
		protected float m_fImmuneAttackTime = 0f;
		protected float m_fImmuneCollisionTime = 0f;
		protected int m_nScanMark = 0;
		/// <summary>
		/// Incremented on each cooled-down tick; with kAttackInterval it decides which ticks
		/// attempt an attack.
		/// </summary>
		protected int m_nAttackMark = 0;
		/// <summary>
		/// Only the y half is used here, as a z offset for effects and bullet origins; with 0.3
		/// that offset is 0.15.
		/// </summary>
		protected Vector2 m_vBounding;
		/// <summary>
		/// Current grid cell, -1 until OnEnterSpace places the avatar; m_nLastGridX/Z remember the
		/// cell where the leader last turned or last sent a waypoint.
		/// </summary>
		protected int m_nGridX	= -1;
		protected int m_nGridZ	= -1;
		protected int m_nLastGridX;
		protected int m_nLastGridZ;
		protected ChunkTerrain m_ChunkTerrain = null;
		/// <summary>
		/// Queue of cells this follower must walk through, in order.
		/// </summary>
		protected List<DestinationData> m_DestinationData = new List<DestinationData>();
		protected AvatarSkill m_AvatarSkill = null;
		protected BaseDetection m_SearchEnemy = null;
		protected BaseDetection m_AttackEnemy = null;
		protected Transform	m_SpriteTransform = null;
		protected GameObject m_AvatarBuff = null;
		protected GameObject m_AttackEffect = null;
		protected Animator m_Animator;
		protected SortSprite m_SortSprite;
		protected ColorTrack m_InjuryColorTrack;
		protected ColorAround m_SpriteColorTrack;
		/// <summary>
		/// Chain links: m_Leader is assigned in AddFollow, and m_Prev and m_Next form a doubly
		/// linked list from head to tail.
		/// </summary>
		protected Avatar m_Leader = null;
		protected Avatar m_Prev = null;
		protected Avatar m_Next = null;

		/// <summary>
		/// Sets a footprint of one cell left, 3 - (1 + 1) = 1 cell right and 2 vertically, plus the
		/// colour tracks for the injury flash and the immunity pulse.
		/// </summary>
		protected virtual void Start() {
			m_vDirection = Vector3.zero;
			m_nLeftGrid = 1;
			m_nRightGrid = 3 - (m_nLeftGrid + 1);
			m_nVerticalGrid = 2;
			m_vBounding.x = 0.3f;
			m_vBounding.y = 0.3f;
			m_SpriteTransform = transform.FindChild("Sprite");
			m_Animator	= GetComponent(typeof(Animator)) as Animator;
			m_SortSprite = GetComponent(typeof(SortSprite)) as SortSprite;
			m_InjuryColorTrack = new ColorTrack(gameObject, new Color(1f, 0f, 0f, 1f), Color.white, Color.white, 0.3f);
			m_SpriteColorTrack = new ColorAround(gameObject, new Color(1f, 1f, 1f, 0.2f), Color.white, 0.5f);
		}

		// Public Method
		public virtual void Load(int nIdentity, int[] avatarData) {
			m_nIdentity = nIdentity;
		}
		
		/// <summary>
		/// The death check comes first, so an avatar with hit points at or below zero dies and
		/// returns without ticking the avatars behind it.
		/// </summary>
		public virtual void Tick(float fTime) {
			if (m_fHitPoints <= 0) {
				Die();
				return;
			}
			UpdateHitPoints(fTime);
			UpdateSpriteColor(fTime);
			UpdateDebuff(fTime);
			
			if ((m_nFlags & Flag.kImmuneDamage) != 0) {
				m_fImmuneDamageTime -= fTime;
				if (m_fImmuneDamageTime <= 0f) {
					m_nFlags &= ~Flag.kImmuneDamage;
				}
			}

			// Attacks are scheduled only when a skill exists, is not mid-launch and lacks bit 2;
			// skills with that bit fire only from LaunchDeathSkill. While cooling down or frozen,
			// the cooldown keeps running down.
			if (m_AvatarSkill != null && !m_AvatarSkill.launch && (m_AvatarSkill.flags & 2) == 0) {
				if (m_fCoolingTime <= 0 && m_Debuff != Context.Debuff.Frozen) {
					// The post-increment makes marks 0, 3, 6 and so on attempt an attack, while
					// marks 1, 2, 4 and 5 skip.
					if (m_nAttackMark++ % kAttackInterval == 0) {
						if ((m_AvatarSkill.flags & 4) != 0) {
							DoCure();
						}
						else {
							SearchEnemy();
						}
					}
				}
				else {
					m_fCoolingTime -= fTime;			
				}
			}
			
			if ((m_nFlags & Flag.kFollow) == 0) {
				UpdateMove(fTime);
			}
			else {
				UpdateFollow(fTime);
			}
			// Recursion down the chain: calling Tick on the head drives every follower in order.
			if (m_Next != null) {
				m_Next.Tick(fTime);
			}
			// Resetting the gate after the frame lets OnAttackEnemy deal damage at most once per
			// tick.
			m_bAllowAttack = true;
		}
		
		public virtual void UpdateBuffObjects() {
		}
		
		/// <summary>
		/// Appends the avatar at the tail of this chain. It inherits speed and terrain, and any
		/// debuff of its new predecessor. It is placed on the predecessor's cell in EnterSence,
		/// where UpdateSpriteColor keeps it invisible until its first waypoint arrives.
		/// </summary>
		public void AddFollow(Avatar avatar) {
			if (avatar != null) {
				avatar.m_State = State.EnterSence;
				avatar.m_nFlags |= Flag.kFollow;
				avatar.m_fSpeed = m_fSpeed;
				avatar.m_ChunkTerrain = m_ChunkTerrain;
				avatar.m_Leader = this;
				
				Avatar tail = this;
				while (tail.m_Next != null) {
					tail = tail.m_Next;
				}
				avatar.prev = tail;
				tail.next = avatar;
				
				if (avatar.prev.m_Debuff != Context.Debuff.Unknown) {
					avatar.m_Debuff = avatar.prev.m_Debuff;
					if (avatar.m_DebuffEffect == null) {
						avatar.m_DebuffEffect = Instantiate(Context.s_DebuffPrefab[(int)avatar.m_Debuff]) as GameObject;
						if (avatar.m_DebuffEffect != null) {
							avatar.m_DebuffEffect.transform.parent = avatar.transform;
							avatar.m_DebuffEffect.transform.localPosition = Vector3.zero;
						}
					}
				}
				avatar.OnEnterSpace(avatar.prev.transform.position);
			}
		}
		
		/// <summary>
		/// Ignored for bosses, for Unknown, when a different debuff is already active, or when no
		/// prefab exists. Otherwise it walks back to the leader, which is the only one whose damage
		/// immunity protects the chain, and applies the debuff from the leader to the tail.
		/// </summary>
		public virtual void StartupDebuff(Context.Debuff debuff, float fTime) {
			if (m_nType == Type.kBoss || debuff == Context.Debuff.Unknown || ((m_Debuff != Context.Debuff.Unknown &&  m_Debuff != debuff) || Context.s_DebuffPrefab[(int)debuff] == null)) 	{
				return;
			}
			
			Avatar ava = this;
			while ((ava.flags & Flag.kLeader) == 0) {
				ava = ava.m_Prev;
			}
			if ((ava.flags & Flag.kImmuneDamage) != 0) {
				return;
			}
			
			float fSpeedMultiple = debuff != Context.Debuff.Unknown ? MainSence.instance.m_DebuffEffect[(int)debuff] : 1f;
			// A longer duration replaces a shorter one, never the reverse. For example, fTime 5
			// gives a 1.5 second fade window at full opacity, and the animator speed is set to the
			// same multiplier that CalculationSpeed applies.
			while (ava != null) {
				// buff effect
				if (ava.m_fDebuffTime < fTime) {
					ava.m_fDebuffTime = fTime;
					ava.m_fDebuffAlpha = ava.m_fDebuffTime * 0.3f;
					ava.UpdateDebuffAlpha(1f);
				}
				if (ava.m_DebuffEffect == null) {
					ava.m_DebuffEffect = Instantiate(Context.s_DebuffPrefab[(int)debuff]) as GameObject;
					if (ava.m_DebuffEffect != null) {
						ava.m_DebuffEffect.transform.parent = ava.transform;
						ava.m_DebuffEffect.transform.localPosition = Vector3.zero;
					}
				}
				ava.m_Debuff = debuff;
				if (ava.m_Animator != null) {
					ava.m_Animator.speed = fSpeedMultiple;
				}
				ava = ava.m_Next;
			}
		}
		
		/// <summary>
		/// Tick counts this timer down and clears the flag when it reaches zero.
		/// </summary>
		public void ActiveImmuneDamage(float fTime) {
			m_fImmuneDamageTime = fTime;
			m_nFlags |= Flag.kImmuneDamage;		
		}
		
		public virtual void ActiveMagnet(float fTime, float fRadius) {
		}
		
		public void DoDropItem(int nIdentity) {
		}
		
		/// <summary>
		/// When immune, damage is scaled by m_fDamageRatio; otherwise by CalculationDefense, which
		/// is 1 here, so an attack of 10 removes 10 hit points. The bar shader receives the
		/// remaining fraction clamped at 0, and the bar is shown again for its full time.
		/// </summary>
		public virtual void Injury(AttackSystem.Data data) {			
			if ((m_nFlags & Flag.kImmuneDamage) != 0) {
				m_fHitPoints -= m_fDamageRatio * data.attack;
			}
			else {
				m_fHitPoints -= data.attack * CalculationDefense();
			}
			
			m_InjuryColorTrack.Start();
			if (m_HitPoints != null) {
				float fProgress = m_fHitPoints / m_fMaxHitPoints;
				m_HitPoints.renderer.material.SetFloat("g_Progress", fProgress < 0f ? 0f : fProgress);
				m_fShowHitPoints = MainSence.instance.m_ShowHitPoints;
			}
			
			if (data.hitEffect != -1) {
				CreateHitEffect(data.hitEffect);
			}
		}
		
		/// <summary>
		/// Unlike Injury, collision damage skips the defense factor. The do-while grants collision
		/// immunity to this avatar first and then to every avatar behind it.
		/// </summary>
		public virtual void CollisionInjury(float fAttack) {
			if ((m_nFlags & Flag.kImmuneDamage) != 0) {
				m_fHitPoints -= m_fDamageRatio * fAttack;
			}
			else {
				m_fHitPoints -= fAttack;
			}

			Avatar ava = this;
			do {
				ava.StartupImmuneCollision(MainSence.instance.m_ProtectionTime);
				ava = ava.next;
			} while(ava != null);
			
			if (m_HitPoints != null) {
				float fProgress = m_fHitPoints / m_fMaxHitPoints;
				m_HitPoints.renderer.material.SetFloat("g_Progress", fProgress < 0f ? 0f : fProgress);
				m_fShowHitPoints = MainSence.instance.m_ShowHitPoints;
			}
			
			// Shakes the camera along the current heading.
			MainSence.instance.PlayShakeCamera(0.2f * m_vDirection, 18f, 0.3f);
			if (SoundManager.Instance != null) {
				SoundManager.Instance.PlaySound("s58");
			}
		}

		public void StartupImmuneCollision(float fTime) {
			m_nFlags |= Flag.kImmuneCollision;
			m_fImmuneCollisionTime = fTime;
		}

		public void SetAction(string actionString) {
			if (m_Animator != null) {
				m_Animator.Play(actionString);
			}
		}

		/// <summary>
		/// Tints every sprite under SortSprite; it does nothing when there are no sprites.
		/// </summary>
		public void SetColor(Color color) {
			if (m_SortSprite != null && m_SortSprite.sprites != null && m_SortSprite.sprites.Count != 0) {
				for(int i = 0; i < m_SortSprite.sprites.Count; i++) {
					m_SortSprite.sprites[i].color = color;
				}
			}
		}
		
		/// <summary>
		/// Accepts only perpendicular turns: the same heading or the opposite one on the same axis
		/// is dropped. Moving Left, a request for Right is ignored but Forward is tested. When the
		/// heading is Unknown, any known direction passes the filter.
		/// </summary>
		public void SetDirection(Globe.Direction direction) {
			if (direction == Globe.Direction.Unknown || m_Direction == direction ||
				(m_Direction == Globe.Direction.Left && (direction == Globe.Direction.Right || direction == Globe.Direction.Left)) ||
				(m_Direction == Globe.Direction.Right && (direction == Globe.Direction.Right || direction == Globe.Direction.Left)) ||
				(m_Direction == Globe.Direction.Forward && (direction == Globe.Direction.Forward || direction == Globe.Direction.Backward)) ||
				(m_Direction == Globe.Direction.Backward && (direction == Globe.Direction.Forward || direction == Globe.Direction.Backward))) {
				return;
			}
			
			// Swaps the heading in temporarily so TestObstacle checks the new side, then restores
			// it; the turn is only queued when that side is clear.
			Globe.Direction before = m_Direction;
			m_Direction = direction;
			if (!TestObstacle()) {
				m_NextDirection = direction;
			}
			m_Direction = before;
		}
			
		/// <summary>
		/// Fills the caller's data from the skill, so m_AvatarSkill must be set.
		/// </summary>
		public void GetAttackData(ref AttackSystem.Data attackData) {
			attackData.attack = CalculationAttack();
			attackData.hitEffect = m_AvatarSkill.hitEffect;
			attackData.bloodEffect = m_AvatarSkill.bloodEffect;
			attackData.hitSound = m_AvatarSkill.hitSound;
		}

		/// <summary>
		/// Needs m_ChunkTerrain to be set, and snaps to the cell centre when that cell exists. Only
		/// leaders write themselves into the terrain here; followers do it when they first move in
		/// UpdateFollow.
		/// </summary>
		public virtual void OnEnterSpace(Vector3 vPosition) {
			m_nGridX = m_ChunkTerrain.GetGridX(vPosition);
			m_nGridZ = m_ChunkTerrain.GetGridZ(vPosition);
			ChunkTerrain.Grid grid = m_ChunkTerrain.GetGrid(m_nGridX, m_nGridZ);
			if (grid != null) {
				transform.position = grid.position;
			}
			else {
				transform.position = vPosition;
			}
			
			if ((m_nFlags & Flag.kLeader) != 0) {
				WriteInTerrain();
			}
		}
		
		/// <summary>
		/// The null check makes repeated calls harmless: terrain and mutex entries are removed once
		/// and the terrain reference is dropped.
		/// </summary>
		public virtual void OnExitSpace() {
			if (m_ChunkTerrain != null) {
				WriteOutTerrain();
				WriteOutMutexHolder();
				m_ChunkTerrain = null;
			}
		}

		/// <summary>
		/// A skill with a bullet prefab fires a bullet; otherwise the avatars in the attack area
		/// are hit directly. The gate is closed even when there is no skill.
		/// </summary>
		public void OnAttackEnemy() {
			if (m_bAllowAttack) {
				if (m_AvatarSkill != null) {
					if (m_AvatarSkill.bulletPrefab != -1) {
						LaunchBullet();
					}
					else {
						AttackSystem.Data attackData = new AttackSystem.Data();
						attackData.attack = CalculationAttack();
						attackData.hitEffect = m_AvatarSkill.hitEffect;
						attackData.bloodEffect = m_AvatarSkill.bloodEffect;
						attackData.hitSound = m_AvatarSkill.hitSound;
						DoAttackAvatars(attackData);
					}
				}
				m_bAllowAttack = false;
			}
		}
		
		/// <summary>
		/// Starts the cooldown and clears launch so Tick can schedule the next attack.
		/// </summary>
		public void OnFinishAttack() {
			m_fCoolingTime = CalculationAttackInterval();
			m_AvatarSkill.launch = false;
		}
		
		/// <summary>
		/// Does nothing at full health and clamps to the maximum, so 80 of 100 cured by 30 ends at
		/// 100.
		/// </summary>
		public void OnCure(float value, int nEffect) {
			if (m_fHitPoints >= m_fMaxHitPoints) {
				return;
			}
			
			m_fHitPoints += value;
			if (m_fHitPoints > m_fMaxHitPoints) {
				m_fHitPoints = m_fMaxHitPoints;
			}
			if (nEffect != -1) {
				CreateHitEffect(nEffect);
			}
			
			if (m_HitPoints != null) {
				float fProgress = m_fHitPoints / m_fMaxHitPoints;
				m_HitPoints.renderer.material.SetFloat("g_Progress", fProgress < 0f ? 0f : fProgress);
				m_fShowHitPoints = MainSence.instance.m_ShowHitPoints;
			}
		}

		public float m_showHitPointsTime {
			set {m_fShowHitPoints = value; }
		}
		
		/// <summary>
		/// Places the hit effect 0.5 * m_vBounding.y in front on z, under the shared effect root.
		/// Its AnimationOwner key combines kHitEffectMark with the effect id and is handed
		/// MainSence.DestroySenceObject.
		/// </summary>
		protected void CreateHitEffect(int nEffect) {
			GameObject effectObject = MainSence.GetSenceObject(Context.kHitEffectMark, nEffect);
			if (effectObject != null) {
				AnimationOwner ao = effectObject.GetComponent(typeof(AnimationOwner)) as AnimationOwner;
				if (ao != null) {
					ao.key = Context.kHitEffectMark + nEffect;
					ao.destroyMethod = MainSence.DestroySenceObject;
					ao.Init(gameObject);
				}
				effectObject.transform.parent = MainSence.instance.m_EffectObjects;
				effectObject.transform.position = transform.position + new Vector3(0f, 0f, 0.5f * m_vBounding.y);
			}
		}

		/// <summary>
		/// Fades the bar's alpha from 1 to 0 as the show timer runs out. With a full time of 2 and
		/// 0.5 remaining, t = 0.75 and alpha is 0.25.
		/// </summary>
		protected void UpdateHitPoints(float fTime) {
			if (m_fShowHitPoints <= 0 || m_HitPoints == null) {
				return;
			}
			
			m_fShowHitPoints -= fTime;
			if (m_fShowHitPoints < 0) {
				m_fShowHitPoints = 0;
			}
			
			float t = 1f - m_fShowHitPoints / MainSence.instance.m_ShowHitPoints;
			Vector4 colorVisible = new Vector4(1, 1, 1, 1);
			Vector4 colorNotVisible = new Vector4(1, 1, 1, 0);
			Vector4 color = Vector4.Lerp(colorVisible, colorNotVisible, t);
			m_HitPoints.renderer.material.SetVector("g_BaseColor", color);
		}

		/// <summary>
		/// Followers still in EnterSence stay fully transparent. The leisure and immunity timers
		/// are counted down here, not in Tick, and the sprite pulses while any of them is active
		/// and turns white otherwise.
		/// </summary>
		protected void UpdateSpriteColor(float fTime) {
			if ((m_nFlags & Flag.kFollow) != 0 && m_State == State.EnterSence) {
				SetColor(new Vector4(1f, 1f, 1f, 0f));
				return;
			}
			
			if ((m_nFlags & (Flag.kImmuneAttack | Flag.kImmuneCollision | Flag.kLeisure)) != 0) {
				if ((m_nFlags & Flag.kLeisure) != 0) {
					m_fLeisureTime -= fTime;
					if (m_fLeisureTime <= 0) {
						m_nFlags &= ~Flag.kLeisure;
					}
				}
				if ((m_nFlags & Flag.kImmuneAttack) != 0) {
					m_fImmuneAttackTime -= fTime;
					if (m_fImmuneAttackTime <= 0) {
						m_nFlags &= ~Flag.kImmuneAttack;
					}
				}
				if ((m_nFlags & Flag.kImmuneCollision) != 0) {
					m_fImmuneCollisionTime -= fTime;
					if (m_fImmuneCollisionTime <= 0) {
						m_nFlags &= ~Flag.kImmuneCollision;
					}
				}
				m_SpriteColorTrack.Tick(fTime);
			}
			else {
				SetColor(Color.white);
			}
			
			// The injury flash track advances every visible tick, on top of either colour.
			m_InjuryColorTrack.Tick(fTime);
		}
		
		protected virtual void SearchEnemy() {
		}
		
		/// <summary>
		/// Fades the effect only inside the final window. With a window of 1.5 and 0.75 remaining,
		/// the alpha is 0.5; at zero the debuff is cleared.
		/// </summary>
		protected void UpdateDebuff(float fTime) {
			if (m_Debuff == Context.Debuff.Unknown) {
				return;
			}
			
			m_fDebuffTime -= fTime;
			if (m_fDebuffTime <= 0f) {
				ClearDebuff();
			}
			else if (m_fDebuffTime <= m_fDebuffAlpha) {
				UpdateDebuffAlpha(m_fDebuffTime / m_fDebuffAlpha);
			}
		}

		/// <summary>
		/// Leader movement state machine; the avatar turns only on a cell centre, after the
		/// 0.2-unit cell checks in Move.
		/// </summary>
		protected void UpdateMove(float fTime) {
			switch (m_State) {
			// A blocked entry waits if TestForward allows it. Otherwise it picks a random
			// direction from 0 to 3 (the integer Random.Range excludes the maximum) and resets the
			// heading so the next tick retries it.
			case State.EnterSence:
				if (m_Direction != m_NextDirection) {
					m_Direction = m_NextDirection;
					if (TestObstacle()) {
						if (TestForward()) {
							m_State = State.Wait;
						}
						else {
							m_Direction = Globe.Direction.Unknown;
							m_NextDirection = (Globe.Direction)UnityEngine.Random.Range(0, 4);
						}
					}
					else {
						DoChangeDirection();
						OnEnterSence();
						m_nLastGridX = m_nGridX;
						m_nLastGridZ = m_nGridZ;
					}
				}
				break;
				
			// Turning is held off while a skill with bit 1 is launching. A blocked turn is dropped
			// and reported to OnProcessObstacle. A clear turn first sends the current cell to the
			// follower, so the follower turns on the same cell.
			case State.Standby:
				if (m_NextDirection != Globe.Direction.Unknown && m_Direction != m_NextDirection) {
					if (m_AvatarSkill.launch && (m_AvatarSkill.flags & 1) != 0) {
						break;
					}
					Globe.Direction before = m_Direction;
					m_Direction = m_NextDirection;
					if (TestObstacle()) {
						m_Direction = before;
						m_NextDirection = Globe.Direction.Unknown;
						OnProcessObstacle();
					}
					else {
						SendDestination(m_nGridX, m_nGridZ);
						DoChangeDirection();
						m_nLastGridX = m_nGridX;
						m_nLastGridZ = m_nGridZ;
					}
				}
				break;
				
			// The next position is computed into offset and committed only at the end, so the snap
			// branches below, which break early, keep the centred position instead.
			case State.Move:
				Vector3 offset = transform.position + fTime * m_vDirection * CalculationSpeed();
				ChunkTerrain.Grid currentGrid = m_ChunkTerrain.GetGrid(m_nGridX, m_nGridZ);
				bool bOutExamine = false;
				// Off the terrain, the avatar is pulled back to the edge cell on its row or column
				// in the direction it was moving.
				if (currentGrid == null) {
					if (m_Direction == Globe.Direction.Left) {
						currentGrid = m_ChunkTerrain.GetGrid(0, m_nGridZ);
					}
					else if (m_Direction == Globe.Direction.Right) {
						currentGrid = m_ChunkTerrain.GetGrid(m_ChunkTerrain.m_GridX - 1, m_nGridZ);
					}
					else if (m_Direction == Globe.Direction.Forward) {
						currentGrid = m_ChunkTerrain.GetGrid(m_nGridX, 0);
					}
					else if (m_Direction == Globe.Direction.Backward) {
						currentGrid = m_ChunkTerrain.GetGrid(m_nGridX, m_ChunkTerrain.m_GridZ - 1);
					}
					transform.position = currentGrid.position;
					offset = currentGrid.position;
					bOutExamine = true;
				}
				else {
					float diffX = offset.x - currentGrid.position.x;
					float diffZ = offset.z - currentGrid.position.z;
					// A cell check runs once the avatar is 0.2 or more from the cell centre on x
					// or z.
					if (Mathf.Abs(diffX) >= 0.2f || Mathf.Abs(diffZ) >= 0.2f) {
						bOutExamine = true;
					}
				}
				
				if (bOutExamine) {
					UpdateTerrainGrid();
					TestCollision();
					currentGrid = m_ChunkTerrain.GetGrid(m_nGridX, m_nGridZ);
					
					// At a cell check, a pending turn or an obstacle stops the avatar on the cell
					// centre in Standby. A TestForward refusal keeps it centred but still in Move,
					// and otherwise it keeps going.
					if (m_NextDirection != Globe.Direction.Unknown && m_Direction != m_NextDirection) {
						m_State = State.Standby;
						transform.position = new Vector3(currentGrid.position.x, offset.y, currentGrid.position.z);
						break;
					}
					else if (TestObstacle()) {
						m_State = State.Standby;
						transform.position = new Vector3(currentGrid.position.x, offset.y, currentGrid.position.z);
						OnProcessObstacle();
						break;
					}
					else if (!TestForward()) {
						transform.position = new Vector3(currentGrid.position.x, offset.y, currentGrid.position.z);
						break;
					}
					else {
						WriteInMutexHolder();

						// Waypoints are sent every 3 cells travelled in a straight line. Moving
						// Right from last cell 10: at 13 the loop skips (3 > 4 is false) and 13 is
						// sent; a jump from 10 to 17 sends 13 and then 17.
						int incrSize = m_nGridX - m_nLastGridX;
						int incrSizeZ = m_nGridZ - m_nLastGridZ;
						if (Mathf.Abs(incrSize) >= 3 || Mathf.Abs(incrSizeZ) >= 3) {
							int nWaypointGrid;
							switch (m_Direction) {
							case Globe.Direction.Left:
								nWaypointGrid = m_nLastGridX;
								for(incrSize = nWaypointGrid - m_nGridX; incrSize > 4; incrSize -= 3) {
									nWaypointGrid -= 3;
									SendDestination(nWaypointGrid, m_nLastGridZ);
								}
								if (incrSize != 0) {
									SendDestination(m_nGridX, m_nGridZ);
								}
								break;
							case Globe.Direction.Right:
								nWaypointGrid = m_nLastGridX;
								for(incrSize = m_nGridX - nWaypointGrid; incrSize > 4; incrSize -= 3) {
									nWaypointGrid += 3;
									SendDestination(nWaypointGrid, m_nLastGridZ);
								}
								if (incrSize != 0) {
									SendDestination(m_nGridX, m_nGridZ);
								}
								break;
							case Globe.Direction.Forward:
								nWaypointGrid = m_nLastGridZ;
								for(incrSize = nWaypointGrid - m_nGridZ; incrSize > 4; incrSize -= 3) {
									nWaypointGrid -= 3;
									SendDestination(m_nLastGridX, nWaypointGrid);
								}
								if (incrSize != 0) {
									SendDestination(m_nGridX, m_nGridZ);
								}
								break;
							case Globe.Direction.Backward:
								nWaypointGrid = m_nLastGridZ;
								for(incrSize = m_nGridZ - nWaypointGrid; incrSize > 4; incrSize -= 3) {
									nWaypointGrid += 3;
									SendDestination(m_nLastGridX, nWaypointGrid);
								}
								if (incrSize != 0) {
									SendDestination(m_nGridX, m_nGridZ);
								}
								break;
							}
							m_nLastGridX = m_nGridX;
							m_nLastGridZ = m_nGridZ;
						}
					}
				}

				transform.position = offset;
				break;
				
			case State.Wait:
				DoWait(fTime);
				break;
			}
		}

		/// <summary>
		/// Follower movement: walks toward the head of its destination queue and passes each
		/// reached or turning cell on to the avatar behind it.
		/// </summary>
		protected void UpdateFollow(float fTime) {
			switch (m_State) {
			// When the first waypoint arrives, the follower starts moving, becomes visible (it
			// leaves EnterSence) and enters the terrain. A result of -1 means it was already there
			// and the waypoint was popped.
			case State.EnterSence:
				if (m_DestinationData.Count != 0) {
					int nResult = DoDestination();
					if (nResult != -1) {
						m_State = State.Move;
						OnEnterSence();
						WriteInTerrain();
						WriteInMutexHolder();
					}
				}
				break;
				
			// Resumes from a stop once waypoints are queued again, sending its current cell on.
			case State.Standby:
				if (m_DestinationData.Count != 0) {
					int nResult = DoDestination();
					if (nResult != -1) {
						m_State = State.Move;
						SendDestination(m_nGridX, m_nGridZ);
						WriteInMutexHolder();
					}
				}
				break;
			
			case State.Move:
				transform.position += fTime * m_vDirection * CalculationSpeed();
				ChunkTerrain.Grid currentGrid = m_ChunkTerrain.GetGrid(m_nGridX, m_nGridZ);
				bool bOutExamine = false;
				if (currentGrid == null) {
					if (m_Direction == Globe.Direction.Left) {
						currentGrid = m_ChunkTerrain.GetGrid(0, m_nGridZ);
					}
					else if (m_Direction == Globe.Direction.Right) {
						currentGrid = m_ChunkTerrain.GetGrid(m_ChunkTerrain.m_GridX - 1, m_nGridZ);
					}
					else if (m_Direction == Globe.Direction.Forward) {
						currentGrid = m_ChunkTerrain.GetGrid(m_nGridX, 0);
					}
					else if (m_Direction == Globe.Direction.Backward) {
						currentGrid = m_ChunkTerrain.GetGrid(m_nGridX, m_ChunkTerrain.m_GridZ - 1);
					}
					transform.position = currentGrid.position;
					bOutExamine = true;
				}
				else {
					float diffX = transform.position.x - currentGrid.position.x;
					float diffZ = transform.position.z - currentGrid.position.z;
					if (Mathf.Abs(diffX) >= 0.2f || Mathf.Abs(diffZ) >= 0.2f) {
						bOutExamine = true;
					}
				}
				
				// On reaching the head waypoint it pops it. With none left, it stops centred at
				// normal speed. Otherwise it runs at double speed while more than one remains and
				// relays the cell.
				if (bOutExamine) {
					UpdateTerrainGrid();
					Avatar.DestinationData destData = m_DestinationData[0];
					if (destData.nDestGridX == m_nGridX && destData.nDestGridZ == m_nGridZ) {
						m_DestinationData.RemoveAt(0);
						if (m_DestinationData.Count == 0) {
							m_State = Avatar.State.Standby;
							m_fSpeedMultiples = 1f;
							currentGrid = m_ChunkTerrain.GetGrid(m_nGridX, m_nGridZ);
							transform.position = new Vector3(currentGrid.position.x, transform.position.y, currentGrid.position.z);
							break;
						}
						else {
							m_fSpeedMultiples = m_DestinationData.Count > 1 ? 2f : 1f;
							SendDestination(m_nGridX, m_nGridZ);
						}
					}
					else {
						// Detects overshoot, such as moving Right with the grid x already past the
						// waypoint x. It snaps back onto the waypoint coordinate on that axis and
						// stops, popping the waypoint if that lands exactly on it.
						bool bSyn = false;
						int nGridX = m_nGridX;
						int nGridZ = m_nGridZ;
						int offX = m_nGridX - destData.nDestGridX;
						int offZ = m_nGridZ - destData.nDestGridZ;
						if ((offX > 0 && m_Direction == Globe.Direction.Right) ||
							(offX < 0 && m_Direction == Globe.Direction.Left)) {
							bSyn = true;
							nGridX = destData.nDestGridX;
						}
						else if ((offZ > 0 && m_Direction == Globe.Direction.Backward) ||
							(offZ < 0 && m_Direction == Globe.Direction.Forward)) {
							bSyn = true;
							nGridZ = destData.nDestGridZ;
						}
						if (bSyn) {
							m_State = Avatar.State.Standby;
							currentGrid = m_ChunkTerrain.GetGrid(nGridX, nGridZ);
							transform.position = new Vector3(currentGrid.position.x, transform.position.y, currentGrid.position.z);
							UpdateTerrainGrid();
							if (nGridX == destData.nDestGridX && nGridZ == destData.nDestGridZ) {
								m_DestinationData.RemoveAt(0);
								m_fSpeedMultiples = m_DestinationData.Count > 1 ? 2f : 1f;
							}
							break;
						}
					}

					// A result of -1 means the waypoint was reached and popped, so the follower
					// stops. A result of 1 means it turned, so it is recentred to start the new
					// axis from the cell centre. A result of 0 keeps moving.
					int nMoveResult = DoDestination();
					if (nMoveResult == -1) {
						m_State = Avatar.State.Standby;
						currentGrid = m_ChunkTerrain.GetGrid(m_nGridX, m_nGridZ);
						transform.position = new Vector3(currentGrid.position.x, transform.position.y, currentGrid.position.z);
					}
					else {
						WriteInMutexHolder();
						if (nMoveResult == 1) {
							m_State = Avatar.State.Standby;
							currentGrid = m_ChunkTerrain.GetGrid(m_nGridX, m_nGridZ);
							transform.position = new Vector3(currentGrid.position.x, transform.position.y, currentGrid.position.z);
						}
					}
				}
				break;
			}
		}
		
		/// <summary>
		/// Removes terrain and mutex entries for the old cell, recomputes the cell from the
		/// position, and writes only the terrain back; callers add the mutex entry themselves.
		/// </summary>
		protected void UpdateTerrainGrid() {
			if (m_ChunkTerrain != null) {
				WriteOutTerrain();
				WriteOutMutexHolder();
				m_nGridX = m_ChunkTerrain.GetGridX(transform.position);
				m_nGridZ = m_ChunkTerrain.GetGridZ(transform.position);
				WriteInTerrain();
			}
		}
		
		/// <summary>
		/// Attaches the attack effect to the socket, or to the body offset on z. It rotates the
		/// effect about y: Right is identity, Left 180, Forward 90 and Backward -90, unless skill
		/// bit 8 keeps it unrotated.
		/// </summary>
		protected void UpdateAttackEffect() {
			if (m_AttackEffect == null) {
				return;
			}
			if (m_AttackSocket == null) {
				m_AttackEffect.transform.parent = transform;
				m_AttackEffect.transform.localPosition = new Vector3(0f, 0f, 0.5f * m_vBounding.y);
			}
			else {
				m_AttackEffect.transform.parent = m_AttackSocket.transform;
				m_AttackEffect.transform.localPosition = Vector3.zero;
			}
			
			if (m_AvatarSkill != null && ((m_AvatarSkill.flags & 8) != 0)) {
				m_AttackEffect.transform.localRotation = Quaternion.identity;
			}
			else {
				m_AttackEffect.transform.localRotation = Quaternion.identity;
				if (m_Direction == Globe.Direction.Left) {
					m_AttackEffect.transform.localRotation = Quaternion.AngleAxis(180, new Vector3(0f, 1f, 0f));
				}
				else if (m_Direction == Globe.Direction.Forward) {
					m_AttackEffect.transform.localRotation = Quaternion.AngleAxis(90, new Vector3(0f, 1f, 0f));
				}
				else if (m_Direction == Globe.Direction.Backward) {
					m_AttackEffect.transform.localRotation = Quaternion.AngleAxis(-90, new Vector3(0f, 1f, 0f));
				}
			}
		}

		/// <summary>
		/// Fires only for skills with bit 2 and not while leisure is set. It hits with bare attack
		/// power, then spawns the hit effect, an optional terrain effect and the sound.
		/// </summary>
		protected void LaunchDeathSkill() {
			if ((m_nFlags & Flag.kLeisure) != 0) {
				return;
			}
			if (m_AvatarSkill == null || (m_AvatarSkill.flags & 2) == 0) {
				return;
			}
			
			AttackSystem.Data attackData = new AttackSystem.Data();
			attackData.attack = CalculationAttack();
			DoAttackAvatars(attackData);
			
			GameObject hitObject = MainSence.GetSenceObject(Context.kHitEffectMark, m_AvatarSkill.hitEffect);
			if (hitObject != null) {
				AnimationOwner ao = hitObject.GetComponent(typeof(AnimationOwner)) as AnimationOwner;
				if (ao != null) {
					ao.key = Context.kHitEffectMark + m_AvatarSkill.hitEffect;
					ao.destroyMethod = MainSence.DestroySenceObject;
					ao.Init(gameObject);
				}
				hitObject.transform.parent = MainSence.instance.m_EffectObjects;
				hitObject.transform.position = transform.position;
			}

			if (m_AvatarSkill.terrainEffect != -1) {
				GameObject terrainObject = Instantiate(Context.s_TerrainEffectPrefab[m_AvatarSkill.terrainEffect]) as GameObject;
				if (terrainObject != null) {
					terrainObject.transform.parent = MainSence.instance.space.transform;
					terrainObject.transform.position = transform.position;
				}
			}
			if (m_AvatarSkill.hitSound != 0 && SoundManager.Instance != null) {
				// Sound ids below 10 are padded to two digits, so 7 plays "s07" and 15 plays
				// "s15".
				if (m_AvatarSkill.hitSound < 10) {
					SoundManager.Instance.PlaySound("s0" + m_AvatarSkill.hitSound);
				}
				else {
					SoundManager.Instance.PlaySound("s" + m_AvatarSkill.hitSound);
				}
			}
		}
		
		/// <summary>
		/// Fires at a random target found by m_SearchEnemy; nothing is spent if no target exists,
		/// and a pooled object without a Bullet component is destroyed.
		/// </summary>
		protected void LaunchBullet() {
			List<Avatar> enemys = new List<Avatar>();
			m_SearchEnemy.Scan(ref enemys, m_bPlayer);
			if (enemys.Count == 0) {
				return;
			}
			
			Avatar enemy = enemys[UnityEngine.Random.Range(0, enemys.Count)];
			GameObject bulletObj = MainSence.GetSenceObject(Context.kBulletMark, m_AvatarSkill.bulletPrefab);
			if (bulletObj == null) {
				return;
			}
			Bullet bullet = bulletObj.GetComponent(typeof(Bullet)) as Bullet;
			if (bullet == null) {
				Destroy(bulletObj);
				return;
			}
			
			AttackSystem.Data attackData = new AttackSystem.Data();
			attackData.attack = CalculationAttack();
			attackData.hitEffect = m_AvatarSkill.hitEffect;
			attackData.bloodEffect = m_AvatarSkill.bloodEffect;
			attackData.hitSound = m_AvatarSkill.hitSound;
			
			Vector3 srcPos = transform.position + new Vector3(0f, 0f, 0.5f * m_vBounding.y);
			Vector3 tarPos = enemy.transform.position;
			// A slowed or nearly still target is aimed at its centre; a moving one is led by 0.6
			// units along its heading.
			if (enemy.m_Animator.speed <= 0.7f || enemy.CalculationSpeed() <= 0.1f) {
				tarPos += new Vector3(0f, 0f, 0.5f * enemy.m_vBounding.y);
			}
			else if (enemy.m_Direction == Globe.Direction.Left) {
				tarPos += new Vector3(-0.6f, 0f, 0.5f * enemy.m_vBounding.y);
			}
			else if (enemy.m_Direction == Globe.Direction.Right) {
				tarPos += new Vector3(0.6f, 0f, 0.5f * enemy.m_vBounding.y);
			}
			else if (enemy.m_Direction == Globe.Direction.Forward) {
				tarPos += new Vector3(0f, 0f, 0.5f * enemy.m_vBounding.y - 0.6f);
			}
			else if (enemy.m_Direction == Globe.Direction.Backward) {
				tarPos += new Vector3(0f, 0f, 0.5f * enemy.m_vBounding.y + 0.6f);
			}
			
			float fSpeed = m_fBulletSpeed;
			// Player bullets gain 0.1 speed per player, so speed 5 with 3 players becomes 5.3;
			// speeds of 0 or less are left as they are.
			if (m_bPlayer && fSpeed > 0f) {
				fSpeed += 0.1f * MainSence.instance.clientShell.playerCount;
			}
			bullet.Create(Context.kBulletMark + m_AvatarSkill.bulletPrefab, srcPos, tarPos, fSpeed, m_nAttackType, m_nAttackRange, attackData, m_bPlayer);
			
			if (m_AvatarSkill.launchSound != 0 && SoundManager.Instance != null) {
				if (m_AvatarSkill.launchSound < 10) {
					SoundManager.Instance.PlaySound("s0" + m_AvatarSkill.launchSound);
				}
				else {
					SoundManager.Instance.PlaySound("s" + m_AvatarSkill.launchSound);
				}
			}
		}

		/// <summary>
		/// Queues a waypoint for the next avatar only. It skips cells the follower already stands
		/// on and the same cell twice in a row, and does nothing at the tail.
		/// </summary>
		protected void SendDestination(int nGridX, int nGridZ) {
			if (m_Next != null) {
				if (m_Next.m_nGridX == nGridX && m_Next.m_nGridZ == nGridZ) {
					return;
				}
				if (m_Next.m_DestinationData.Count == 0) {
					Avatar.DestinationData destData;
					destData.nDestGridX = nGridX;
					destData.nDestGridZ = nGridZ;
					m_Next.m_DestinationData.Add(destData);
				}
				else {
					Avatar.DestinationData destData = m_Next.m_DestinationData[m_Next.m_DestinationData.Count - 1];
					if (destData.nDestGridX != nGridX || destData.nDestGridZ != nGridZ) {
						Avatar.DestinationData newDestData;
						newDestData.nDestGridX = nGridX;
						newDestData.nDestGridZ = nGridZ;
						m_Next.m_DestinationData.Add(newDestData);
					}
				}
			}
		}
		
		/// <summary>
		/// Sets the alpha of the first SpriteRenderer found in the debuff effect's hierarchy.
		/// </summary>
		protected void UpdateDebuffAlpha(float value) {
			if (m_DebuffEffect != null) {
				SpriteRenderer spriteRenderer = m_DebuffEffect.gameObject.GetComponentInChildren<SpriteRenderer>();
				if (spriteRenderer != null) {
					Color color = spriteRenderer.color;
					color.a = value;
					spriteRenderer.color = color;
				}
			}
		}
		
		/// <summary>
		/// Destroys the effect and restores normal animator speed, which undoes what StartupDebuff
		/// set.
		/// </summary>
		protected void ClearDebuff() {
			if (m_DebuffEffect != null) {
				Destroy(m_DebuffEffect);
				m_DebuffEffect = null;
			}
			m_Debuff = Context.Debuff.Unknown;
			if (m_Animator != null) {
				m_Animator.speed = 1f;
			}
		}
		
		/// <summary>
		/// Terrain and mutex bookkeeping hooks; the base versions record nothing, so occupancy
		/// exists only through subclass overrides.
		/// </summary>
		protected virtual void WriteInTerrain() {
		}
		
		protected virtual void WriteOutTerrain() {
		}
		
		protected virtual void WriteInMutexHolder() {
		}
		
		protected virtual void WriteOutMutexHolder() {
		}
		
		protected virtual void TestCollision() {
		}

		/// <summary>
		/// Reports blocked when there is no terrain, when no cells come back (for example past the
		/// edge), or when any target cell is an obstacle.
		/// </summary>
		protected bool TestObstacle() {
			if (m_ChunkTerrain == null) {
				return true;
			}
			List<ChunkTerrain.Grid> moveToGrids = new List<ChunkTerrain.Grid>();
			GetMoveToGrids(ref moveToGrids);
			if (moveToGrids.Count == 0) {
				return true;
			}
			for (int nIndex = 0; nIndex < moveToGrids.Count; nIndex++) {
				if (moveToGrids[nIndex].obstacle) {
					return true;
				}
			}
			return false;
		}

		protected virtual bool TestForward() {
			return true;
		}

		/// <summary>
		/// Commits the pending turn and starts moving. Forward maps to -z and Backward to +z, and
		/// the matching directional animation is played by enum index.
		/// </summary>
		protected virtual void DoChangeDirection() {
			m_State = State.Move;
			m_Direction = m_NextDirection;
			m_NextDirection = Globe.Direction.Unknown;
			if (m_Direction == Globe.Direction.Left) {
				m_vDirection = new Vector3(-1f, 0f, 0f);
			}
			else if (m_Direction == Globe.Direction.Right) {
				m_vDirection = new Vector3(1f, 0f, 0f);
			}
			else if (m_Direction == Globe.Direction.Forward) {
				m_vDirection = new Vector3(0f, 0f, -1f);
			}
			else if (m_Direction == Globe.Direction.Backward) {
				m_vDirection = new Vector3(0f, 0f, 1f);
			}
			SetAction(Globe.s_DirectionAction[(int)m_Direction]);

			WriteInMutexHolder();
		}

		/// <summary>
		/// Needs a non-empty queue. It heads along the axis with the larger offset, with ties going
		/// to z, so offX 2 and offZ -2 gives Forward. It returns -1 when already there (after
		/// popping), 0 when the heading is unchanged, and 1 after turning.
		/// </summary>
		protected int DoDestination() {
			int offX = m_DestinationData[0].nDestGridX - m_nGridX;
			int offZ = m_DestinationData[0].nDestGridZ - m_nGridZ;
			if (offX == 0 && offZ == 0) {
				m_DestinationData.RemoveAt(0);
				return -1;
			}

			Globe.Direction direction = Globe.Direction.Unknown;
			Vector3 vDirection = Vector3.zero;
			if (Mathf.Abs(offX) > Mathf.Abs(offZ)) {
				if (offX < 0) {
					direction = Globe.Direction.Left;
					vDirection = new Vector3(-1f, 0f, 0f);
				}
				else if (offX > 0) {
					direction = Globe.Direction.Right;
					vDirection = new Vector3(1f, 0f, 0f);
				}
			}
			else {
				if (offZ < 0) {
					direction = Globe.Direction.Forward;
					vDirection = new Vector3(0f, 0f, -1f);
				}
				else if (offZ > 0) {
					direction = Globe.Direction.Backward;
					vDirection = new Vector3(0f, 0f, 1f);
				}
			}

			if (direction == m_Direction) {
				return 0;
			}
			else {
				m_Direction = direction;
				m_vDirection = vDirection;
				SetAction(Globe.s_DirectionAction[(int)m_Direction]);
				UpdateAttackEffect();

				return 1;
			}
		}
		
		protected virtual void DoWait(float fTime) {
		}
		
		/// <summary>
		/// With an attack prefab, it spawns the effect and marks the skill launching; if no effect
		/// is available it returns before launch, so a later tick retries. Without a prefab, it
		/// fires a bullet and starts the cooldown at once.
		/// </summary>
		protected void DoAttack() {
			if (m_AvatarSkill.attackPrefab != -1) {
				m_AttackEffect = MainSence.GetSenceObject(Context.kAttackEffectMark, m_AvatarSkill.attackPrefab);
				if (m_AttackEffect == null) {				
					return;
				}
				m_AvatarSkill.launch = true;
				if (m_AvatarSkill.launchSound != 0 && SoundManager.Instance != null) {
					if (m_AvatarSkill.launchSound < 10) {
						SoundManager.Instance.PlaySound("s0" + m_AvatarSkill.launchSound);
					}
					else {
						SoundManager.Instance.PlaySound("s" + m_AvatarSkill.launchSound);
					}
				}
				AnimationOwner ao = (m_AttackEffect.GetComponent(typeof(AnimationOwner)) as AnimationOwner);
				if (ao != null) {
					// Unlike hit effects, this key is the bare prefab id with no mark added.
					ao.key = m_AvatarSkill.attackPrefab;
					ao.destroyMethod = MainSence.DestroySenceObject;
					ao.Init(gameObject);
				}
				UpdateAttackEffect();
			}
			else {
				LaunchBullet();
				OnFinishAttack();
			}
		}
		
		/// <summary>
		/// kSingle hits one random target, and kGroup hits each target with the full value. kShared
		/// splits CalculationAttack evenly, so 30 across 3 targets is 10 each.
		/// </summary>
		protected void DoAttackAvatars(AttackSystem.Data attackData) {
			List<Avatar> avatarList = new List<Avatar>();
			m_AttackEnemy.Scan(ref avatarList, m_bPlayer);
			if (avatarList.Count == 0) {
				return;
			}
			
			switch (m_nAttackType) {
			case Context.AttackType.kSingle:
				int nIndex = UnityEngine.Random.Range(0, avatarList.Count);
				avatarList[nIndex].Injury(attackData);
				break;
				
			case Context.AttackType.kShared:
				float attackValue = CalculationAttack();
				attackData.attack = attackValue / avatarList.Count;
				for (int index = 0; index < avatarList.Count; index++) {
					avatarList[index].Injury(attackData);
				}
				break;
			
			case Context.AttackType.kGroup:
				for (int index = 0; index < avatarList.Count; index++) {
					avatarList[index].Injury(attackData);
				}
				break;
			}
						
			if (SoundManager.Instance != null && attackData.hitSound != 0) {
				if (attackData.hitSound < 10) {
					SoundManager.Instance.PlaySound("s0" + attackData.hitSound);
				}
				else {
					SoundManager.Instance.PlaySound("s" + attackData.hitSound);
				}
			}
		}

		/// <summary>
		/// Scans with the side flag inverted relative to enemy scans and picks the living avatar
		/// with the lowest hit points. It then cures that avatar's whole chain from its leader, and
		/// always starts the cooldown afterwards.
		/// </summary>
		protected void DoCure() {
			List<Avatar> avatarList = new List<Avatar>();
			m_SearchEnemy.Scan(ref avatarList, !m_bPlayer);
			if (avatarList.Count == 0) {
				return;
			}
			
			Avatar target = null;
			for (int index = 0; index < avatarList.Count; index++) {
				if (avatarList[index].hp <= 0) {
					continue;
				}
				if (target == null) {
					target = avatarList[index];
				}
				else if (target.hp > avatarList[index].hp) {
					target = avatarList[index];
				}
			}
			
			if (target != null) {
				int nCured = 0;
				target = (target.flags & Flag.kLeader) != 0 ? target : target.leader;
				for(Avatar ava = target; ava != null; ava = ava.next) {
					if (ava.hp < ava.maxHp) {
						nCured++;
					}
				}
				// Splits attack power among injured members only, so 30 with 2 injured gives 15
				// each; OnCure then skips members already at full health.
				float fValue = m_fAttack / nCured;
				for (; target != null; target = target.next) {
					target.OnCure(fValue, m_AvatarSkill.hitEffect);
				}
			}

			OnFinishAttack();
		}
		
		protected virtual float CalculationAttack() {
			return m_fAttack;
		}
		
		protected virtual float CalculationDefense() {
			return 1f;
		}
		
		protected virtual float CalculationAttackInterval() {
			return m_fAttackInterval;
		}
		
		/// <summary>
		/// Base speed times catch-up multiplier times debuff multiplier, so 2 × 2 × 0.5 = 2.
		/// </summary>
		protected virtual float CalculationSpeed() {
			float fSpeedMultiple = m_Debuff == Context.Debuff.Unknown ? 1f : MainSence.instance.m_DebuffEffect[(int)m_Debuff];
			return m_fSpeed * m_fSpeedMultiples * fSpeedMultiple;
		}

		protected void GetLocalGrids(ref List<ChunkTerrain.Grid> grids) {
			if (m_ChunkTerrain != null) {
				m_ChunkTerrain.GetGrids(ref grids, m_nGridX, m_nGridZ, m_nLeftGrid, m_nRightGrid, 0, m_nVerticalGrid);
			}
		}
		
		/// <summary>
		/// Selects the strip just beyond the footprint on the travel side. With Start's values it
		/// starts at x-2 for Left, x+2 for Right, z-1 for Forward and z+3 for Backward. Its span
		/// along the other axis is the same one GetLocalGrids passes.
		/// </summary>
		protected void GetMoveToGrids(ref List<ChunkTerrain.Grid> grids) {
			switch (m_Direction) {
			case Globe.Direction.Left:
				m_ChunkTerrain.GetGrids(ref grids, m_nGridX - (m_nLeftGrid + 1), m_nGridZ, 0, 0, 0, m_nVerticalGrid);
				break;
				
			case Globe.Direction.Right:
				m_ChunkTerrain.GetGrids(ref grids, m_nGridX + (m_nRightGrid + 1), m_nGridZ, 0, 0, 0, m_nVerticalGrid);
				break;
				
			case Globe.Direction.Forward:
				m_ChunkTerrain.GetGrids(ref grids, m_nGridX, m_nGridZ - 1, m_nLeftGrid, m_nRightGrid, 0, 0);
				break;
				
			case Globe.Direction.Backward:
				m_ChunkTerrain.GetGrids(ref grids, m_nGridX, m_nGridZ + (m_nVerticalGrid + 1), m_nLeftGrid, m_nRightGrid, 0, 0);
				break;
			}
		}

		/// <summary>
		/// Marks the avatar dead, fires any death skill and spawns the death effect before
		/// unlinking.
		/// </summary>
		protected virtual void Die() {
			m_bDie = true;
			LaunchDeathSkill();
			GameObject dieObject = MainSence.GetSenceObject(Context.kDieEffectMark, 0);
			if (dieObject != null) {	
				dieObject.transform.parent = MainSence.instance.m_EffectObjects;
				dieObject.transform.position = transform.position;
			}
			
			Avatar follow = m_Next;
			// A leader kills its followers by re-reading m_Next, because each follower's Die
			// splices itself out. The leader's own GameObject is not destroyed here.
			if ((m_nFlags & Flag.kLeader) != 0) {
				while (follow != null) {
					follow.Die();
					follow = m_Next;
				}
			}
			else {
				// A middle member hands its cell and its remaining queue to the avatar behind it
				// so the path stays intact. It splices itself out and sets the rest to 1.5 speed
				// to close the gap.
				if (follow != null) {
					SendDestination(m_nGridX, m_nGridZ);
					for (int index = 0; index < m_DestinationData.Count; index++) {
						Avatar.DestinationData destData = m_DestinationData[index];
						SendDestination(destData.nDestGridX, destData.nDestGridZ);
					}
					m_DestinationData = null;
					follow.m_Prev = m_Prev;
					m_Prev.next = follow;
					while (follow != null) {
						follow.m_fSpeedMultiples = 1.5f;
						follow = follow.next;
					}
				}
				else {
					m_Prev.m_Next = null;
				}
				m_Prev = m_Next = null;
				Destroy(gameObject);
			}
			
			OnExitSpace();
		}

		protected virtual void OnEnterSence() {
		}
		
		protected virtual void OnProcessObstacle() {
		}
		
		// access method
		public int identity {	
			get {
				return m_nIdentity;
			}
		}
		
		public int type {
			get {
				return m_nType;
			}
		}
		
		public bool isPlayer {
			get {
				return m_bPlayer; 
			}
		}
		
		public bool isDie {
			get {
				return m_bDie;
			}
		}
		
		public State state {
			get {
				return m_State;
			}
			set {
				m_State = value;
			}
		}
		
		public int flags {
			get {
				return m_nFlags;
			}
			// Replaces the whole bitmask, including any running immunity bits.
			set {
				m_nFlags = value;
			}
		}
		
		public int buffColor {
			get {
				return m_nBuffColor;
			}
		}
		
		public Globe.Direction direction {
			get {
				return m_Direction;
			}
		}
		
		public float speed {
			get {
				return m_fSpeed; 
			}
		}
		
		public float hp {
			get {
				return m_fHitPoints;
			}
			// Not clamped; Tick calls Die on the next frame if this is at or below zero.
			set {
				m_fHitPoints = value;				
			}
		}
		
		public float maxHp {
			get {
				return m_fMaxHitPoints;
			}
			set {	
				m_fMaxHitPoints = value;				
			}
		}
		
		public float attack {
			get {
				return m_fAttack;
			}
		}
		
		public int scanMark {
			get {
				return m_nScanMark;
			}
			set {
				m_nScanMark = value;
			}
		}
		
		public int gridX {
			get {
				return m_nGridX;
			}
		}
		
		public int gridZ {
			get {
				return m_nGridZ;
			}
		}
		
		public ChunkTerrain terrain {
			get {
				return m_ChunkTerrain;
			}
			set {
				m_ChunkTerrain = value;
			} 
		}
		
		/// <summary>
		/// Set only by AddFollow, to the avatar it was called on; null for an avatar never added.
		/// </summary>
		public Avatar leader {
			get {
				return m_Leader;
			}
		}
		
		public Avatar prev {
			get {
				return m_Prev;
			}
			// Sets only this side of the link; callers keep the partner's next in step, as
			// AddFollow does.
			set {
				m_Prev = value;
			}
		}
		
		public Avatar next {
			get {
				return m_Next;
			}
			set {
				m_Next = value;
			}
		}
	}
}
