/*
 * Gathers the collection components that live on the same GameObject during Awake and exposes
 * them. IsInitialized turns true once they are fetched, and a missing component leaves its
 * property null.
 */
using UnityEngine;

public class CollectionManager : Singleton<CollectionManager>
{
  #region Functions

  private void Awake()
  {
    ActorCollection = GetComponent<ActorCollection>();
    PolygonCollection = GetComponent<PolygonCollection>();
    FXCollection = GetComponent<FXCollection>();
    MusicCollection = GetComponent<MusicCollection>();
    IsInitialized = true;
  }

  #endregion

  #region Public

  public bool IsInitialized { get; private set; }
  public ActorCollection ActorCollection { get; private set; }
  public PolygonCollection PolygonCollection { get; private set; }
  public FXCollection FXCollection { get; private set; }
  public MusicCollection MusicCollection { get; private set; }

  #endregion
}
