/*
 * Each frame, turns the object so its forward axis points from the main camera to the object. The
 * chosen type can zero one component of that direction first. When there is no main camera, the
 * rotation is left unchanged.
 */
using UnityEngine;

namespace Common {
    public class Bilboard : MonoBehaviour {
        public enum Type {
            Always = 0,    // 全部朝着摄像机
            IgnoreX,       // 忽略X轴
            IgnoreY,       // 忽略Y轴
            IgnoreZ,       // 忽略Z轴
        }

        public Type m_Type;

        private void Start() {
        }

        private void Update() {
            if (Camera.main != null) {
                switch (m_Type) {
                    case Type.Always:
                        // The direction runs from the camera to the object, so the object's +Z
                        // always points away from the camera.
                        transform.forward = transform.position - Camera.main.transform.position;
                        break;
                    case Type.IgnoreX: {
                            Vector3 vDistance = transform.position - Camera.main.transform.position;
                            // With the x component zeroed, the object turns only in the YZ plane.
                            // For example, camera at (5,0,-10) and object at the origin give
                            // (-5,0,10), which becomes (0,0,10).
                            transform.forward = new Vector3(0.0f, vDistance.y, vDistance.z);
                            break;
                        }
                    case Type.IgnoreY: {
                            Vector3 vDistance = transform.position - Camera.main.transform.position;
                            // With y zeroed, the object stays upright. For example, (3,4,5)
                            // becomes (3,0,5), so only the heading follows the camera.
                            transform.forward = new Vector3(vDistance.x, 0.0f, vDistance.z);
                            break;
                        }
                    case Type.IgnoreZ: {
                            Vector3 vDistance = transform.position - Camera.main.transform.position;
                            transform.forward = new Vector3(vDistance.x, vDistance.y, 0.0f);
                            break;
                        }
                    default:
                        break;
                }
            }
        }
    }
}
