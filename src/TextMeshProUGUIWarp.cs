using UnityEngine;
using TMPro;
using System.Collections;
using UnityEngine.UI;

public class TextMeshProUGUIWarp : MonoBehaviour
{
    /// <summary>
    /// Default curve rises to 2 at a quarter and three quarters of the width and returns to 0 at
    /// the middle and both ends, giving two humps.
    /// </summary>
    public AnimationCurve VertexCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.25f, 2.0f), new Keyframe(0.5f, 0), new Keyframe(0.75f, 2.0f), new Keyframe(1, 0f));

    public float AngleMultiplier = 1.0f;
    public float SpeedMultiplier = 1.0f;
    public float CurveScale = 1.0f;

    //warp is now relative to the width of the text object width instead of the entire bounds of the text contents. 
    public bool curveBasedOnTextboxWidth = false;

    private TextMeshProUGUI _textComponent;

    //the curve scale is multiplied by 10 on start; existing setups rely on this, so it stays switchable.
    public bool timesByTenForSomeReasonOnStartButICantChangeItSoIDontMessUpExisting = true;

    void Awake()
    {
        _textComponent = gameObject.GetComponent<TextMeshProUGUI>();
    }

    void Start()
    {
        VertexCurve.preWrapMode = WrapMode.Once;
        VertexCurve.postWrapMode = WrapMode.Once;

        if (timesByTenForSomeReasonOnStartButICantChangeItSoIDontMessUpExisting)
        {
            // Applied once per Start, so an inspector value of 1 becomes 10 at runtime; values set
            // before Start are scaled, values set later are not.
            CurveScale *= 10;
        }
        
        StartCoroutine(AnimateVertexPositionsWarp(_textComponent));
    }

    private bool _firstTimeComplete = false;

    void OnDisable()
    {
        _firstTimeComplete = true;
    }

    void OnEnable()
    {
        // Start already launched the coroutine on first enable; this only restarts it after a
        // disable stopped it.
        if (_firstTimeComplete)
        {
            StartCoroutine(AnimateVertexPositionsWarp(_textComponent));
        }
    }

    /// <summary>
    /// The new curve is given the source's keys so that later edits to VertexCurve do not change
    /// the stored comparison curve.
    /// </summary>
    AnimationCurve CopyAnimationCurve(AnimationCurve curve)
    {
        AnimationCurve newCurve = new AnimationCurve();

        newCurve.keys = curve.keys;

        return newCurve;
    }

    //the curve is copied by its keys so that the stored old curve is a real copy
    //and not a reference to the one being edited.
    /// <summary>
    /// Callback to animate the vertex positions.
    /// </summary>
    /// <returns>The vertex positions warp.</returns>
    /// <param name="textComponent">Text component.</param>
    IEnumerator AnimateVertexPositionsWarp(TextMeshProUGUI textComponent)
    {
        textComponent.ForceMeshUpdate();

        var uiRenderer = textComponent.canvasRenderer;

        // Get the mesh of the text object we want to modify
        Mesh mesh = textComponent.textInfo.meshInfo[0].mesh;

        // Starting at 0 forces the first pass through the loop to build the mesh, unless
        // CurveScale itself is 0 and nothing else changed.
        float old_CurveScale = 0;
        AnimationCurve old_curve = CopyAnimationCurve(VertexCurve);

        while (true)
        {
            // Only the value of key 1 is compared, so edits to other keys alone do not trigger a
            // rebuild; the curve needs at least two keys or this indexes past the end.
            if (!textComponent.havePropertiesChanged && old_CurveScale == CurveScale && old_curve.keys[1].value == VertexCurve.keys[1].value)
            {
                yield return null;
                continue;
            }

            old_CurveScale = CurveScale;
            old_curve = CopyAnimationCurve(VertexCurve);

            // The mesh is regenerated flat with rendering off, so the warp is always applied to
            // fresh vertices and never stacks on the last frame's warp.
            textComponent.renderMode = TextRenderFlags.DontRender;
            textComponent.ForceMeshUpdate();

            TMP_TextInfo textInfo = textComponent.textInfo;
            int characterCount = textInfo.characterCount;

            // If No Characters then wait for some text to be added
            if (characterCount == 0)
            {
                // No yield here, so the next pass depends on the change check yielding; with empty
                // text it waits a frame there until properties or the curve change.
                continue;
            }

            // Only sub-mesh 0 is warped, so characters drawn from fallback fonts or sprites in
            // other sub-meshes keep their flat positions.
            Vector3[] vertices = textInfo.meshInfo[0].vertices;

            // Create Min and Max X Bounds. 

            // This is used as the reference of evaluation of the animation curve. If the textbox is wider than the textContent,
            // when the text is centered, it will fit on the curve a bit weird. 
            // by basing it off the bounds ONLY if the text content fits in the bounds you get predictable results.
            float boundsMinX;
            float boundsMaxX;

            if (curveBasedOnTextboxWidth)
            {
                boundsMinX = textComponent.rectTransform.rect.min.x;
                boundsMaxX = textComponent.rectTransform.rect.max.x;
            }
            else
            {
                boundsMinX = textComponent.bounds.min.x;
                boundsMaxX = textComponent.bounds.max.x;
            }
    


            //                             (4)--(3)
            // Last Character ----------    | \ /|
            // First Character -----------  |  (2)|
            //                 Base Line -- (0)\ |(1)
            //                               (5)-(6)
            //
            // X-min = min - 5.x 
            // X-max = max + 3.x
            //

            // Iterate through each character in the Text.
            for (int i = 0; i < characterCount; i++)
            {
                // Get the index of the first vertex of this character.
                int vertexIndex = textInfo.characterInfo[i].vertexIndex;

                // Invisible characters such as spaces have no quad of their own, so moving their
                // vertices would corrupt a neighbour's.
                if (!textInfo.characterInfo[i].isVisible)
                {
                    continue;
                }

                // the origin is moved to the center of the character and back afterwards,
                // otherwise the scale of each character would affect its position; giving really weird results.
                int vertIndex = textInfo.characterInfo[i].vertexIndex;

                // by default, this is the characters origin at the baseline. Update this to be the average of the two left 
                // vertices of the character, i.e. bottom left and top left. This way it makes the most sense when you rotate around
                // that center
                Vector3 offset = new Vector2((vertices[vertIndex + 0].x + vertices[vertIndex + 2].x) / 2, textInfo.characterInfo[i].baseLine);

                vertices[vertIndex + 0] += -offset;
                vertices[vertIndex + 1] += -offset;
                vertices[vertIndex + 2] += -offset;
                vertices[vertIndex + 3] += -offset;

                // Fraction across the bounds: with bounds -100 to 100 and a character centred at
                // 50, progress is 0.75. Equal bounds divide by zero.
                float progress = (offset.x - boundsMinX) / (boundsMaxX - boundsMinX);
                // The angle comes from a tiny forward step on the curve, a numerical slope taken
                // at this character's own point.
                float progressNext = progress + 0.0001f; // distance to check next point to directly infront for angle
                float newOffsetY = VertexCurve.Evaluate(progress) * CurveScale;
                float newOffsetXnext = VertexCurve.Evaluate(progressNext) * CurveScale;

                // for the rotation angle we need the next position on the curve at progressNext, 
                // so our rotation angle is in line with next character position.
                Vector3 direction = new Vector3(1,0,0); // the normal we are using for our dot production
                // the direction we are looking at to get the angle for, just the next character (in terms of progress
                // instead of normal x position.
                // you absolutely HAVE to use new offset Y to get the same scale back, we just cant use it before of course because we need to find the base point.
                Vector3 dirNextPos = new Vector3(progressNext * (boundsMaxX - boundsMinX) + boundsMinX, newOffsetXnext) - new Vector3(offset.x,newOffsetY);
                
                // Acos gives only 0 to 180 degrees; the cross product's sign below decides whether
                // the slope turns up or down.
                float dirAngleBeingRot = Mathf.Acos(Vector3.Dot(direction,dirNextPos.normalized))* Mathf.Rad2Deg;

                Vector3 cross = Vector3.Cross(direction, dirNextPos);

                float realAngle;

                if (cross.z > 0)
                {
                    realAngle = dirAngleBeingRot;
                }
                else
                {
                    // A downward slope becomes a clockwise angle: 30 degrees down becomes 330.
                    realAngle = 360f-dirAngleBeingRot;
                }

                // Rotation happens around the character's local origin and then the curve height
                // is added, before the offset is put back.
                Matrix4x4 matrix = Matrix4x4.TRS(new Vector3(0, newOffsetY, 0), Quaternion.Euler(0, 0, realAngle), Vector3.one);

                vertices[vertexIndex + 0] = matrix.MultiplyPoint3x4(vertices[vertexIndex + 0]);
                vertices[vertexIndex + 1] = matrix.MultiplyPoint3x4(vertices[vertexIndex + 1]);
                vertices[vertexIndex + 2] = matrix.MultiplyPoint3x4(vertices[vertexIndex + 2]);
                vertices[vertexIndex + 3] = matrix.MultiplyPoint3x4(vertices[vertexIndex + 3]);

                vertices[vertIndex + 0] += offset;
                vertices[vertIndex + 1] += offset;
                vertices[vertIndex + 2] += offset;
                vertices[vertIndex + 3] += offset;
            }

            // For each Text Sub Mesh, update the mesh and the CanvasRenderer.
            mesh.vertices = vertices;
            // UVs and colours are reassigned with the vertices so the mesh stays consistent after
            // ForceMeshUpdate rebuilt the buffers.
            mesh.uv = textInfo.meshInfo[0].uvs0;
            mesh.uv2 = textInfo.meshInfo[0].uvs2;
            mesh.colors32 = textInfo.meshInfo[0].colors32;

            mesh.RecalculateBounds();

            uiRenderer.SetMesh(mesh);

            // Re-checks about 40 times a second rather than every frame once a rebuild has
            // happened.
            yield return new WaitForSeconds(0.025f);
        }
    }
}
