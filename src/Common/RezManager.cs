/*
 * Downloads one asset bundle at startup and serves named assets from it. Awake registers the
 * single instance, keeps it across scene loads and starts the LoadResources coroutine. Callers
 * poll isLoading and then call LoadResource, which returns null until the bundle exists or when
 * the download failed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Common {
    public class RezManager : MonoBehaviour {
        protected static readonly string s_ResourceBundle = Globe.kAssetsURL + "resources.bat";

        protected static RezManager s_Instance = null;

        protected RezManager() :
            base() {
            m_bLoading = true;
        }

	    // Use this for initialization
	    void Awake () {
            // The last Awake wins: a second RezManager replaces the static instance.
            s_Instance = this;

            DontDestroyOnLoad(this);

            StartCoroutine(LoadResources());
	    }

        public UnityEngine.Object LoadResource(string name, Type type) {
            // Only the last path segment is used, so "Prefabs/RezManager" becomes "RezManager".
            int index = name.LastIndexOf('/');
            if (index != -1) {
                name = name.Substring(index + 1);
            }

            return m_AssetBundle != null ? m_AssetBundle.Load(name, type) : null;
        }

        protected System.Collections.IEnumerator LoadResources() {
            WWW assetData = new WWW(s_ResourceBundle);

            yield return assetData;

            // A failed download leaves no bundle: the loading still ends, and each resource loads as missing.
            if (string.IsNullOrEmpty(assetData.error)) {
                byte[] bufferData = assetData.bytes;
                AssetBundleCreateRequest assetRequest = AssetBundle.CreateFromMemory(bufferData);
                yield return assetRequest;
                m_AssetBundle = assetRequest.assetBundle;
            }
            assetData.Dispose();

            // Waits one more frame before clearing the loading flag.
            yield return 0;

            m_bLoading = false;
        }

        public bool isLoading {
            get { return m_bLoading; }
        }

        public static RezManager instance {
            get { return s_Instance; }
        }

        protected bool m_bLoading = true;

        protected AssetBundle m_AssetBundle = null;
	}
}
