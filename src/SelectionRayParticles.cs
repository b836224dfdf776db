/*
 * Points and sizes a selection ray sprite at a chosen prize, using the local position of the
 * prize's parent.
 */
using System;
using UnityEngine;

public class SelectionRayParticles : MonoBehaviour
{
    private const float ANGLE_ADJUSTMENT_FOR_RAY_WIDTH = 6;
    private const float ANGLE_ADJUSTMENT_FOR_PARTICLE_START_ROTATION = -90;
    private const float LENGTH_SCALE_MIN = 2f;
    private const float LENGTH_SCALE_MAX = 3f;

    public ParticleSystem _baseRay;
    public ParticleSystem _secondaryRay;
    public SpriteRenderer _baseRaySpite;

    public void SetUpSelectionRay(LightsSelectionPrize selectedPrize, float currentSpinSpeed, bool staticColors, bool leadingRay = false)
    {
        Vector3 localPoisition = selectedPrize.transform.parent.localPosition;

        // Distance of the prize's parent from its parent's origin: a local position of (3, 4)
        // gives 5, and so a sprite scale of (3.75, 2.5).
        float hypotenuse = (float)Math.Sqrt(Math.Pow(localPoisition.x, 2) + Math.Pow(localPoisition.y, 2));

        _baseRaySpite.transform.localScale = new Vector3(hypotenuse * 0.75f, hypotenuse / 2, 1);

        // Asin alone covers only -90 to 90 degrees, so the left half is mirrored: (3, 4) gives
        // 53.13, while (-3, 4) gives -53.13 - 180 = -233.13, which points the same way as 126.87.
        float zRot = (float)Math.Asin(localPoisition.y / hypotenuse);
        zRot = zRot * Mathf.Rad2Deg;

        if (localPoisition.x < 0)
        {
            zRot *= -1;
            zRot -= 180;
        }

        transform.localRotation = Quaternion.Euler(transform.localRotation.x, transform.localRotation.y, zRot);
        transform.position = selectedPrize.transform.position;

        if (!staticColors)
        {
            _baseRaySpite.color = selectedPrize._primaryRayColor;
        }

        // The leading ray keeps the prize's primary colour at 0.25 alpha, whatever staticColors
        // is.
        if(leadingRay)
        {
            _baseRaySpite.color = new Color(selectedPrize._primaryRayColor.r, selectedPrize._primaryRayColor.g, selectedPrize._primaryRayColor.b, 0.25f);
        }
    }    
}
