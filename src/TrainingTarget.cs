/*
 * Gameboard item type that adds nothing to GameboardItem.
 */
using UnityEngine;

public class TrainingTarget : GameboardItem 
{
}
