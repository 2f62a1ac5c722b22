/*
 * Empty MonoBehaviour that adds no behaviour; attaching it only marks a GameObject.
 */
using UnityEngine;

public class WIPButton : MonoBehaviour
{
}
