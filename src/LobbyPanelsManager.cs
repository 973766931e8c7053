/*
 * Empty component; LobbyUIController keeps one in its panels field.
 */
using UnityEngine;

public class LobbyPanelsManager : MonoBehaviour
{
}
