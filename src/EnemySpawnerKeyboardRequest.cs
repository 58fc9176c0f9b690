/*
 * An empty component that only requires an EnemyFactory on the same object.
 */
using UnityEngine;

[RequireComponent(typeof(EnemyFactory))]
public class EnemySpawnerKeyboardRequest : MonoBehaviour
{
}
