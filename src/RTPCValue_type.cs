/*
 * Integer codes for the scope an RTPC value belongs to.
 */
using UnityEngine;

public enum RTPCValue_type : int
{
	RTPCValue_Default = 0,
	RTPCValue_Global = 1,
	RTPCValue_GameObject = 2,
	RTPCValue_PlayingID = 3,
	RTPCValue_Unavailable = 4,
}
