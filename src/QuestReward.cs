/*
 * A MonoBehaviour whose Start and Update methods are empty.
 */
using UnityEngine;

public class QuestReward : MonoBehaviour
{
    void Start()
    {
    }

    void Update ()
    {
    }
}
