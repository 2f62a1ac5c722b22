/*
 * Common abstract base for scene-placed objects; it adds nothing to MonoBehaviour.
 */
using UnityEngine;

public abstract class SceneObject : MonoBehaviour
{
}
