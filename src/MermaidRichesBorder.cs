/*
 * Lets any code start or stop every bubble emitter on the border through a static call. The target
 * is the instance that woke most recently, and its emitters are stopped at start.
 */
using UnityEngine;

public class MermaidRichesBorder : MonoBehaviour {

	private static MermaidRichesBorder _instance;
	[SerializeField] private ParticleSystem [] _bubbleEmitters;

	void Awake(){
		_instance = this;
		EmitBubbles (false);
	}

	public static void EmitBubbles(bool emit){
		for (int i = 0; i < _instance._bubbleEmitters.Length; ++i) {
			if( emit)   _instance._bubbleEmitters [i].Play ();
			else   _instance._bubbleEmitters [i].Stop ();
		}
	}


}
