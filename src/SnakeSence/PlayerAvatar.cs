/*
 * Drives one player-side snake member. Load turns a row of integer parameters into scaled stats. A
 * member flagged kAlone stands on the map and is ticked through UpdateAlone until the player's
 * grid comes within 3 cells; DoFollow then links it into the chain. When a moving member hits
 * another living member, that member is cut out by CollisionHalo, made alone again and held behind
 * a halo timer before it can be collected. Attack, defence, interval and speed are all multiplied
 * by the shared scene data. Obstacle handling depends on the difficulty mode.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Common;

namespace SnakeSence
{
	public class PlayerAvatar : Avatar
	{
		/// <summary>
		/// Column indices into the avatar data row read by Load and by DebutCanvas.
		/// </summary>
		public struct Parameter
		{
			public const int kType = 0;

			public const int kDetectionType = 1;
			
			public const int kHitPoints = 2;
			
			public const int kAttack = 3;
			
			public const int kAttackInterval = 4;
			
			public const int kSearchEnemyParam = 5;
			
			public const int kMoveStep = 7;
			
			public const int kNormalSkill = 8;
			
			public const int kPrefab = 9;
			
			public const int kDamageRatio = 10;
			
			public const int kBuffColor = 11;
			
			public const int kNextLevel = 12;

			public const int kMinLevels = 12;

			public const int kMaxLevels = 13;			
			
			public const int kAppear = 14;
			
			public const int kNotAppear = 15;
			
			public const int kLevelExp = 16;
			
			public const int kLevelGold = 17;
			
			public const int kAttackType = 18;
			
			public const int kBulletSpeed = 19;
			
			public const int kAttackEnemyParam = 20;
		}
		
		/// <summary>
		/// Seconds a cut-out member waits under its hit halo before it shows its tips again and can
		/// be rejoined.
		/// </summary>
		protected const float kHitHaloTime = 5f;
		
		protected bool m_bHitHalo = false;
		
		protected float m_fHitHaloTime;
		
		protected GameObject m_HitHalo;
		
		protected GameObject m_CharacterTips;
		
		public PlayerAvatar()
		{
			this.m_bPlayer = true;

			this.m_bHitHalo = false;

			this.m_fHitHaloTime = 0f;
		}

		protected override void Start()
		{
			base.Start();

			// Buff colours are 1-based, so colour 2 uses aura prefab 1. Colour 0 or any value past
			// the prefab array leaves the avatar with no aura.
			int nIndex = this.m_nBuffColor - 1;
			if (nIndex >= 0 && nIndex < Context.s_PlayerAuraPrefab.Length)
			{
				this.m_AvatarBuff = (UnityEngine.Object.Instantiate(Context.s_PlayerAuraPrefab[nIndex]) as GameObject);
				if (this.m_AvatarBuff != null)
				{
					this.m_AvatarBuff.transform.parent = ((this.m_SpriteTransform != null) ? this.m_SpriteTransform : base.transform);
					this.m_AvatarBuff.transform.localRotation = Quaternion.identity;
					// The aura starts visible only for a standing alone avatar or a leader with
					// nothing following. Otherwise UpdateBuffObjects decides later.
					if ((this.m_nFlags & Flag.kAlone) != 0 || (this.m_Next == null && (this.m_nFlags & Flag.kLeader) != 0))
					{
						this.m_AvatarBuff.transform.localPosition = Vector3.zero;
						this.m_AvatarBuff.SetActive(true);
					}
					else
					{
						this.m_AvatarBuff.SetActive(false);
					}
				}
			}
			if ((this.m_nFlags & Flag.kAlone) != 0 && Context.s_CharacterTipsPrefab != null)
			{
				this.CreateCharacterTips();
			}
			this.UpdateBuffObjects();
		}
		
		/// <summary>
		/// Alone avatars skip the base Tick entirely and only wait to be collected.
		/// </summary>
		public override void Tick(float fTime)
		{
			if ((this.m_nFlags & Flag.kAlone) != 0)
			{
				this.UpdateAlone(fTime);
			}
			else
			{
				base.Tick(fTime);
			}
		}

		public override void Load(int nIdentity, int[] avatarData)
		{
			base.Load(nIdentity, avatarData);

			this.m_nType = avatarData[Parameter.kType];
			// Raw values are stored as integers and scaled here. A damage ratio of 150 becomes
			// 1.5, an attack interval of 800 becomes 0.8 seconds, and a move step of 5 becomes
			// 0.5.
			this.m_fDamageRatio = 0.01f * avatarData[Parameter.kDamageRatio];
			this.m_nBuffColor = avatarData[Parameter.kBuffColor];
			this.m_nAttackType = avatarData[Parameter.kAttackType];
			this.m_nAttackRange = avatarData[Parameter.kAttackEnemyParam];
			this.m_fBulletSpeed = 0.1f * avatarData[Parameter.kBulletSpeed];
			this.m_fHitPoints = 1f * avatarData[Parameter.kHitPoints];
			this.m_fMaxHitPoints = m_fHitPoints;
			this.m_fAttack = 1f * avatarData[Parameter.kAttack];
			this.m_fAttackInterval = 0.001f * avatarData[Parameter.kAttackInterval];
			// Cooling starts at a full interval, so the first attack waits one interval after
			// loading.
			this.m_fCoolingTime = this.m_fAttackInterval;
			this.m_fSpeed = 0.1f * avatarData[Parameter.kMoveStep];
			this.m_AvatarSkill = AvatarSkill.Create(this, avatarData[Parameter.kNormalSkill]);
			// Both detectors use the same detection type. Search uses columns kSearchEnemyParam
			// and 6, and attack uses kAttackEnemyParam and 21.
			this.m_SearchEnemy = BaseDetection.Create((BaseDetection.Type)avatarData[Parameter.kDetectionType], this, avatarData[Parameter.kSearchEnemyParam], avatarData[6]);
			this.m_AttackEnemy = BaseDetection.Create((BaseDetection.Type)avatarData[Parameter.kDetectionType], this, avatarData[Parameter.kAttackEnemyParam], avatarData[21]);
		}
		
		public void UpdateAlone(float fTime)
		{
			// While the halo timer runs, the avatar cannot be collected. When the timer expires it
			// only restores its aura, tips and appear effect, and the distance check starts on
			// later ticks.
			if (this.m_bHitHalo)
			{
				this.m_fHitHaloTime -= fTime;
				if (this.m_fHitHaloTime <= 0f)
				{
					this.m_bHitHalo = false;
					if (this.m_AvatarBuff != null)
					{
						this.m_AvatarBuff.transform.localPosition = Vector3.zero;
						this.m_AvatarBuff.SetActive(true);
					}
					if (this.m_HitHalo != null)
					{
						UnityEngine.Object.Destroy(this.m_HitHalo);
						this.m_HitHalo = null;
					}
					this.CreateCharacterTips();
					if (Context.s_AppearAnimationPrefab != null)
					{
						GameObject effect = (UnityEngine.Object.Instantiate(Context.s_AppearAnimationPrefab) as GameObject);
						if (effect != null)
						{
							effect.transform.parent = MainSence.instance.m_EffectObjects;
							effect.transform.position = base.transform.position;
						}
					}
				}
			}
			else
			{
				if (MainSence.instance.space != null && MainSence.instance.space.m_TerrainChunk != null)
				{
					int nGridX = MainSence.instance.space.m_TerrainChunk.GetGridX(base.transform.position);
					int nGridZ = MainSence.instance.space.m_TerrainChunk.GetGridZ(base.transform.position);
					int nFollowDistanceX = nGridX - MainSence.instance.clientShell.player.gridX;
					int nFollowDistanceZ = nGridZ - MainSence.instance.clientShell.player.gridZ;
					// The avatar joins only when it is at most 3 grid cells from the player on
					// both axes. An offset of (3, -2) joins, while (4, 0) does not.
					if (Mathf.Abs(nFollowDistanceX) <= 3 && Mathf.Abs(nFollowDistanceZ) <= 3)
					{
						this.DoFollow(MainSence.instance.clientShell.player);
						MainSence.instance.clientShell.playerCount++;
						if (this.m_CharacterTips != null)
						{
							UnityEngine.Object.Destroy(this.m_CharacterTips);
							this.m_CharacterTips = null;
						}
						ChunkTerrain.Grid grid = MainSence.instance.space.m_TerrainChunk.GetGrid(base.transform);
						if (grid != null)
						{
							// The avatar leaves the grid's alone list so the terrain no longer
							// treats it as a standing pickup.
							grid.RemoveAlone(this);
						}
						if (SoundManager.Instance != null)
						{
							SoundManager.Instance.PlaySound("s03");
						}
					}
				}
			}
		}
		
		public override void UpdateBuffObjects()
		{
			if (this.m_AvatarBuff != null)
			{
				bool bActive = false;
				// The aura shows when this colour's buff is active for the whole scene, when the
				// avatar is at either end of the chain, or when a neighbour shares its colour.
				if (MainSence.instance.senceData.IsActiveBuff(this.m_nBuffColor - 1) || this.m_Next == null || this.m_Prev == null || (this.m_Prev != null && this.m_Prev.buffColor == this.m_nBuffColor) || (this.m_Next != null && this.m_Next.buffColor == this.m_nBuffColor))
				{
					bActive = true;
					this.m_AvatarBuff.transform.localPosition = Vector3.zero;
				}
				this.m_AvatarBuff.SetActive(bActive);
			}
		}
		
		public override void StartupDebuff(Context.Debuff debuff, float fTime)
		{
			// While the speed bonus is active, every debuff is ignored.
			if (MainSence.instance.senceData.IsActiveBuff(BonusSystem.kSpeed))
			{
				return;
			}
			base.StartupDebuff(debuff, fTime);
		}
		
		public override void ActiveMagnet(float fTime, float fScale)
		{
			if (Context.s_ItemCirclePrefab[1] != null)
			{
				GameObject effect = UnityEngine.Object.Instantiate(Context.s_ItemCirclePrefab[1]) as GameObject;
				effect.transform.parent = base.transform;
				effect.transform.localPosition = Vector3.zero;
				effect.transform.localScale = new Vector3(fScale, fScale, fScale);
			}
		}
		
		/// <summary>
		/// Attacks are ignored entirely under kImmuneAttack. A leader that survives a hit gets 3
		/// seconds of that immunity, and any death clears the mission's isSecurityTeam flag.
		/// </summary>
		public override void Injury(AttackSystem.Data data)
		{
			if ((this.m_nFlags & Flag.kImmuneAttack) != 0)
			{
				return;
			}
			base.Injury(data);
			if (this.m_fHitPoints > 0f && (this.m_nFlags & Flag.kLeader) != 0)
			{
				this.m_nFlags |= Flag.kImmuneAttack;
				this.m_fImmuneAttackTime = 3f;
			}
			if (this.m_fHitPoints <= 0f)
			{
				PlayerData.instance.missionData.isSecurityTeam = false;
			}
			if ((this.m_nFlags & Flag.kImmuneDamage) != 0)
			{
				MainSence.instance.snakeCanvas.ShowMissTips(base.transform.position);
			}
		}
		
		/// <summary>
		/// Under kImmuneCollision no damage is taken, and a miss tip appears only when
		/// kImmuneDamage is also set.
		/// </summary>
		public override void CollisionInjury(float fAttack)
		{
			if ((this.m_nFlags & Flag.kImmuneCollision) == 0)
			{
				base.CollisionInjury(fAttack);
				if (this.m_fHitPoints <= 0f)
				{
					PlayerData.instance.missionData.isSecurityTeam = false;
				}
			}
			else if ((this.m_nFlags & Flag.kImmuneDamage) != 0)
			{
				MainSence.instance.snakeCanvas.ShowMissTips(base.transform.position);
			}
		}
		
		public override void OnEnterSpace(Vector3 vPosition)
		{
			base.OnEnterSpace(vPosition);
			MainSence.instance.senceData.UpdateCharacters();
		}
		
		public override void OnExitSpace()
		{
			base.OnExitSpace();
			// Death is reported only at zero hit points, so CollisionHalo, which calls this with
			// the avatar still alive, does not count as a death.
			if (this.m_fHitPoints <= 0f)
			{
				MainSence.instance.clientShell.CharacterDeaths(this.m_nIdentity);
			}
			MainSence.instance.senceData.UpdateCharacters();
		}

		protected void CreateCharacterTips()
		{
			this.m_CharacterTips = (UnityEngine.Object.Instantiate(Context.s_CharacterTipsPrefab) as GameObject);
			if (this.m_CharacterTips != null)
			{
				this.m_CharacterTips.transform.parent = base.transform;
				this.m_CharacterTips.transform.localPosition = Vector3.zero;
			}
		}
		
		/// <summary>
		/// Cuts this member out of the chain and turns it back into a standing alone avatar. m_Prev
		/// must be non-null here, so this is meant for a member that has another avatar ahead of
		/// it.
		/// </summary>
		protected void CollisionHalo()
		{
			Avatar follow = this.m_Next;
			if (follow != null)
			{
				// Its own grid and each queued destination are passed through SendDestination
				// while the links are still intact.
				this.SendDestination(this.m_nGridX, this.m_nGridZ);
				for (int i = 0; i < this.m_DestinationData.Count; i++)
				{
					this.SendDestination(this.m_DestinationData[i].nDestGridX, this.m_DestinationData[i].nDestGridZ);
				}
				follow.prev = this.m_Prev;
				this.m_Prev.next = follow;
			}
			else
			{
				this.m_Prev.next = null;
			}
			// Every avatar behind the cut point gets collision immunity for the scene's protection
			// time.
			while (follow != null)
			{
				follow.StartupImmuneCollision(MainSence.instance.m_ProtectionTime);
				follow = follow.next;
			}
			this.m_State = Avatar.State.Standby;
			this.m_Direction = Globe.Direction.Unknown;
			this.m_NextDirection = Globe.Direction.Unknown;
			this.m_bHitHalo = true;
			this.m_fHitHaloTime = kHitHaloTime;
			// Clearing both links and the destination queue leaves the avatar unlinked, and the
			// halo flag makes UpdateAlone count down before it can rejoin.
			this.m_Prev = (this.m_Next = null);
			this.m_DestinationData.Clear();
			if (this.m_AvatarBuff != null)
			{
				this.m_AvatarBuff.SetActive(false);
			}
			this.m_HitHalo = (UnityEngine.Object.Instantiate(Context.s_HitHaloPrefab) as GameObject);
			if (this.m_HitHalo != null)
			{
				this.m_HitHalo.transform.parent = base.transform;
				this.m_HitHalo.transform.localPosition = Vector3.zero;
			}
			this.ClearDebuff();
			this.SetAction(Globe.s_DirectionAction[(int)Globe.Direction.Forward]);
			this.SetColor(new Vector4(1f, 1f, 1f, 1f));
			this.OnExitSpace();
			MainSence.instance.clientShell.DropAvatar(this);
		}
		
		/// <summary>
		/// One living avatar in the search result is enough to trigger a single DoAttack. Dead
		/// entries alone do nothing.
		/// </summary>
		protected override void SearchEnemy()
		{
			if (this.m_SearchEnemy != null)
			{
				List<Avatar> avatarList = new List<Avatar>();
				this.m_SearchEnemy.Scan(ref avatarList, this.m_bPlayer);
				if (avatarList.Count == 0)
				{
					return;
				}
				for (int i = 0; i < avatarList.Count; i++)
				{
					if (avatarList[i].hp > 0f)
					{
						this.DoAttack();
						return;
					}
				}
			}
		}
		
		protected override void WriteInTerrain()
		{
			List<ChunkTerrain.Grid> boundList = new List<ChunkTerrain.Grid>();
			base.GetLocalGrids(ref boundList);
			for (int i = 0; i < boundList.Count; i++)
			{
				boundList[i].AddPlayer(this);
			}
		}
		
		protected override void WriteOutTerrain()
		{
			List<ChunkTerrain.Grid> boundList = new List<ChunkTerrain.Grid>();
			base.GetLocalGrids(ref boundList);
			for (int i = 0; i < boundList.Count; i++)
			{
				boundList[i].RemovePlayer(this);
			}
		}
		
		/// <summary>
		/// A grid is claimed only when no player holds it, and WriteOutMutexHolder releases only
		/// grids this avatar holds, so another holder is never overwritten or cleared.
		/// </summary>
		protected override void WriteInMutexHolder()
		{
			List<ChunkTerrain.Grid> boundList = new List<ChunkTerrain.Grid>();
			base.GetMoveToGrids(ref boundList);
			for (int i = 0; i < boundList.Count; i++)
			{
				if (boundList[i].playerMutexHolder == null)
				{
					boundList[i].playerMutexHolder = this;
				}
			}
		}
		
		protected override void WriteOutMutexHolder()
		{
			List<ChunkTerrain.Grid> boundList = new List<ChunkTerrain.Grid>();
			base.GetMoveToGrids(ref boundList);
			for (int i = 0; i < boundList.Count; i++)
			{
				if (boundList[i].playerMutexHolder == this)
				{
					boundList[i].playerMutexHolder = null;
				}
			}
		}
		
		/// <summary>
		/// Nothing is tested while the avatar is collision-immune or while the shell is not
		/// running. Otherwise the method checks for at most one collision per call.
		/// </summary>
		protected override void TestCollision()
		{
			if ((this.m_nFlags & Flag.kImmuneCollision) != 0 || MainSence.instance.clientShell.state != IClientShell.State.Running)
			{
				return;
			}
			List<ChunkTerrain.Grid> boundList = new List<ChunkTerrain.Grid>();
			// Vertical movement scans the forward extent and horizontal movement scans the left
			// and right extents around the current grid.
			if (this.m_Direction == Globe.Direction.Backward || this.m_Direction == Globe.Direction.Forward)
			{
				this.m_ChunkTerrain.GetGrids(ref boundList, this.m_nGridX, this.m_nGridZ, 0, 0, 0, this.m_nVerticalGrid);
			}
			else
			{
				this.m_ChunkTerrain.GetGrids(ref boundList, this.m_nGridX, this.m_nGridZ, this.m_nLeftGrid, this.m_nRightGrid, 0, 0);
			}
			for (int i = 0; i < boundList.Count; i++)
			{
				for (int j = 0; j < boundList[i].playerAvatar.Count; j++)
				{
					PlayerAvatar playerAvatar = (boundList[i].playerAvatar[j] as PlayerAvatar);
					if (playerAvatar != this)
					{
						// Overlapping with its own next member is normal inside the chain. Any
						// other living, non-immune player member is cut out instead.
						if (playerAvatar != this.m_Next)
						{
							if (playerAvatar.hp > 0f && (playerAvatar.flags & Flag.kImmuneCollision) == 0)
							{
								playerAvatar.CollisionHalo();
								MainSence.instance.PlayShakeCamera(0.2f * this.m_vDirection, 18f, 0.3f);
								return;
							}
						}
					}
				}
				for (int j = 0; j < boundList[i].guardAvatar.Count; j++)
				{
					Avatar avatar = boundList[i].guardAvatar[j];
					if (avatar.hp > 0f && (avatar.flags & Flag.kLeisure) == 0)
					{
						// Both sides take the guard's max hit points as damage, and the guard is
						// hit only if this avatar survives. A guard flagged kLeisure is ignored.
						this.CollisionInjury(avatar.maxHp);
						if (this.m_fHitPoints > 0f)
						{
							avatar.CollisionInjury(avatar.maxHp);
						}
						return;
					}
				}
			}
		}
		
		/// <summary>
		/// Compares this colour's buff level before and after joining. If the level rose, the tip
		/// shows buffEffect times the new level: an effect of 5 at level 3 shows "15%".
		/// </summary>
		protected void DoFollow(Avatar followAvatar)
		{
			if (Context.s_JoinArrayPrefab != null)
			{
				GameObject effect = (UnityEngine.Object.Instantiate(Context.s_JoinArrayPrefab) as GameObject);
				if (effect != null)
				{
					effect.transform.parent = MainSence.instance.m_EffectObjects;
					effect.transform.position = base.transform.position + new Vector3(0f, 0f, 0.5f * this.m_vBounding.y);
				}
			}
			
			int nBuffColorIndex = this.m_nBuffColor - 1;
			int nBuffCurrentLevel = MainSence.instance.senceData.GetBuffLevel(nBuffColorIndex);
			
			// Clearing kAlone first stops Tick from routing this avatar through UpdateAlone again.
			this.m_nFlags &= ~Flag.kAlone;
			followAvatar.AddFollow(this);
			base.transform.parent = MainSence.instance.m_AvataMap;
			
			int nBuffNewLevel = MainSence.instance.senceData.GetBuffLevel(nBuffColorIndex);
			if (MainSence.instance.snakeCanvas != null && nBuffCurrentLevel < nBuffNewLevel)
			{
				int nBuffEffect = PlayerData.instance.missionData.buffEffect[nBuffColorIndex] * nBuffNewLevel;
				MainSence.instance.snakeCanvas.ShowBuffTips(this.m_nBuffColor - 1, nBuffEffect, MainSence.instance.clientShell.player.transform.position);
			}
			PlayerData.instance.missionData.isOneCharacter = false;
		}
		
		protected override float CalculationAttack()
		{
			return MainSence.instance.senceData.attack * base.CalculationAttack();
		}
		
		protected override float CalculationDefense()
		{
			return MainSence.instance.senceData.defense;
		}
		
		protected override float CalculationAttackInterval()
		{
			return this.m_fAttackInterval * MainSence.instance.senceData.attackInterval;
		}
		
		/// <summary>
		/// The leader always feels its debuff. A follower with more than 2 queued destinations
		/// moves at the plain scene speed, ignoring the debuff.
		/// </summary>
		protected override float CalculationSpeed()
		{
			float fDebuffEffect = ((this.m_Debuff == Context.Debuff.Unknown) ? 1f : MainSence.instance.m_DebuffEffect[(int)this.m_Debuff]);
			if ((this.m_nFlags & Flag.kLeader) != 0)
			{
				return this.m_fSpeedMultiples * MainSence.instance.senceData.speed * fDebuffEffect;
			}
			if (this.m_DestinationData.Count > 2)
			{
				return this.m_fSpeedMultiples * MainSence.instance.senceData.speed;
			}
			return this.m_fSpeedMultiples * MainSence.instance.senceData.speed * fDebuffEffect;
		}
		
		/// <summary>
		/// Picks a random turn at right angles to the current heading, weighted by the grid
		/// distance to each edge and stored as running totals. With gridZ 2 and m_GridZ 10 the list
		/// is [2, 10], so Random.Range(0, 10) turns forward on 0–1 (20%) and backward on 2–9 (80%).
		/// A side with zero distance is left out, and if both are zero m_NextDirection is
		/// unchanged.
		/// </summary>
		protected void DoTurn()
		{
			List<Globe.Direction> directionList = new List<Globe.Direction>();
			List<int> probabilityList = new List<int>();
			switch (this.m_Direction)
			{
			case Globe.Direction.Right:
			case Globe.Direction.Left:
			{
				int nForwardGrid = this.m_nGridZ;
				if (nForwardGrid != 0)
				{
					directionList.Add(Globe.Direction.Forward);
					probabilityList.Add(nForwardGrid);
				}
				int nBackwardGrid = this.m_ChunkTerrain.m_GridZ - this.m_nGridZ;
				if (nBackwardGrid != 0)
				{
					directionList.Add(Globe.Direction.Backward);
					probabilityList.Add(nForwardGrid + nBackwardGrid);
				}
				break;
			}
			case Globe.Direction.Forward:
			case Globe.Direction.Backward:
			{
				int nLeftGrid = this.m_nGridX;
				if (nLeftGrid != 0)
				{
					directionList.Add(Globe.Direction.Left);
					probabilityList.Add(nLeftGrid);
				}
				int nRightGrid = this.m_ChunkTerrain.m_GridX - this.m_nGridX;
				if (nRightGrid != 0)
				{
					directionList.Add(Globe.Direction.Right);
					probabilityList.Add(nLeftGrid + nRightGrid);
				}
				break;
			}
			}
			if (directionList.Count != 0)
			{
				int nProbability = UnityEngine.Random.Range(0, probabilityList[probabilityList.Count - 1]);
				for (int i = 0; i < probabilityList.Count; i++)
				{
					if (nProbability < probabilityList[i])
					{
						this.m_NextDirection = directionList[i];
						break;
					}
				}
			}
		}
		
		protected override void Die()
		{
			base.Die();
			if (Context.s_SoulPrefab != null)
			{
				GameObject effect = UnityEngine.Object.Instantiate(Context.s_SoulPrefab) as GameObject;
				effect.transform.parent = MainSence.instance.m_EffectObjects;
				effect.transform.position = base.transform.position;
			}
			if (SoundManager.Instance != null)
			{
				SoundManager.Instance.PlaySound("s59");
			}
		}
		
		protected override void OnEnterSence()
		{
			// When the last member of the chain enters, the scene's "PlayerPortal" object is told
			// to start closing.
			if (this.m_Next == null)
			{
				GameObject portalGameObject = GameObject.Find("PlayerPortal");
				if (portalGameObject != null)
				{
					portalGameObject.SendMessage("OnTryDestroy", SendMessageOptions.DontRequireReceiver);
				}
			}
		}
		
		/// <summary>
		/// When the shell is not running, the avatar only turns. Easy mode turns with no cost.
		/// Normal mode takes 30% of max hit points unless the avatar is damage-immune: at 100 max,
		/// 50 hit points drop to 20. Hard mode drops hit points to 0 unless damage immunity is set,
		/// which is then used up for one turn.
		/// </summary>
		protected override void OnProcessObstacle()
		{
			if (MainSence.instance.clientShell.state != IClientShell.State.Running)
			{
				this.DoTurn();
				return;
			}
			switch (MainSence.instance.clientShell.difficultyModes)
			{
			case IClientShell.DifficultyModes.Easy:
			{
				this.DoTurn();
				break;
			}
			case IClientShell.DifficultyModes.Normal:
			{
				if ((this.m_nFlags & Flag.kImmuneDamage) == 0)
				{
					this.m_fHitPoints -= 0.3f * this.m_fMaxHitPoints;
					if (this.m_HitPoints != null)
					{
						float fProgress = this.m_fHitPoints / this.m_fMaxHitPoints;
						// The bar's progress is clamped at 0 because the subtraction can take hit
						// points below zero.
						this.m_HitPoints.renderer.material.SetFloat("g_Progress", (fProgress < 0f) ? 0f : fProgress);
						this.m_fShowHitPoints = MainSence.instance.m_ShowHitPoints;
					}
				}
				else
				{
					MainSence.instance.snakeCanvas.ShowMissTips(base.transform.position);
				}
				this.DoTurn();
				break;
			}
			case IClientShell.DifficultyModes.Hard:
			{
				if ((this.m_nFlags & Flag.kImmuneDamage) == 0)
				{
					this.m_fHitPoints = 0f;
				}
				else
				{
					this.m_nFlags &= ~Flag.kImmuneDamage;
					this.DoTurn();
				}
				break;
			}
			}
			// The shake and sound play for every running mode, including Hard, where no turn is
			// taken.
			MainSence.instance.PlayShakeCamera(0.2f * this.m_vDirection, 18f, 0.3f);
			if (SoundManager.Instance != null)
			{
				SoundManager.Instance.PlaySound("s53");
			}
		}
	}
}
