// Stands in for the engine's "TutorialSence" scene file (not written): the stage's set-up
// (Stage.cs) with the tutorial's canvas, its dialogs and swipe prompts with their texts
// (TutorialText, tables.md 5) and the "SlideTips" anchor of the finger hint, with buttons and
// tweens joined the way the scene joins them (gaps.md E).
using SnakeSence;
using UnityEngine;
using Info = Common.Globe.GlobeInformation;

namespace Host
{
    public static partial class Scenes
    {
        static void Tutorial()
        {
            GameObject ui;
            SnakeSence.MainSence sence = StageBuild(out ui);
            TutorialCanvas canvas = sence.m_TutorialCanvas = Build.Child<TutorialCanvas>("TutorialCanvas", ui);

            // Dialogs: the end of a dialog's tween marks it shown; its button plays the tween back,
            // whose end goes on to the next step (OnNextTutorial).
            canvas.m_IntroductionScale = TutorialDialog<TweenScale>("Introduction", canvas, g => canvas.CloseIntroduction(),
                Info.IntroductionArray, Info.IntroductionOperation, Info.IntroductionGrowArray);
            canvas.m_SenceIntroductionAlpha = TutorialDialog<TweenAlpha>("SenceIntroduction", canvas, g => canvas.CloseSenceIntroduction(),
                Info.AvoidWalls, Info.IntroductionWalls);
            canvas.m_AttackTipsAlpha = TutorialDialog<TweenAlpha>("AttackTips", canvas, g => canvas.HideAttackTips(), Info.AttackTips);
            // Found by the canvas itself under this name.
            TutorialDialog<TweenAlpha>("AttackEnhancement", canvas, g => canvas.HideAttackEnhancement(), Info.AttackEnhancement);
            canvas.m_GoodJobAlpha = TutorialDialog<TweenAlpha>("GoodJob", canvas, g => canvas.HideGoodJob(), Info.GoodJob);
            canvas.m_EndTutorialScale = TutorialDialog<TweenScale>("EndTutorial", canvas, g => canvas.HideEndTutorial(), Info.EndTutorial, Info.EndTutorial_0);

            // Swipe prompts: shown and closed by the code as the swipe comes, no step of their own.
            canvas.m_SwipeRightAlpha = TutorialPrompt(canvas.gameObject, Info.SwipeRight);
            canvas.m_SwipeDownAlpha = TutorialPrompt(canvas.gameObject, Info.SwipeDown);
            // The finger hint ("shouzhi", missing art) is put under it.
            Build.Obj("SlideTips", ui);
        }

        /// <summary>
        /// A dialog: a panel with its texts, grown in (a board of no size is not seen) or faded in
        /// by its tween, and its button. It is seen, and its button there to tap, from the end of
        /// its opening to the end of its closing.
        /// </summary>
        static T TutorialDialog<T>(string name, TutorialCanvas canvas, UIEventListener.VoidDelegate onClick, params Info[] texts) where T : UITweener
        {
            GameObject board = Build.Obj(name, canvas.gameObject);
            UIPanel panel = board.AddComponent<UIPanel>();
            panel.alpha = 0f;
            foreach (Info text in texts)
            {
                TutorialText(board, text);
            }
            GameObject button = Build.Button(name + "Button", board, onClick).gameObject;
            button.SetActive(false);
            T tween = Build.Tween<T>(board, 0.3f);
            EventDelegate.Add(tween.onFinished, () =>
            {
                panel.alpha = tween.isForward ? 1f : 0f;
                button.SetActive(tween.isForward);
            });
            if (tween is TweenAlpha)
            {
                (tween as TweenAlpha).from = 0f;
            }
            else
            {
                board.transform.localScale = (tween as TweenScale).from = Vector3.zero;
            }
            EventDelegate.Add(tween.onFinished, canvas.OnNextTutorial);
            return tween;
        }

        /// <summary>A text hidden until the code fades it in.</summary>
        static TweenAlpha TutorialPrompt(GameObject parent, Info text)
        {
            UILabel label = TutorialText(parent, text);
            label.alpha = 0f;
            return Build.Fade(label.gameObject, 0f, 1f, 0.3f);
        }

        /// <summary>A label that shows that text of the tables (its name: the text's, then "Text").</summary>
        static UILabel TutorialText(GameObject parent, Info text)
        {
            UILabel label = Build.Label(text + "Text", parent);
            label.gameObject.AddComponent<TutorialText>().m_SelfText = text;
            return label;
        }
    }
}
