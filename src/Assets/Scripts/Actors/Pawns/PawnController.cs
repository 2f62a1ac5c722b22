/*
 * Abstract input source that a Pawn polls in ReadInput. Subclasses supply each input, and the Pawn
 * setter keeps the pawn's back link in step with this controller.
 */
using UnityEngine;

public abstract class PawnController : MonoBehaviour
{
    #region Variables

    private Pawn _pawn;

    #endregion

    #region Properties

    public abstract InputSource Source { get; }

    /// <summary>
    /// Reassigning detaches the previous pawn's link before attaching the new one, and null just
    /// detaches. The equality check stops a same-value assignment from clearing and resetting the
    /// link.
    /// </summary>
    public virtual Pawn Pawn
    {
        get { return _pawn; }
        set
        {
            if (_pawn == value)
                return;

            if (_pawn)
                _pawn.PawnController = null;

            _pawn = value;

            if (_pawn)
                _pawn.PawnController = this;
        }
    }

    public abstract Vector2 InputMove { get; }
    public abstract Vector2 InputAimPosition { get; }

    public abstract bool InputJumpDown { get; }
    public abstract bool InputJumpHeld { get; }
    public abstract bool InputJumpUp { get; }

    public abstract bool InputInteractDown { get; }
    public abstract bool InputInteractHeld { get; }
    public abstract bool InputInteractUp { get; }

    public abstract bool InputFireDown { get; }
    public abstract bool InputFireHeld { get; }
    public abstract bool InputFireUp { get; }

    public abstract bool InputFireAltDown { get; }
    public abstract bool InputFireAltHeld { get; }
    public abstract bool InputFireAltUp { get; }

    public abstract bool InputQuickEquip { get; }
    public abstract bool InputWeaponNext { get; }
    public abstract bool InputWeaponPrev { get; }
    public abstract bool InputWeaponReload { get; }

    public BasePlayerInfo PlayerInfo
    {
        get;
        set;
    }

    /// <summary>
    /// Zoom needs alt fire pressed or held and a pawn whose weapon can zoom.
    /// </summary>
    public bool ZoomMode { get { return (InputFireAltDown || InputFireAltHeld) && Pawn && Pawn.CanZoom; } }

    #endregion
}
