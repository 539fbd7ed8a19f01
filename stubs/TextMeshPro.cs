// Stand-in for TextMeshPro, the engine's text renderer. Plain: it draws nothing. TMP_SpriteAsset
// keeps its tables in the private fields that RenlaLin fills by reflection.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.TextCore;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_SpriteAsset : ScriptableObject
    {
        // Filled by reflection, as RenlaLin does.
#pragma warning disable CS0169, CS0649
        private string m_Version;
        private List<TMP_SpriteGlyph> m_SpriteGlyphTable;
        private List<TMP_SpriteCharacter> m_SpriteCharacterTable;
#pragma warning restore CS0169, CS0649
        private Dictionary<string, TMP_SpriteCharacter> characterLookup;

        public Texture spriteSheet;
        public Material material;
        public List<TMP_SpriteAsset> fallbackSpriteAssets;

        public void SortGlyphTable()
        {
            m_SpriteGlyphTable.Sort((left, right) => left.index.CompareTo(right.index));
        }

        /// <summary>
        /// Indexes the sprite characters by name, as sprite tags name them.
        /// </summary>
        public void UpdateLookupTables()
        {
            characterLookup = new Dictionary<string, TMP_SpriteCharacter>();

            foreach (TMP_SpriteCharacter character in m_SpriteCharacterTable)
            {
                characterLookup[character.name] = character;
            }
        }
    }

    public class TMP_SpriteGlyph
    {
        public TMP_SpriteGlyph(uint index, GlyphMetrics metrics, GlyphRect glyphRect, float scale, int atlasIndex)
        {
            this.index = index;
        }

        public uint index { get; }
    }

    public class TMP_SpriteCharacter
    {
        public TMP_SpriteCharacter(uint unicode, TMP_SpriteAsset spriteAsset, TMP_SpriteGlyph glyph)
        {
        }

        public string name { get; set; }
        public float scale { get; set; }
    }

    public class TMP_Text : Graphic
    {
        public bool richText { get; set; }
        public TMP_SpriteAsset spriteAsset { get; set; }
    }

    public class TMP_InputField : MonoBehaviour
    {
        public string text { get; set; }
        public TMP_Text textComponent { get; set; }
    }

    public static class ShaderUtilities
    {
        public static int ID_MainTex = 1;
    }
}
