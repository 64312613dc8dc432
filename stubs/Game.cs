// Stand-in for the game's own classes that Megafon reads: an object players grab, and a player's
// grabber. The host sets their fields as the game would. It is not the game.
using System.Collections.Generic;
using UnityEngine;

/// <summary>An object players can pick up: grabbed while anyone holds it, with the grabbers holding it.</summary>
public class PhysGrabObject : MonoBehaviour
{
    public bool grabbed;
    public List<PhysGrabber> playerGrabbing = new List<PhysGrabber>();
}

/// <summary>A player's grabber; isLocal for the player at this machine.</summary>
public class PhysGrabber : MonoBehaviour { public bool isLocal; }
