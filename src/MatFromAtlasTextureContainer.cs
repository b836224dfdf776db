/*
 * Points a material's texture property at one sprite's region of its atlas. SetSpriteTexture turns
 * the sprite's pixel rect into a normalised offset and scale. It stores both for display and
 * writes the texture, offset and scale to the material under _propertyName. The container asset
 * holds an array of these entries.
 */
using Sirenix.OdinInspector;
using UnityEngine;

[System.Serializable]
public class MatFromAtlasTexture {
    public Material _material;
    public Sprite _sprite; //select sprite from atlas
    public string _propertyName;

    [ReadOnly]
    public Vector2 _scale;//calculated in ui
    [ReadOnly]
    public Vector2 _offset;//calculated in ui


    public void SetSpriteTexture() {
        // Without both a sprite and a material the method does nothing, and the stored offset and
        // scale keep their old values.
        if (_sprite == null || _material == null) {
            return;
        }

        //calculate offset and scale
        Rect r = _sprite.rect;
        // For example, a 128x64 sprite at (256,0) in a 1024x512 atlas gives an offset of (0.25,0)
        // and a scale of (0.125,0.125).
        float x = r.x / _sprite.texture.width;
        float y = r.y / _sprite.texture.height;
        float width = r.width / _sprite.texture.width;
        float height = r.height / _sprite.texture.height;

        _offset = new Vector2(x, y);
        _scale = new Vector2(width, height);
        
        _material.SetTexture(_propertyName, _sprite.texture);
        _material.SetTextureOffset(_propertyName, new Vector2(x, y));
        _material.SetTextureScale(_propertyName, new Vector2(width, height));
    }
}

[CreateAssetMenu]//makes 1 per atlas
public class MatFromAtlasTextureContainer : ScriptableObject {
	[CustomContextMenu("Update Material Textures", "UpdateMaterialTextures")]

	public MatFromAtlasTexture[] entries;
	

}
