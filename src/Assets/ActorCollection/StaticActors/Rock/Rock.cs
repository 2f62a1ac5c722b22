/*
 * Physics actor with no behaviour of its own beyond recycling itself on Awake.
 */
using UnityEngine;

public class Rock : PhysicActor
{
    #region Unity Methods

    protected override void Awake()
    {
        base.Awake();
        OnRecycle();
    }

    #endregion
}
