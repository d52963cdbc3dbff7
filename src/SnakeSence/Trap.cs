/*
 * Empty behaviour component: it holds no state, and Start and Update do nothing.
 */
using UnityEngine;

namespace SnakeSence
{
	public class Trap : MonoBehaviour
	{
		public Trap()
		{
		}
		
		private void Start()
		{
		}
		
		private void Update()
		{
		}
	}
}
