using UnityEngine;

/// <summary>
/// Empty base type shared by interface scripts.
/// </summary>
public class InterfaceBase : MonoBehaviour
{

}
