// Stand-in for Unity's engine (UnityEngine.U2D): SpriteAtlas, hands out a blank placeholder sprite of the asked name.
using System.Collections.Generic;

namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        private Dictionary<string, Sprite> m_Sprites = new Dictionary<string, Sprite>();

        public int spriteCount { get { return m_Sprites.Count; } }

        public Sprite GetSprite(string name)
        {
            Sprite sprite;
            if (!m_Sprites.TryGetValue(name, out sprite) || sprite == null)
            {
                sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f));
                sprite.name = name;
                m_Sprites[name] = sprite;
            }
            return sprite;
        }
    }
}
