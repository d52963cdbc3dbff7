using System.Collections.Generic;
using Common;
using UnityEngine;

namespace SnakeSence {
	/// <summary>
	/// A monster. HuntClient and TutorialClient load it from a MonsterAttributes row, set the
	/// leader flag on the team's head, give it the terrain and call OnEnterSpace. Followers join
	/// through AddFollow. The head walks the grid by itself. It turns at walls, at the grid's
	/// edges and in front of other guard teams, and now and then turns toward the player team.
	/// A guard attacks through its skill the way a hero does, is written into the guard lists of
	/// the cells it covers, and reports its death to the client shell. HuntClient.EnemyDeath
	/// passes the death on to SenceData.DoKillEnemy, which counts kills, coins, exp, score and
	/// combo.
	/// </summary>
	public class GuardAvatar : Avatar {
		/// <summary>
		/// Indexes into a MonsterAttributes row (with the id stripped). Where the two tables mean
		/// the same thing, the layout is the same as PlayerAvatar.Parameter (AvatarAttributes).
		///  0 type: Avatar.Type, 2 guard, 3 elite, 4 leader, 5 boss (HuntClient also reads it)
		///  1 detection type: BaseDetection.Type (1 = ThreeDirection), used by both detectors
		///  2 hit points, scaled by the stage's IClientShell.guardHP when that is set (> 0)
		///  3 attack per hit
		///  4 attack interval in ms
		///  5, 6 search detector params (for ThreeDirection, lanes of 3 * [5] cells)
		///  7 move speed in tenths of a unit per second. Followers take the head's speed.
		///  8 skill id: a SnakeAvatarSkills.dat row (AvatarSkill.Create)
		///  9 prefab number, "Z-Prefabs/avatar/Monsters/Monster" + N (read by the shells)
		///  10 damage ratio in % while immune to damage
		///  11, 12, 13 not read
		///  14, 15 first stage and end stage (exclusive), -1 = open (read by HuntClient)
		///  16, 17 not read
		///  18 attack type: Context.AttackType, 1 single, 2 shared, 3 group
		///  19 bullet speed in tenths of a unit per second; 0 = the bullet lands at once
		///  20, 21 attack detector params. [20] is also the bullet's range in cells.
		///  22 space identity, 23 appearances per run, 24 most alive at once (read by HuntClient)
		/// </summary>
		public struct Parameter {
			public const int kType				= 0;
			public const int kDetectionType		= 1;
			public const int kHitPoints			= 2;
			public const int kAttack			= 3;
			public const int kAttackInterval	= 4;
			public const int kSearchEnemyParam	= 5;
			public const int kSearchEnemyParam1	= 6;
			public const int kMoveStep			= 7;
			public const int kNormalSkill		= 8;
			public const int kDamageRatio		= 10;
			public const int kAttackType		= 18;
			public const int kBulletSpeed		= 19;
			public const int kAttackEnemyParam	= 20;
			public const int kAttackEnemyParam1	= 21;
		}

		// The head reconsiders its heading every kMinThinkTime to kMaxThinkTime seconds. On each
		// roll it turns toward the player team with kChaseRate %, turns to a random side with
		// kWanderRate %, and otherwise keeps going.
		protected const float kMinThinkTime		= 1f;
		protected const float kMaxThinkTime		= 2.5f;
		protected const int kChaseRate			= 40;
		protected const int kWanderRate			= 20;
		// A player team closer than this many cells across the heading is not worth a turn.
		protected const int kChaseMinGrids		= 3;
		// Pause between tries while a team that is entering stands in Wait.
		protected const float kWaitTime			= 0.3f;

		protected float m_fThinkTime = 0f;
		protected float m_fWaitTime = 0f;

		public GuardAvatar() {
			m_bPlayer = false;
		}

		protected override void Start() {
			base.Start();

			// Elites and bosses wear the guard aura. Both entries of s_GuardAuraPrefab name the
			// same prefab.
			int nAura = -1;
			if (m_nType == Type.kBoss) {
				nAura = 1;
			}
			else if (m_nType == Type.kElite) {
				nAura = 0;
			}
			if (nAura >= 0 && Context.s_GuardAuraPrefab != null && nAura < Context.s_GuardAuraPrefab.Length && Context.s_GuardAuraPrefab[nAura] != null) {
				m_AvatarBuff = Instantiate(Context.s_GuardAuraPrefab[nAura]) as GameObject;
				if (m_AvatarBuff != null) {
					m_AvatarBuff.transform.parent = m_SpriteTransform != null ? m_SpriteTransform : transform;
					m_AvatarBuff.transform.localPosition = Vector3.zero;
					m_AvatarBuff.transform.localRotation = Quaternion.identity;
				}
			}
		}

		public override void Load(int nIdentity, int[] avatarData) {
			base.Load(nIdentity, avatarData);

			m_nType = avatarData[Parameter.kType];
			m_fDamageRatio = 0.01f * avatarData[Parameter.kDamageRatio];
			m_nAttackType = avatarData[Parameter.kAttackType];
			m_nAttackRange = avatarData[Parameter.kAttackEnemyParam];
			m_fBulletSpeed = 0.1f * avatarData[Parameter.kBulletSpeed];

			// The stage scales guard HP (CheckpointData [11]/[12], in %). The tutorial never sets
			// it, so a scale of 0 means the row's value is used as it is.
			float fScale = 1f;
			if (MainSence.instance != null && MainSence.instance.clientShell != null && MainSence.instance.clientShell.guardHP > 0f) {
				fScale = MainSence.instance.clientShell.guardHP;
			}
			m_fHitPoints = fScale * avatarData[Parameter.kHitPoints];
			m_fMaxHitPoints = m_fHitPoints;
			m_fAttack = 1f * avatarData[Parameter.kAttack];
			// In ms. Cooling starts full, so the first attack waits one interval.
			m_fAttackInterval = 0.001f * avatarData[Parameter.kAttackInterval];
			m_fCoolingTime = m_fAttackInterval;
			m_fSpeed = 0.1f * avatarData[Parameter.kMoveStep];
			m_AvatarSkill = AvatarSkill.Create(this, avatarData[Parameter.kNormalSkill]);
			m_SearchEnemy = BaseDetection.Create((BaseDetection.Type)avatarData[Parameter.kDetectionType], this, avatarData[Parameter.kSearchEnemyParam], avatarData[Parameter.kSearchEnemyParam1]);
			m_AttackEnemy = BaseDetection.Create((BaseDetection.Type)avatarData[Parameter.kDetectionType], this, avatarData[Parameter.kAttackEnemyParam], avatarData[Parameter.kAttackEnemyParam1]);

			// Avatar.Start sets the same footprint. The shells call OnEnterSpace before Start
			// runs, so the cells written at once must already cover the whole footprint.
			m_nLeftGrid = 1;
			m_nRightGrid = 1;
			m_nVerticalGrid = 2;

			m_fThinkTime = UnityEngine.Random.Range(kMinThinkTime, kMaxThinkTime);
		}

		/// <summary>
		/// Only the head decides where the team goes. Followers walk the head's waypoints. A
		/// frozen team makes no decisions.
		/// </summary>
		public override void Tick(float fTime) {
			if ((m_nFlags & Flag.kFollow) == 0 && m_fHitPoints > 0f && m_Debuff != Context.Debuff.Frozen) {
				// A head left in Standby with no turn to take tries again every tick, for
				// example while every way out is still blocked.
				if (m_State == State.Standby && m_NextDirection == Globe.Direction.Unknown) {
					OnProcessObstacle();
				}

				m_fThinkTime -= fTime;
				if (m_fThinkTime <= 0f) {
					m_fThinkTime = UnityEngine.Random.Range(kMinThinkTime, kMaxThinkTime);
					DoThink();
				}
			}
			base.Tick(fTime);
		}

		/// <summary>
		/// A new guard idles for MainSence.m_LeisureTime. During that time it blinks, does no
		/// harm in a collision (PlayerAvatar.TestCollision skips it), launches no attack and no
		/// death skill. The head also picks its first heading here: a free one, toward the player
		/// team on a chase roll.
		/// </summary>
		public override void OnEnterSpace(Vector3 vPosition) {
			base.OnEnterSpace(vPosition);

			if (MainSence.instance != null) {
				m_nFlags |= Flag.kLeisure;
				m_fLeisureTime = MainSence.instance.m_LeisureTime;
			}

			if ((m_nFlags & Flag.kFollow) == 0) {
				m_Direction = Globe.Direction.Unknown;
				m_NextDirection = ChooseDirection(false);
				if (m_NextDirection == Globe.Direction.Unknown) {
					// Walled in on every side: UpdateMove's EnterSence branch and DoWait keep
					// trying.
					m_NextDirection = (Globe.Direction)UnityEngine.Random.Range(0, 4);
				}
			}
		}

		protected override void SearchEnemy() {
			if ((m_nFlags & Flag.kLeisure) != 0 || m_State == State.EnterSence) {
				return;
			}
			if (m_SearchEnemy == null || m_AttackEnemy == null) {
				return;
			}

			List<Avatar> avatarList = new List<Avatar>();
			m_SearchEnemy.Scan(ref avatarList, m_bPlayer);
			for (int i = 0; i < avatarList.Count; i++) {
				if (avatarList[i].hp > 0f) {
					DoAttack();
					return;
				}
			}
		}

		protected override void WriteInTerrain() {
			List<ChunkTerrain.Grid> boundList = new List<ChunkTerrain.Grid>();
			GetLocalGrids(ref boundList);
			for (int i = 0; i < boundList.Count; i++) {
				boundList[i].AddGuard(this);
			}
		}

		protected override void WriteOutTerrain() {
			List<ChunkTerrain.Grid> boundList = new List<ChunkTerrain.Grid>();
			GetLocalGrids(ref boundList);
			for (int i = 0; i < boundList.Count; i++) {
				boundList[i].RemoveGuard(this);
			}
		}

		/// <summary>
		/// The head does not walk into another guard team. If one stands just beyond its footprint,
		/// a moving head stops in Standby and asks for a turn.
		/// </summary>
		protected override bool TestForward() {
			if (!IsGuardAhead(m_Direction)) {
				return true;
			}
			if (m_State == State.Move) {
				m_State = State.Standby;
				m_NextDirection = ChooseDirection(true);
			}
			return false;
		}

		/// <summary>
		/// The head is blocked by a wall or the grid's edge, or its queued turn is. It walks on
		/// if the way ahead has cleared. Otherwise it turns to a free side, or turns back when
		/// both sides are blocked.
		/// </summary>
		protected override void OnProcessObstacle() {
			if (m_Direction != Globe.Direction.Unknown && !IsBlocked(m_Direction) && !IsGuardAhead(m_Direction)) {
				m_State = State.Move;
				return;
			}
			m_NextDirection = ChooseDirection(true);
		}

		/// <summary>
		/// A head that is still entering faces a wall (UpdateMove's EnterSence branch). It waits
		/// a moment, then enters again with a free heading.
		/// </summary>
		protected override void DoWait(float fTime) {
			m_fWaitTime -= fTime;
			if (m_fWaitTime > 0f) {
				return;
			}
			m_fWaitTime = kWaitTime;

			m_Direction = Globe.Direction.Unknown;
			Globe.Direction direction = ChooseDirection(false);
			if (direction != Globe.Direction.Unknown) {
				m_NextDirection = direction;
				m_State = State.EnterSence;
			}
		}

		/// <summary>
		/// Each guard of the team reports its own death. A head's death takes its followers with
		/// it (Avatar.Die), and each of them reports too, because HuntClient counts every member
		/// against its monster type's cap. The shell removes and destroys the head itself.
		/// </summary>
		protected override void Die() {
			if (m_bDie) {
				return;
			}
			base.Die();
			if (MainSence.instance != null && MainSence.instance.clientShell != null) {
				MainSence.instance.clientShell.EnemyDeath(this);
			}
		}

		/// <summary>
		/// A moving head with no turn queued turns on a roll: toward the player team, or to a
		/// random side. SetDirection accepts only a free side turn.
		/// </summary>
		protected void DoThink() {
			if (m_State != State.Move || m_NextDirection != Globe.Direction.Unknown) {
				return;
			}

			int nRoll = UnityEngine.Random.Range(0, 100);
			if (nRoll < kChaseRate) {
				Globe.Direction toward = TowardPlayer();
				if (toward != Globe.Direction.Unknown) {
					SetDirection(toward);
				}
			}
			else if (nRoll < kChaseRate + kWanderRate) {
				bool bFirst = UnityEngine.Random.Range(0, 2) == 0;
				if (m_Direction == Globe.Direction.Left || m_Direction == Globe.Direction.Right) {
					SetDirection(bFirst ? Globe.Direction.Forward : Globe.Direction.Backward);
				}
				else if (m_Direction == Globe.Direction.Forward || m_Direction == Globe.Direction.Backward) {
					SetDirection(bFirst ? Globe.Direction.Left : Globe.Direction.Right);
				}
			}
		}

		/// <summary>
		/// A free heading to take. The two sides come first: the one toward the player team
		/// first on a chase roll, otherwise in random order. Straight back comes next when
		/// bReverse is set. With no heading yet, all four are tried. A heading that leads into
		/// another guard team is taken only when nothing else is free. Unknown when every heading
		/// is walled.
		/// </summary>
		protected Globe.Direction ChooseDirection(bool bReverse) {
			List<Globe.Direction> directions = new List<Globe.Direction>();
			if (m_Direction == Globe.Direction.Left || m_Direction == Globe.Direction.Right) {
				directions.Add(Globe.Direction.Forward);
				directions.Add(Globe.Direction.Backward);
			}
			else if (m_Direction == Globe.Direction.Forward || m_Direction == Globe.Direction.Backward) {
				directions.Add(Globe.Direction.Left);
				directions.Add(Globe.Direction.Right);
			}
			else {
				directions.Add(Globe.Direction.Right);
				directions.Add(Globe.Direction.Forward);
				directions.Add(Globe.Direction.Left);
				directions.Add(Globe.Direction.Backward);
			}
			for (int i = directions.Count - 1; i > 0; i--) {
				int j = UnityEngine.Random.Range(0, i + 1);
				Globe.Direction swap = directions[i];
				directions[i] = directions[j];
				directions[j] = swap;
			}

			if (UnityEngine.Random.Range(0, 100) < kChaseRate) {
				int nIndex = directions.IndexOf(TowardPlayer());
				if (nIndex > 0) {
					Globe.Direction toward = directions[nIndex];
					directions.RemoveAt(nIndex);
					directions.Insert(0, toward);
				}
			}

			if (bReverse && m_Direction != Globe.Direction.Unknown) {
				directions.Add(Reverse(m_Direction));
			}

			for (int i = 0; i < directions.Count; i++) {
				if (!IsBlocked(directions[i]) && !IsGuardAhead(directions[i])) {
					return directions[i];
				}
			}
			for (int i = 0; i < directions.Count; i++) {
				if (!IsBlocked(directions[i])) {
					return directions[i];
				}
			}
			return Globe.Direction.Unknown;
		}

		/// <summary>
		/// The side turn that leads toward the player team's head. Across X while moving along Z,
		/// across Z while moving along X, or along the longer offset when there is no heading yet.
		/// Unknown when there is no player team or it is less than kChaseMinGrids cells away
		/// across the heading.
		/// </summary>
		protected Globe.Direction TowardPlayer() {
			if (MainSence.instance == null || MainSence.instance.clientShell == null) {
				return Globe.Direction.Unknown;
			}
			Avatar player = MainSence.instance.clientShell.player;
			if (player == null || player.isDie) {
				return Globe.Direction.Unknown;
			}

			int nOffsetX = player.gridX - m_nGridX;
			int nOffsetZ = player.gridZ - m_nGridZ;
			bool bAcrossX;
			if (m_Direction == Globe.Direction.Left || m_Direction == Globe.Direction.Right) {
				bAcrossX = false;
			}
			else if (m_Direction == Globe.Direction.Forward || m_Direction == Globe.Direction.Backward) {
				bAcrossX = true;
			}
			else {
				bAcrossX = Mathf.Abs(nOffsetX) > Mathf.Abs(nOffsetZ);
			}

			// Grid x grows to the Right. Grid z grows Backward, so Forward lowers it.
			if (bAcrossX) {
				if (Mathf.Abs(nOffsetX) < kChaseMinGrids) {
					return Globe.Direction.Unknown;
				}
				return nOffsetX > 0 ? Globe.Direction.Right : Globe.Direction.Left;
			}
			if (Mathf.Abs(nOffsetZ) < kChaseMinGrids) {
				return Globe.Direction.Unknown;
			}
			return nOffsetZ > 0 ? Globe.Direction.Backward : Globe.Direction.Forward;
		}

		/// <summary>
		/// Whether a wall or the grid's edge lies just beyond the footprint toward direction.
		/// Like SetDirection, it swaps m_Direction for a moment because TestObstacle reads it.
		/// </summary>
		protected bool IsBlocked(Globe.Direction direction) {
			if (direction == Globe.Direction.Unknown) {
				return true;
			}
			Globe.Direction before = m_Direction;
			m_Direction = direction;
			bool bBlocked = TestObstacle();
			m_Direction = before;
			return bBlocked;
		}

		/// <summary>
		/// Whether a living guard of another team stands just beyond the footprint toward
		/// direction. This team's own members never block it.
		/// </summary>
		protected bool IsGuardAhead(Globe.Direction direction) {
			if (m_ChunkTerrain == null || direction == Globe.Direction.Unknown) {
				return false;
			}
			List<ChunkTerrain.Grid> grids = new List<ChunkTerrain.Grid>();
			Globe.Direction before = m_Direction;
			m_Direction = direction;
			GetMoveToGrids(ref grids);
			m_Direction = before;

			Avatar head = TeamHead(this);
			for (int i = 0; i < grids.Count; i++) {
				List<Avatar> guards = grids[i].guardAvatar;
				for (int j = 0; j < guards.Count; j++) {
					Avatar guard = guards[j];
					if (guard != null && guard.hp > 0f && TeamHead(guard) != head) {
						return true;
					}
				}
			}
			return false;
		}

		protected static Avatar TeamHead(Avatar avatar) {
			return (avatar.flags & Flag.kFollow) != 0 && avatar.leader != null ? avatar.leader : avatar;
		}

		protected static Globe.Direction Reverse(Globe.Direction direction) {
			switch (direction) {
			case Globe.Direction.Left:
				return Globe.Direction.Right;
			case Globe.Direction.Right:
				return Globe.Direction.Left;
			case Globe.Direction.Forward:
				return Globe.Direction.Backward;
			case Globe.Direction.Backward:
				return Globe.Direction.Forward;
			}
			return Globe.Direction.Unknown;
		}
	}
}
