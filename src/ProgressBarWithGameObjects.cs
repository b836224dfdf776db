/*
 * Shows progress as a row of GameObjects, with the first _activatedObjects of them active. The
 * count grows either instantly or through a coroutine that adds one part per _easeTime after an
 * optional delay. Each step syncs visibility and plays a tick sound.
 */
using UnityEngine;
using System.Collections;

public sealed class ProgressBarWithGameObjects : MonoBehaviour
{
    public float _easeTime = 0.5f;
    public float _delay = 0.0f;
 
    public GameObject[] _parts;
    public FCSoundClip[] _tickSounds;

    public int _activatedObjects { get; private set; }
    int _partsCnt;

    void Awake()
    {
        _partsCnt = _parts.Length;

        for( int i = 0; i < _partsCnt; i++ )
        {
            _parts[i].SetActive( false );
        }
    }

    public bool IsFull()
    {
        return this._activatedObjects >= this._partsCnt;
    }

    public GameObject GetNextObjectToFill( int mod )
    {
        // mod looks ahead from the current count, clamped to the last part; e.g. 5 parts, 3 active
        // and mod 4 return index 4.
        var idx = Mathf.Min( this._partsCnt - 1, this._activatedObjects + mod );
        return this._parts[idx];
    }

    public void UpdateViewInstant( int cnt, bool playSounds, bool reset )
    {
        if( reset )
            this._activatedObjects = 0;

        // The count is not clamped here, so it can exceed the number of parts, and SyncView then
        // simply shows every part.
        this._activatedObjects += cnt;
        this.SyncView();
        FC.Debug.Log( "ProgressBarWithGOs.UpdateViewInstant: new objects=" + cnt + ", _activatedObjects=" + _activatedObjects );

        if( playSounds )
        {
            int sndCnt = this._tickSounds.Length;
            if( sndCnt > 0 )
                AudioPlayer.instance.PlaySoundEffect( this._tickSounds[this._activatedObjects % sndCnt] );
        }
    }

    public void UpdateViewAnimated( int cnt, float overrideDelay )
    {
        if( cnt > 0 )
        {
            float timePerObject = this._easeTime;
            StartCoroutine( this.AnimateViewCor( cnt, timePerObject, overrideDelay > 0.0f ? overrideDelay : _delay ) );
        }
    }

    IEnumerator AnimateViewCor( int totalObjects, float timePerObject, float delay )
    {
        if( delay > 0.0f )
        {
            yield return new WaitForSeconds( delay );
        }

        for( int i = 0; i < totalObjects; ++i )
        {
            this._activatedObjects += 1;

            this.SyncView();
            if( this._tickSounds.Length > 0 )
                AudioPlayer.instance.PlaySoundEffect( this._tickSounds[i % this._tickSounds.Length] );

            // No wait follows the last step, so the coroutine ends right after the final part
            // appears.
            if( i + 1 < totalObjects )
                yield return new WaitForSeconds( timePerObject );
        }
    }

    void SyncView()
    {
        for( int i = 0; i < this._parts.Length; i++ )
        {
            this._parts[i].SetActive( i < this._activatedObjects );
        }
    }

    public override string ToString()
    {
        return this._activatedObjects.ToString( "N0" ) + "/" + this._partsCnt.ToString( "N0" );
    }
}
