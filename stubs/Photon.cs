/*
 * Stand-in for Photon's network view: only its id, which the plug-in sends with an equip request.
 */
using UnityEngine;

namespace Photon.Pun
{
    public class PhotonView : MonoBehaviour
    {
        public int ViewID { get; set; }
    }
}
