using UnityEngine;
using System.Collections;
using Common;

namespace SenceSystem
{
    /// <summary>
    /// All sences must be inherited from this parent class
    /// </summary>
	public class SenceBase : MonoBehaviour 
	{
		
		/// <summary>
		/// Default handler does nothing; a scene that routes button touches here must override it.
		/// </summary>
		protected virtual void TouchEvent(GameObject btn)
		{
			
		}

        /// <summary>
        /// Subclass must be overridden the function, if the sence needs to dynamically load.
        /// <remark>If the sence has an interaction, it is unable to operate.</remark>
        /// </summary>
        /// <returns>always returning 0.</returns>
		protected virtual IEnumerator LoadData()
		{
			// Yields once so the caller's coroutine waits one frame before a derived loader runs.
			yield return 0;
		}

		/// <summary>
		/// Reverses the tweenPosition, swap of the beginning and end of movement. Make the rebound animation.
		/// </summary>
		/// <param name="_tween">Tween.</param>
		protected void ReverseTweenPosition(TweenPosition _tween)
		{
			// Activated first because a tween on an inactive object would not animate.
			_tween.gameObject.SetActive(true);
			
			// Swapping from and to before ResetToBeginning makes the next play run the reverse
			// path from the new start.
			Vector3 temp = _tween.to;
			_tween.to = _tween.from;
			_tween.from = temp;
			_tween.ResetToBeginning();
			_tween.enabled = true;
		}

		/// <summary>
		/// Reverses the tween alpha, swap of the beginning and end of transparency. Make the rebound animation.
		/// </summary>
		/// <param name="_tween">Tween.</param>
		protected void ReverseTweenAlpha(TweenAlpha _tween)
		{
			// Same swap as the position variant; the object is not activated here, so it must
			// already be active.
			float temp = _tween.to;
			_tween.to = _tween.from;
			_tween.from = temp;
			_tween.ResetToBeginning();
			_tween.enabled = true;
		}
	}
}
