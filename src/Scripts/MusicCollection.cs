/*
 * Component with no fields and an empty Awake; CollectionManager only fetches it.
 */
using UnityEngine;

public class MusicCollection : MonoBehaviour
{
  #region Functions

  void Awake()
  {
  }

  #endregion
}
