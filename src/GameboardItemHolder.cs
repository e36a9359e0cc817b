using UnityEngine;

/// <summary>
/// An object that holds board items, such as a pill holding its two halves.
/// </summary>
public class GameboardItemHolder : MonoBehaviour
{
}
