/*
 * Waits for MainSence to exist and finish loading, then for its own terrain chunk to stop loading,
 * with one extra frame after each wait. It then registers itself with MainSence and starts its
 * background music when a track is named.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace SnakeSence
{
    public class ChunkSpace : MonoBehaviour
    {
        public string m_BackgroundMusic;

        public ChunkTerrain m_TerrainChunk;

        void Start()
        {
            StartCoroutine(this.LoadResources());
        }

        protected IEnumerator LoadResources()
        {
            // 等到加载结束
            while (MainSence.instance == null || MainSence.instance.isLoading)
            {
                yield return 0;
            }
            yield return 0;

            while (m_TerrainChunk != null && m_TerrainChunk.isLoading)
            {
                yield return 0;
            }
            yield return 0;

            // Registering puts the client shell into its loading state and makes this the active
            // space, which is what lets MainSence.Update start ticking; a second report from the
            // same space is ignored.
            MainSence.instance.OnPostLoadSpace(this);

            // 播放背景音乐
            if (SoundManager.Instance != null && m_BackgroundMusic.Length > 0)
            {
                SoundManager.Instance.PlayMusic(m_BackgroundMusic);
            }
        }
    }
}
