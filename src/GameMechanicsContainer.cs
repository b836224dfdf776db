/*
 * Publishes the most recently awakened container through the static instance field.
 */
using UnityEngine;

public class GameMechanicsContainer : MonoBehaviour
{
    public static GameMechanicsContainer instance;

    private void Awake()
    {
        instance = this;
    }
}
