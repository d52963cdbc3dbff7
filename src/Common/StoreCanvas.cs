/*
 * Runs the coin store window. Show fades the window in and records the player's coin shortfall,
 * OnButtonClick starts a purchase through PlatformInterface, and OnPayCompleted records the
 * result. A pay message fades in and out around each purchase, while OnPayMessageAlpha and Update
 * step the shared wait flags through that sequence. Once the message is gone, the window hides
 * itself if the coins bought cover the shortfall. When Globe.s_bThirdPartyShop is set, the window
 * is bypassed and results are forwarded at once.
 */
using System;
using UnityEngine;

namespace Common {
    public class StoreCanvas : MonoBehaviour {
        protected const string kCommodityButton0 = "Button_Commodity0";
        protected const string kCommodityButton1 = "Button_Commodity1";
        protected const string kCommodityButton2 = "Button_Commodity2";
        protected const string kCommodityButton3 = "Button_Commodity3";

        /// <summary>
        /// Called with each pay result; OnPayCompleted treats 0 as success.
        /// </summary>
        [HideInInspector]
        public IntDelegate m_PayCompleted = null;
        [HideInInspector]
        public VoidDelegate m_HideEvent = null;

        protected bool m_bShow = false;
        /// <summary>
        /// While set, new purchases and Hide are refused.
        /// </summary>
        protected bool m_bWaitPay = false;
        /// <summary>
        /// True while the pay message is fading in, and false once Update has started fading it
        /// out.
        /// </summary>
        protected bool m_bPayMessage = false;
        /// <summary>
        /// A finished payment waiting for Update; it stays pending until m_bWaitPay is also set.
        /// </summary>
        protected bool m_bPayCompleted = false;
        protected int m_nPayResult = 0;

        /// <summary>
        /// Coins still missing at Show time; this is zero or negative if the player already has
        /// enough.
        /// </summary>
        protected int m_nMinBuyCoins = 0;
        /// <summary>
        /// Coins granted by the purchase in progress, added to m_nCurrentCoins only on result 0.
        /// </summary>
        protected int m_nBuyCoins = 0;
        protected int m_nCurrentCoins = 0;

        protected UISprite m_PayMessageSprite = null;
        protected UILabel m_PayMessageLabel = null;

        protected TweenAlpha m_TweenAlpha = null;
        protected TweenAlpha m_PayMessageAlpha = null;

        public StoreCanvas() :
            base() {

        }

        // Use this for initialization
        void Start() {
            m_TweenAlpha = GetComponent<TweenAlpha>();

            // The pay message and its label are optional; without the fade tween, ShowPayMessage
            // jumps straight to the completed state.
            UnityEngine.Transform pObj = transform.FindChild("PayMessage");
            if (pObj != null) {
                m_PayMessageSprite = pObj.GetComponent<UISprite>();
                m_PayMessageAlpha = pObj.GetComponent<TweenAlpha>();

                UnityEngine.Transform pObjLabel = pObj.transform.FindChild("Label");
                if (pObjLabel != null) {
                    m_PayMessageLabel = pObjLabel.GetComponent<UILabel>();
                }
            }

            // Moves each of the four commodity buttons' label and certain child sprites, with
            // offsets scaled to the screen size.
            for (int nIndex = 0; nIndex < 4; ++nIndex) {
                GameObject obj = GameObject.Find("Button_Commodity" + nIndex);
                UILabel label = obj.GetComponentInChildren<UILabel>();

                // For example, on an 897-pixel-wide screen getLocalWidth(24) is 12, so the label
                // offset is -12 on x.
                Vector3 labelOffset = new Vector3(-1.0f * getLocalWidth(24.0f), 0.0f, 0.0f);
                Globe.changePosition(label.transform, labelOffset);

                for (int i = 0; i < obj.transform.childCount; i++) {
                    UISprite sprite = obj.transform.GetChild(i).gameObject.GetComponent<UISprite>();

                    if (null == sprite) continue;

                    // CompareTo returns 0 for equal names, so this matches the sprite named "135";
                    // its x offset depends on the child index.
                    if (0 == "135".CompareTo(sprite.spriteName)) {
                        if (3 == i) {
                            Globe.changePosition(sprite.transform,
                                new Vector3(
                                    -1.0f * getLocalWidth(135.0f),
                                    -1.0f * getLocalHeight(3.0f)));
                        } else if (2 == i) {
                            Globe.changePosition(sprite.transform,
                                new Vector3(
                                    -1.0f * getLocalWidth(125.0f),
                                    -1.0f * getLocalHeight(3.0f)));
                        } else {
                            Globe.changePosition(sprite.transform,
                                new Vector3(
                                    -1.0f * getLocalWidth(127.0f),
                                    -1.0f * getLocalHeight(3.0f)));
                        }
                    }

                    if (0 == "137".CompareTo(sprite.spriteName)) {
                        Globe.changePosition(sprite.transform,
                            new Vector3(
                                -1.0f * getLocalWidth(90.0f),
                                0.0f));
                    } else if (0 == "138".CompareTo(sprite.spriteName)) {
                        Globe.changePosition(sprite.transform,
                            new Vector3(
                                -1.0f * getLocalWidth(90.0f),
                                0.0f));
                    } else if (0 == "139".CompareTo(sprite.spriteName)) {
                        Globe.changePosition(sprite.transform,
                            new Vector3(
                                -1.0f * getLocalWidth(90.0f),
                                0.0f));
                    } else if (0 == "140".CompareTo(sprite.spriteName)) {
                        Globe.changePosition(sprite.transform,
                            new Vector3(
                                -1.0f * getLocalWidth(90.0f),
                                0.0f));
                    }
                }
            }

            GameObject.Find(kCommodityButton0).GetComponentInChildren<UILabel>().text = "6.00";
            GameObject.Find(kCommodityButton1).GetComponentInChildren<UILabel>().text = "12.00";
            GameObject.Find(kCommodityButton2).GetComponentInChildren<UILabel>().text = "20.00";
            GameObject.Find(kCommodityButton3).GetComponentInChildren<UILabel>().text = "30.00";
        }

        // Update is called once per frame
        void Update() {
            // Both flags must hold, so a completion that arrives before OnPayMessageAlpha has set
            // m_bWaitPay waits here.
            if (m_bPayCompleted && m_bWaitPay) {
                m_bPayCompleted = false;

                // With a message tween, m_bPayMessage goes false and the fade-out starts, so the
                // next OnPayMessageAlpha call ends the wait. Without a tween, the wait ends here.
                if (m_PayMessageAlpha != null) {
                    m_bPayMessage = false;
                    m_PayMessageAlpha.PlayReverse();
                }
                else {
                    m_bWaitPay = false;

                    // For example, a shortfall of 10000 and one 10000-coin purchase with result 0
                    // give 10000 >= 10000, so the window closes.
                    if (m_nCurrentCoins >= m_nMinBuyCoins) {
                        Hide();
                    }
                }

                if (m_PayCompleted != null) {
                    m_PayCompleted(m_nPayResult);
                }
            }
        }

        public void Show(int nMinCoins) {
            if (Globe.s_bThirdPartyShop) {
                PlatformInterface.ShowThirdPartyShop();
            }
            else {
                m_bShow = true;

                // For example, nMinCoins of 15000 with 5000 coins held gives a shortfall of 10000.
                m_nMinBuyCoins = nMinCoins - PlayerData.instance.coin;
                m_nCurrentCoins = 0;

                if (m_TweenAlpha != null) {
                    m_TweenAlpha.PlayForward();
                }
            }
        }

        public void Hide() {
            if (m_bWaitPay)
                return;

            m_bShow = false;

            if (m_TweenAlpha != null) {
                m_TweenAlpha.PlayReverse();
            }

            if (m_HideEvent != null) {
                m_HideEvent();
            }

            if (SoundManager.Instance != null) {
                SoundManager.Instance.PlaySound("s56");
            }
        }

        public void TryHide() {
            // Closes only once the pay message is fully transparent.
            if (m_PayMessageSprite.alpha != 0.0f) {
                return;
            }

            Hide();
        }

        public void OnPayCompleted(int nResult) {
            m_nPayResult = nResult;

            // In third-party mode the result goes straight to the callback and no coins are
            // counted here.
            if (Globe.s_bThirdPartyShop) {
                if (m_PayCompleted != null) {
                    m_PayCompleted(m_nPayResult);
                }
            }
            else {
                m_bPayCompleted = true;

                if (m_nPayResult == 0) {
                    m_nCurrentCoins = m_nCurrentCoins + m_nBuyCoins;
                }
            }
        }

        public void OnButtonClick(GameObject obj) {
            // Clicks during a pending payment are ignored.
            if (m_bWaitPay) {
                return;
            }

            // Each button sets the coin amount to credit, then asks the platform to pay for
            // commodity index 0 to 3. Nothing starts when ShowPayMessage refuses.
            if (obj.name == kCommodityButton0) {
                if (ShowPayMessage()) {
                    m_nBuyCoins = 10000;
                    PlatformInterface.PayCommodity(0);
                }
            }
            else if (obj.name == kCommodityButton1) {
                if (ShowPayMessage()) {
                    m_nBuyCoins = 33000;
                    PlatformInterface.PayCommodity(1);
                }
            }
            else if (obj.name == kCommodityButton2) {
                if (ShowPayMessage()) {
                    m_nBuyCoins = 120000;
                    PlatformInterface.PayCommodity(2);
                }
            }
            else if (obj.name == kCommodityButton3) {
                if (ShowPayMessage()) {
                    m_nBuyCoins = 250000;
                    PlatformInterface.PayCommodity(3);
                }
            }
        }

        /// <summary>
        /// Two-phase handler. Called while the message is fading in, it opens the wait. Called
        /// after Update has started the fade-out, it ends the wait and hides the window if enough
        /// coins were bought.
        /// </summary>
        public void OnPayMessageAlpha() {
            if (m_bPayMessage) {
                m_bWaitPay = true;
            }
            else {
                m_bWaitPay = false;

                if (m_nCurrentCoins >= m_nMinBuyCoins) {
                    Hide();
                }
            }
        }

        protected bool ShowPayMessage() {
            // A message that is still visible (alpha not 0) has not finished fading out, so the
            // purchase is refused.
            if (m_PayMessageSprite.alpha != 0.0f) {
                return false;
            }

            if (m_PayMessageAlpha != null) {
                m_bPayMessage = true;
                m_PayMessageAlpha.PlayForward();

                if (m_PayMessageLabel != null) {
                    m_PayMessageLabel.text = "Waitting to pay!";
                }
            }
            else {
                // Without a message tween, the purchase is marked both pending and completed at
                // once, so the next Update finishes it.
                m_bWaitPay = true;
                m_bPayCompleted = true;
            }

            return true;
        }

        public bool isShow {
            get { return m_bShow; }
        }

        /// <summary>
        /// Both scale a length from a 1794 x 1080 reference to the current screen; for example,
        /// getLocalHeight(3) on a 540-pixel-tall screen is 1.5.
        /// </summary>
        public float getLocalHeight(float val) { return (Screen.height * val) / 1080f; }

        public float getLocalWidth(float val) { return (Screen.width * val) / 1794f; }

        public delegate void IntDelegate(int nResult);

        public delegate void VoidDelegate();
    }
}
