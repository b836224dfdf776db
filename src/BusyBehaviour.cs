/*
 * Three ways to handle something that arrives while busy: queue it, force it to show, or throw it
 * away.
 */
using UnityEngine;
using System.Collections;

public enum BusyBehaviour : int
{
    Queue,      
    ForceShow,      
    ThrowAway       
}
