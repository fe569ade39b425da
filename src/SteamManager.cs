using UnityEngine;

#if BC_STEAMWORKS
using Steamworks;
#endif

[DisallowMultipleComponent]
class SteamManager : MonoBehaviour
{
}
