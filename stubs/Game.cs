/*
 * Stand-in for the game's own classes that the plug-in uses, in the global namespace as the game
 * has them: only the state behind the plug-in's calls, with no physics or networking.
 */
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

public class Inventory : MonoBehaviour
{
    public static Inventory instance;

    // The host adds the standard spots to this list.
    private readonly List<InventorySpot> spots = new List<InventorySpot>();

    private void Awake()
    {
        instance = this;
    }

    public List<InventorySpot> GetAllSpots()
    {
        return spots;
    }
}

public class InventorySpot : MonoBehaviour
{
    // Set by the host when it equips an item here.
    public ItemEquippable CurrentItem;

    public bool IsOccupied()
    {
        return CurrentItem != null && CurrentItem.IsEquipped();
    }
}

/// <summary>
/// The player's hand.
/// </summary>
public class PhysGrabber : MonoBehaviour
{
    public static PhysGrabber instance;

    public bool grabbed;
    public PhotonView photonView;

    // Read by the plug-in through reflection, under this exact name.
    private PhysGrabObject grabbedPhysGrabObject;

    private void Awake()
    {
        instance = this;
        photonView = GetComponent<PhotonView>();
    }

    public void GrabObject(PhysGrabObject grabObject)
    {
        grabbedPhysGrabObject = grabObject;
        grabbed = true;
    }

    public void ReleaseObject(int photonViewId, float disableTimer)
    {
        grabbedPhysGrabObject = null;
        grabbed = false;
    }
}

public class PhysGrabObject : MonoBehaviour
{
}

public class ItemEquippable : MonoBehaviour
{
    private bool equipped;

    public bool IsEquipped()
    {
        return equipped;
    }

    public void RequestEquip(int spot, int requestingViewId)
    {
        equipped = true;
    }

    public void RequestUnequip()
    {
        equipped = false;
    }
}
