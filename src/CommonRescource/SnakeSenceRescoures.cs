/*
 * A scene resource holder with no data or load step of its own.
 */
using UnityEngine;

namespace CommonRescource
{
    public class SnakeSenceRescoures : BaseSystem
    {
    }
}
