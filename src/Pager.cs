/*
 * Positions an object between two named scene objects and manages a row of page-indicator toggles.
 * PositionBetween finds both objects by name and places this object at their midpoint on the axes
 * whose _effectAxis component is non-zero. It either sets the position outright or, in relative
 * mode, adds half their separation scaled by _relativeMult, and it runs on Start or from the
 * context menu. Pager clones toggle bullets from a prefab, grows or shrinks the row to a requested
 * count, and turns on only the bullet for the shown page.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PositionBetween : MonoBehaviour
{
    public string _leftObjectName;
    public string _rightObjectName;
    public Vector3 _effectAxis;
    public bool _relative;
    public Vector3 _relativeMult = Vector3.one;

    void Start()
    {
        Position();
    }

    [ContextMenu( "Position" )]
    void Position()
    {
        GameObject left = GameObject.Find( _leftObjectName );
        GameObject right = GameObject.Find( _rightObjectName );

        if( left != null && right != null )
        {
            Transform t = transform;
            Vector3 pos = Vector3.zero;

            if( _relative )
            {
                // In relative mode the offset is half the left-to-right vector; e.g. left at x 0
                // and right at x 10 add 5 to x each time Position runs.
                pos = ( ( right.transform.position - left.transform.position ) / 2.0f );
            }
            else
            {
                pos = ( ( right.transform.position - left.transform.position ) / 2.0f ) + left.transform.position;
            }

            if( _relative )
            {
                if( _effectAxis.x == 0.0f )
                {
                    pos.x = 0.0f;
                }

                if( _effectAxis.y == 0.0f )
                {
                    pos.y = 0.0f;
                }

                if( _effectAxis.z == 0.0f )
                {
                    pos.z = 0.0f;
                }

                pos = new Vector3( pos.x * _relativeMult.x, pos.y * _relativeMult.y, pos.z * _relativeMult.z );

                t.position += pos;
            }
            else
            {
                if( _effectAxis.x == 0.0f )
                {
                    pos.x = t.position.x;
                }

                if( _effectAxis.y == 0.0f )
                {
                    pos.y = t.position.y;
                }

                if( _effectAxis.z == 0.0f )
                {
                    pos.z = t.position.z;
                }

                t.position = pos;
            }
        }
    }
}

public class Pager : MonoBehaviour
{
    public Toggle _bulletPrefab;

    List<Toggle> _bullets = new List<Toggle>();

    public void AddBullet()
    {
        if( _bulletPrefab != null )
        {
            Toggle bullet = Instantiate( _bulletPrefab );
            bullet.gameObject.SetActive( true );
            // Passing false keeps the prefab's local layout under this parent.
            bullet.transform.SetParent( transform, false );
            _bullets.Add( bullet );
        }
    }

    public void RemoveBullet()
    {
        if( _bullets.Count > 0 )
        {
            // Removes the first bullet, and SetBulletNum calls this repeatedly until the count
            // matches.
            Toggle bullet = _bullets[0];
            _bullets.RemoveAt( 0 );
            Destroy( bullet.gameObject );
        }
    }

    public void SetBulletNum( int numBullets )
    {
        while( _bullets.Count < numBullets )
        {
            AddBullet();
        }

        while( _bullets.Count > numBullets )
        {
            RemoveBullet();
        }
    }

    public void Show( int index )
    {
        // Out-of-range indices are ignored and leave the current selection unchanged.
        if( index >= 0 && index < _bullets.Count )
        {
            for( int i = 0; i < _bullets.Count; i++ )
            {
                _bullets[i].isOn = i == index;
            }
        }
    }
}
