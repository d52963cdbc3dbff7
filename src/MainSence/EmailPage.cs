/*
 * Email page: on start it loads a logo texture into the EmailLogo UITexture. Its back button
 * returns to the character page with sound 56, while any other button name only plays sound 55.
 */
namespace MainSence
{
    using Common;
    using UnityEngine;

    public class EmailPage : BasePage
    {
        protected const string kBackButton = "EmailBack";
        protected const string kEmailLogo = "EmailLogo";

        private void Start()
        {
            UITexture component = GameObject.Find(EmailPage.kEmailLogo).GetComponent<UITexture>();
            if (component != null)
            {
                // The loaded resource is cast with as, so a result that is not a Texture assigns
                // null to mainTexture.
                component.mainTexture = RezManager.instance.LoadResource("Z-Texture/EmailLogo", typeof(Texture)) as Texture;
            }
        }

        public void OnButtonClick(GameObject btn)
        {
            int nSound = 55;
            switch (btn.name)
            {
                case kBackButton:
                    nSound = 56;
                    RootSence.instance.SwitchPage(RootSence.PageKey.Character);
                    break;
            }
            if (SoundManager.Instance != null)
            {
                SoundManager.Instance.PlaySound("s" + nSound);
            }
        }
    }
}
