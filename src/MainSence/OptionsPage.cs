/*
 * Options page: Start connects the music and sound sliders to SoundManager's volume setters and
 * restores their saved values from PlayerPrefs. Buttons return to the character page, load the
 * tutorial scene, or call the platform restore.
 */
namespace MainSence
{
    using Common;
    using UnityEngine;

    public class OptionsPage : BasePage
    {
        protected const string kBackButton = "OptionsBack";
        protected const string kOptionsTutorial = "OptionsTutorial";
        protected const string kOptionsRestore = "OptionsRestore";
        protected UISlider m_MusicSlider;
        protected UISlider m_SoundSlider;

        private void Start()
        {
            this.m_MusicSlider = GameObject.Find("MusicSlider").GetComponent<UISlider>();
            this.m_SoundSlider = GameObject.Find("SoundSlider").GetComponent<UISlider>();
            // Callbacks are registered before the saved values are applied, and each forwards its
            // slider's current value to SoundManager.
            EventDelegate.Add(this.m_MusicSlider.onChange, new EventDelegate.Callback(this.MusicChange));
            EventDelegate.Add(this.m_SoundSlider.onChange, new EventDelegate.Callback(this.SoundChange));
            // On a first run the keys are absent, so each slider keeps the value set in the scene.
            if (PlayerPrefs.HasKey("MusicVolume"))
            {
                this.m_MusicSlider.value = PlayerPrefs.GetFloat("MusicVolume");
            }
            if (PlayerPrefs.HasKey("SoundVolume"))
            {
                this.m_SoundSlider.value = PlayerPrefs.GetFloat("SoundVolume");
            }
        }

        public void OnButtonClick(GameObject btn)
        {
            // The back button plays sound 56; tutorial, restore and any other button play sound
            // 55.
            int nSound = 55;
            switch (btn.name)
            {
                case kBackButton:
                    nSound = 56;
                    RootSence.instance.SwitchPage(RootSence.PageKey.Character);
                    break;
                case kOptionsTutorial:
                    Application.LoadLevel(Globe.s_TutorialSence);
                    break;
                case kOptionsRestore:
                    PlatformInterface.Restore();
                    break;
            }
            if (SoundManager.Instance != null)
            {
                SoundManager.Instance.PlaySound("s" + nSound);
            }
        }

        /// <summary>
        /// SoundManager may not exist yet, so a null instance makes the slider change a no-op.
        /// </summary>
        protected void MusicChange()
        {
            if (SoundManager.Instance != null)
            {
                SoundManager.Instance.SetMusicVolume(this.m_MusicSlider.value);
            }
        }

        protected void SoundChange()
        {
            if (SoundManager.Instance != null)
            {
                SoundManager.Instance.SetSoundVolume(this.m_SoundSlider.value);
            }
        }

        private void Update()
        {
        }
    }
}
