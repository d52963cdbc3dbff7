using System.Collections.Generic;
using UnityEngine;

namespace SnakeSence {
	/// <summary>
	/// A shot on the bullet0..19 prefabs, taken from MainSence's 512 pool by Avatar.LaunchBullet.
	/// It flies in a straight line from start to end at its speed. On arrival it hits the other
	/// side's avatars within nAttackRange cells of the end point, as the attack type says, and
	/// then goes back to its pool. A player's bullet hits guards; a guard's bullet hits the player
	/// team. At identity rotation the art points along +x. The base class turns it to face the
	/// way it flies. AnimatorBullet instead keeps identity and plays a clip for each direction.
	/// </summary>
	public class Bullet : MonoBehaviour {
		protected int m_nKey = -1;
		protected Vector3 m_vStart;
		protected Vector3 m_vEnd;
		protected float m_fFlyTime = 0f;
		protected float m_fTotalTime = 0f;
		protected int m_nAttackType = 0;
		protected int m_nAttackRange = 0;
		protected bool m_bPlayer = false;
		protected bool m_bFlying = false;
		protected AttackSystem.Data m_AttackData = new AttackSystem.Data();

		/// <summary>
		/// nKey is the pool key the bullet returns under (512 + bullet prefab index). fSpeed is in
		/// units per second; 0 or less makes the bullet land on its first frame. attackData is
		/// copied, so the caller may reuse its own.
		/// </summary>
		public virtual void Create(int nKey, Vector3 vStart, Vector3 vEnd, float fSpeed, int nAttackType, int nAttackRange, AttackSystem.Data attackData, bool bPlayer) {
			m_nKey = nKey;
			m_vStart = vStart;
			m_vEnd = vEnd;
			m_nAttackType = nAttackType;
			m_nAttackRange = nAttackRange < 0 ? 0 : nAttackRange;
			m_bPlayer = bPlayer;
			m_AttackData.Reset();
			if (attackData != null) {
				attackData.Clone(ref m_AttackData);
			}

			Vector3 vPath = vEnd - vStart;
			float fDistance = (float)System.Math.Sqrt(vPath.x * vPath.x + vPath.y * vPath.y + vPath.z * vPath.z);
			m_fTotalTime = fSpeed > 0f ? fDistance / fSpeed : 0f;
			m_fFlyTime = 0f;
			m_bFlying = true;

			if (MainSence.instance != null && MainSence.instance.m_BulletObjects != null) {
				transform.parent = MainSence.instance.m_BulletObjects;
			}
			transform.position = vStart;
			// Turned about the up axis so that +x points along the path, the same way
			// Avatar.UpdateAttackEffect turns attack effects (180 = Left, 90 = Forward).
			float fAngle = (float)(System.Math.Atan2(-vPath.z, vPath.x) * 180.0 / System.Math.PI);
			transform.localRotation = Quaternion.AngleAxis(fAngle, Vector3.up);
		}

		protected virtual void Update() {
			if (!m_bFlying) {
				return;
			}

			// Runs on scaled time, so the pause canvas (timeScale 0) holds bullets in the air.
			m_fFlyTime += Time.deltaTime;
			if (m_fFlyTime >= m_fTotalTime) {
				m_bFlying = false;
				transform.position = m_vEnd;
				OnArrive();
				return;
			}
			transform.position = Vector3.Lerp(m_vStart, m_vEnd, m_fFlyTime / m_fTotalTime);
		}

		protected virtual void OnArrive() {
			DoAttackAvatars();
			ReturnToPool();
		}

		/// <summary>
		/// Hits the living enemies in the cells within m_nAttackRange of the end point. This
		/// follows Avatar.DoAttackAvatars: type 1 hits one at random, type 2 splits the attack
		/// evenly over all of them, type 3 hits each for the full attack, and other types deal
		/// nothing. Avatar.Injury shows the hit effect on each avatar hit. A shot that hits no one
		/// shows the effect where it lands. The hit sound plays once either way.
		/// </summary>
		protected void DoAttackAvatars() {
			MainSence sence = MainSence.instance;
			if (sence == null || sence.isLoading || sence.space == null || sence.space.m_TerrainChunk == null) {
				return;
			}

			ChunkTerrain terrain = sence.space.m_TerrainChunk;
			int nGridX = terrain.GetGridX(m_vEnd);
			int nGridZ = terrain.GetGridZ(m_vEnd);
			int minX = nGridX - m_nAttackRange;
			int maxX = nGridX + m_nAttackRange + 1;
			int minZ = nGridZ - m_nAttackRange;
			int maxZ = nGridZ + m_nAttackRange + 1;

			List<Avatar> found = new List<Avatar>();
			if (m_bPlayer) {
				terrain.GetGuardAvatar(ref found, minX, maxX, minZ, maxZ);
			}
			else {
				terrain.GetPlayerAvatar(ref found, minX, maxX, minZ, maxZ);
			}
			List<Avatar> avatarList = new List<Avatar>();
			for (int i = 0; i < found.Count; i++) {
				if (found[i] != null && found[i].hp > 0f && !avatarList.Contains(found[i])) {
					avatarList.Add(found[i]);
				}
			}

			if (avatarList.Count == 0) {
				CreateHitEffect(m_AttackData.hitEffect);
			}
			else {
				switch (m_nAttackType) {
				case Context.AttackType.kSingle:
					avatarList[UnityEngine.Random.Range(0, avatarList.Count)].Injury(m_AttackData);
					break;

				case Context.AttackType.kShared:
					AttackSystem.Data sharedData = new AttackSystem.Data();
					m_AttackData.Clone(ref sharedData);
					sharedData.attack = m_AttackData.attack / avatarList.Count;
					for (int index = 0; index < avatarList.Count; index++) {
						avatarList[index].Injury(sharedData);
					}
					break;

				case Context.AttackType.kGroup:
					for (int index = 0; index < avatarList.Count; index++) {
						avatarList[index].Injury(m_AttackData);
					}
					break;
				}
			}

			// Sound ids below 10 are zero-padded to two digits. 0 means no sound, and so does -1,
			// Data's default.
			int nSound = m_AttackData.hitSound;
			if (nSound > 0 && SoundManager.Instance != null) {
				if (nSound < 10) {
					SoundManager.Instance.PlaySound("s0" + nSound);
				}
				else {
					SoundManager.Instance.PlaySound("s" + nSound);
				}
			}
		}

		/// <summary>
		/// Shows a hit effect from the 256 pool where the bullet lands, set up the way
		/// Avatar.LaunchDeathSkill sets one up.
		/// </summary>
		protected void CreateHitEffect(int nEffect) {
			if (nEffect < 0) {
				return;
			}
			GameObject hitObject = MainSence.GetSenceObject(Context.kHitEffectMark, nEffect);
			if (hitObject != null) {
				Common.AnimationOwner ao = hitObject.GetComponent(typeof(Common.AnimationOwner)) as Common.AnimationOwner;
				if (ao != null) {
					ao.key = Context.kHitEffectMark + nEffect;
					ao.destroyMethod = MainSence.DestroySenceObject;
					ao.Init(gameObject);
				}
				hitObject.transform.parent = MainSence.instance.m_EffectObjects;
				hitObject.transform.position = m_vEnd;
			}
		}

		/// <summary>
		/// Returns the bullet to its pool. Without a pool key, or with no scene left, it is
		/// destroyed instead.
		/// </summary>
		protected void ReturnToPool() {
			m_bFlying = false;
			if (MainSence.instance != null && m_nKey >= 0) {
				MainSence.DestroySenceObject(m_nKey, gameObject);
			}
			else {
				Destroy(gameObject);
			}
			m_nKey = -1;
		}
	}
}
