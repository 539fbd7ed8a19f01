/*
 * Loads a PNG strip of weather icons from disk and turns it into a runtime TextMeshPro sprite
 * asset, so weather can be drawn inline in terminal text. Initialize reads and checks the image
 * once, and BuildSpriteAsset crops each cell to its visible pixels and registers one named sprite
 * per icon. ApplyToTerminal attaches the asset to the terminal's text component, and GetTag maps a
 * weather name to a sprite tag. All state is static, and GetTag and ApplyToTerminal have no effect
 * until Initialize has succeeded and set available.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.TextCore;
using UnityEngine.UI;

namespace RenlaLin
{
    internal static class WeatherIconManager
    {
        /// <summary>
        /// The sheet is one row of eight 32-pixel square cells, which is why the expected size is
        /// 256 by 32; cell i spans x from 32*i to 32*i+31.
        /// </summary>
        private const int IconCellSize = 32;
        private const int IconCount = 8;

        private const int ExpectedWidth = 256;
        private const int ExpectedHeight = 32;

        // Display height per icon. The crop is dynamic, wide icons stay wider.
        private const float TargetIconHeight = 21f;
        private const float TargetBearingY = 16f; // Centers the icon against the "MOON" text line

        /// <summary>
        /// Sprite names by cell position, left to right. The icons on the sheet must appear in this
        /// order, and GetSpriteName returns exactly these names.
        /// </summary>
        private static readonly string[] IconNames = new string[]
        {
            "storm",
            "rain",
            "flood",
            "fog",
            "eclipse",
            "tornado",
            "meteor",
            "dust"
        };

        // Extra transparent space left in the sprite advance so STM/RAIN/FLD
        // keep regular spacing, while the visible icon position remains centered.
        private const float HorizontalPadding = 2.0f;

        private static Texture2D texture;
        private static TMP_SpriteAsset spriteAsset;
        private static Material spriteMaterial;

        /// <summary>
        /// initialized guards against loading twice. available becomes true only after the sheet
        /// has decoded, had the expected size and produced a sprite asset.
        /// </summary>
        private static bool initialized;
        private static bool available;

        internal static bool Available
        {
            get
            {
                return available;
            }
        }

        /// <summary>
        /// initialized is set before any check, so after a missing file, a bad image or a failed
        /// build, later calls return at once and icons stay unavailable for the session.
        /// </summary>
        internal static void Initialize(string path)
        {
            if (initialized)
            {
                return;
            }

            initialized = true;
            available = false;

            if (string.IsNullOrEmpty(path))
            {
                Plugin.Log.LogWarning("Weather icon path is empty.");
                return;
            }

            if (!File.Exists(path))
            {
                Plugin.Log.LogWarning(
                    "Weather icon sheet not found: " + path);

                return;
            }

            try
            {
                byte[] bytes =
                    File.ReadAllBytes(path);

                // Created at 2x2 because LoadImage resizes the texture to the image's real
                // dimensions.
                texture =
                    new Texture2D(
                        2,
                        2,
                        TextureFormat.RGBA32,
                        false);

                texture.name =
                    "BM_WeatherIcons_Texture";

                // Pixel-art mode.
                texture.filterMode =
                    FilterMode.Point;

                texture.wrapMode =
                    TextureWrapMode.Clamp;

                // The false argument keeps the texture readable, which the GetPixels32 call in
                // BuildSpriteAsset needs.
                bool loaded =
                    ImageConversion.LoadImage(
                        texture,
                        bytes,
                        false);

                if (!loaded)
                {
                    Plugin.Log.LogWarning(
                        "Unity could not decode weather_icons.png.");

                    return;
                }

                Plugin.Log.LogInfo(
                    "Weather icon texture loaded: " +
                    texture.width +
                    "x" +
                    texture.height);

                // The size is checked after decoding because the crop math assumes exactly eight
                // 32-pixel cells.
                if (texture.width != ExpectedWidth ||
                    texture.height != ExpectedHeight)
                {
                    Plugin.Log.LogWarning(
                        "weather_icons.png has wrong dimensions. Expected " +
                        ExpectedWidth +
                        "x" +
                        ExpectedHeight +
                        ", got " +
                        texture.width +
                        "x" +
                        texture.height +
                        ".");

                    return;
                }

                spriteAsset =
                    BuildSpriteAsset(texture);

                if (spriteAsset == null)
                {
                    Plugin.Log.LogWarning(
                        "Failed creating TMP weather sprite asset.");

                    return;
                }

                available = true;

                // Visible, high-priority readiness beacon.
                // Search BepInEx LogOutput.log for:
                // ### JALRERIX WEATHER ICONS READY ###
                Plugin.Log.LogWarning(
                    "### JALRERIX WEATHER ICONS READY ###");

                Plugin.Log.LogInfo(
                    "Loaded weather icon sheet: " +
                    path);
            }
            catch (Exception exception)
            {
                Plugin.Log.LogError(
                    "Failed loading weather icons: " +
                    exception);
            }
        }

        /// <summary>
        /// The glyph and character tables are assigned through their non-public fields, using lists
        /// that the loop below fills afterwards. The asset holds those same list objects, so adding
        /// to them after SetValue fills the asset. Any failure destroys the asset and returns null.
        /// </summary>
        private static TMP_SpriteAsset BuildSpriteAsset(
            Texture2D sourceTexture)
        {
            TMP_SpriteAsset asset =
                ScriptableObject.CreateInstance<TMP_SpriteAsset>();

            asset.name =
                "BM_WeatherIcons";

            try
            {
                FieldInfo versionField =
                    typeof(TMP_SpriteAsset).GetField(
                        "m_Version",
                        BindingFlags.Instance |
                        BindingFlags.NonPublic);

                FieldInfo glyphTableField =
                    typeof(TMP_SpriteAsset).GetField(
                        "m_SpriteGlyphTable",
                        BindingFlags.Instance |
                        BindingFlags.NonPublic);

                FieldInfo charTableField =
                    typeof(TMP_SpriteAsset).GetField(
                        "m_SpriteCharacterTable",
                        BindingFlags.Instance |
                        BindingFlags.NonPublic);

                // A missing version field is tolerated; the two table fields are required, and if
                // either is missing the asset is destroyed and null is returned.
                if (versionField != null)
                {
                    versionField.SetValue(
                        asset,
                        "1.1.0");
                }

                if (glyphTableField == null)
                {
                    Plugin.Log.LogError(
                        "TMP field m_SpriteGlyphTable was not found.");

                    UnityEngine.Object.Destroy(asset);
                    return null;
                }

                if (charTableField == null)
                {
                    Plugin.Log.LogError(
                        "TMP field m_SpriteCharacterTable was not found.");

                    UnityEngine.Object.Destroy(asset);
                    return null;
                }

                List<TMP_SpriteGlyph> glyphs =
                    new List<TMP_SpriteGlyph>();

                List<TMP_SpriteCharacter> characters =
                    new List<TMP_SpriteCharacter>();

                glyphTableField.SetValue(
                    asset,
                    glyphs);

                charTableField.SetValue(
                    asset,
                    characters);

                asset.spriteSheet =
                    sourceTexture;

                // Shader.Find returns null when the shader is not loaded, which stops the build.
                Shader shader =
                    Shader.Find("TextMeshPro/Sprite");

                if (shader == null)
                {
                    Plugin.Log.LogError(
                        "TextMeshPro/Sprite shader was not found.");

                    UnityEngine.Object.Destroy(asset);
                    return null;
                }

                spriteMaterial =
                    new Material(shader);

                spriteMaterial.name =
                    "BM_WeatherIcons_Material";

                spriteMaterial.SetTexture(
                    ShaderUtilities.ID_MainTex,
                    sourceTexture);

                asset.material =
                    spriteMaterial;

                Color32[] pixels =
                    sourceTexture.GetPixels32();
                for (int i = 0; i < IconCount; i++)
                {
                    GlyphRect rect =
                        GetTightGlyphRect(
                            sourceTexture,
                            pixels,
                            i);

                    // The aspect comes from the cropped rectangle and defaults to 1 when the
                    // height is zero.
                    float aspect =
                        1f;

                    if (rect.height > 0)
                    {
                        aspect =
                            (float)rect.width /
                            rect.height;
                    }

                    // Keep the visible icon compact, but preserve its native aspect ratio.
                    float displayHeight =
                        TargetIconHeight;

                    // Width follows the aspect at the fixed 21-unit height and is clamped to
                    // 9..24. A 20x24 crop gives 17.5 wide and a 19.5 advance, a 6x24 crop is
                    // raised to 9, and a 32x16 crop, which would be 42, is capped at 24.
                    float displayWidth =
                        displayHeight * aspect;

                    if (displayWidth < 9f)
                    {
                        displayWidth = 9f;
                    }

                    if (displayWidth > 24f)
                    {
                        displayWidth = 24f;
                    }

                    float advance =
                        displayWidth + HorizontalPadding;

                    GlyphMetrics metrics =
                        new GlyphMetrics(
                            displayWidth,
                            displayHeight,
                            0f,
                            TargetBearingY,
                            advance);

                    // The glyph index equals the cell index i, and the rect addresses the cropped
                    // area within the sheet.
                    TMP_SpriteGlyph glyph =
                        new TMP_SpriteGlyph(
                            (uint)i,
                            metrics,
                            rect,
                            1.0f,
                            0);

                    glyphs.Add(glyph);

                    // Each icon gets its own code point, 0xE000 plus the cell index, so cell 3
                    // gets 0xE003; tags still look sprites up by name.
                    uint unicode =
                        (uint)(0xE000 + i);

                    TMP_SpriteCharacter character =
                        new TMP_SpriteCharacter(
                            unicode,
                            asset,
                            glyph);

                    character.name =
                        IconNames[i];

                    character.scale =
                        1.0f;

                    characters.Add(character);

                    Plugin.Log.LogDebug(
                        "Weather icon " +
                        IconNames[i] +
                        " crop=" +
                        rect.x +
                        "," +
                        rect.y +
                        " " +
                        rect.width +
                        "x" +
                        rect.height +
                        " display=" +
                        displayWidth +
                        "x" +
                        displayHeight);
                }

                // Called after every glyph and character has been added, so TMP rebuilds the
                // lookups that sprite tags resolve against.
                asset.SortGlyphTable();
                asset.UpdateLookupTables();

                Plugin.Log.LogInfo(
                    "Created runtime TMP weather sprite asset with " +
                    characters.Count +
                    " icon(s).");

                return asset;
            }
            catch (Exception exception)
            {
                Plugin.Log.LogError(
                    "Failed building TMP weather sprite asset: " +
                    exception);

                UnityEngine.Object.Destroy(asset);
                return null;
            }
        }

        /// <summary>
        /// Finds the bounding box of the pixels with alpha above 16 in one cell, pads it by one
        /// pixel on each side within the cell, and returns it in sheet coordinates. For cell 2 (x
        /// 64..95), visible pixels spanning x 70..88 and y 5..26 give x 69, y 4, width 21 and
        /// height 24. A cell with no such pixel returns the full 32x32 cell.
        /// </summary>
        private static GlyphRect GetTightGlyphRect(
            Texture2D sourceTexture,
            Color32[] pixels,
            int iconIndex)
        {
            int cellX =
                iconIndex * IconCellSize;

            int cellRight =
                cellX + IconCellSize - 1;

            // Min and max start inverted, so the first visible pixel sets all four bounds.
            int minX =
                cellRight;

            int maxX =
                cellX;

            int minY =
                IconCellSize - 1;

            int maxY =
                0;

            bool foundVisiblePixel =
                false;

            for (int y = 0; y < IconCellSize; y++)
            {
                for (int x = cellX; x <= cellRight; x++)
                {
                    // GetPixels32 is row-major starting from the bottom row, so y counts rows
                    // upward from the bottom edge of the sheet.
                    int pixelIndex =
                        y * sourceTexture.width + x;

                    if (pixelIndex < 0 ||
                        pixelIndex >= pixels.Length)
                    {
                        continue;
                    }

                    Color32 color =
                        pixels[pixelIndex];

                    // The sheet contains semi-transparent dark backing shapes.
                    // Use a moderate alpha threshold to catch those, without
                    // including faint background noise.
                    if (color.a <= 16)
                    {
                        continue;
                    }

                    foundVisiblePixel =
                        true;

                    if (x < minX)
                    {
                        minX = x;
                    }

                    if (x > maxX)
                    {
                        maxX = x;
                    }

                    if (y < minY)
                    {
                        minY = y;
                    }

                    if (y > maxY)
                    {
                        maxY = y;
                    }
                }
            }

            // If nothing survived thresholding, fall back to the full cell.
            if (!foundVisiblePixel)
            {
                return new GlyphRect(
                    cellX,
                    0,
                    IconCellSize,
                    IconCellSize);
            }

            // One-pixel safety margin, clamped to the icon cell.
            minX = Mathf.Max(cellX, minX - 1);
            maxX = Mathf.Min(cellRight, maxX + 1);
            minY = Mathf.Max(0, minY - 1);
            maxY = Mathf.Min(IconCellSize - 1, maxY + 1);

            int width =
                maxX - minX + 1;

            int height =
                maxY - minY + 1;

            return new GlyphRect(
                minX,
                minY,
                width,
                height);
        }
        /// <summary>
        /// Needs a successful Initialize and a terminal with a text component. The asset becomes
        /// the text's sprite asset when none is set; otherwise it is added to the existing asset's
        /// fallback list, and the Contains check stops repeated calls from adding duplicates. Rich
        /// text is forced on because the icons are drawn through sprite tags.
        /// </summary>
        internal static void ApplyToTerminal(Terminal terminal)
        {
            if (
                !available ||
                spriteAsset == null ||
                terminal == null ||
                terminal.screenText == null ||
                terminal.screenText.textComponent == null)
            {
                return;
            }

            TMP_Text text =
                terminal.screenText.textComponent;

            text.richText =
                true;

            if (text.spriteAsset == null)
            {
                text.spriteAsset =
                    spriteAsset;

                Plugin.Log.LogInfo(
                    "JALRERIX weather sprite asset assigned directly to terminal TMP.");
            }
            else if (text.spriteAsset != spriteAsset)
            {
                if (text.spriteAsset.fallbackSpriteAssets == null)
                {
                    text.spriteAsset.fallbackSpriteAssets =
                        new List<TMP_SpriteAsset>();
                }

                if (!text.spriteAsset.fallbackSpriteAssets.Contains(
                    spriteAsset))
                {
                    text.spriteAsset.fallbackSpriteAssets.Add(
                        spriteAsset);

                    Plugin.Log.LogInfo(
                        "JALRERIX weather sprite asset added as terminal TMP fallback.");
                }
            }

            // Marking vertices and layout dirty makes TMP rebuild the current text with the new
            // sprites.
            text.SetVerticesDirty();
            text.SetLayoutDirty();
        }

        /// <summary>
        /// Returns a name-based sprite tag, or null when icons are unavailable or the weather has
        /// no icon, in which case FormatWeatherForRow prints a short text code instead.
        /// </summary>
        internal static string GetTag(string weatherName)
        {
            if (!available)
            {
                return null;
            }

            string spriteName =
                GetSpriteName(weatherName);

            if (string.IsNullOrEmpty(spriteName))
            {
                return null;
            }

            // Do NOT explicitly set the sprite scale. TMP can interpret scale values
            // in different ways depending on the Unity/TMP build. The metrics and
            // renderer controls size instead.
            return
                "<sprite name=\"" +
                spriteName +
                "\">";
        }

        /// <summary>
        /// Accepts both the adjective and the noun form after trimming and lowercasing; 'none' and
        /// unrecognized names return null.
        /// </summary>
        private static string GetSpriteName(string weatherName)
        {
            if (string.IsNullOrWhiteSpace(weatherName))
            {
                return null;
            }

            string normalized =
                weatherName.Trim().ToLowerInvariant();

            switch (normalized)
            {
                case "stormy":
                case "storm":
                    return "storm";

                case "rainy":
                case "rain":
                    return "rain";

                case "flooded":
                case "flood":
                    return "flood";

                case "foggy":
                case "fog":
                    return "fog";

                case "eclipsed":
                case "eclipse":
                    return "eclipse";

                case "tornado":
                case "torn":
                    return "tornado";

                case "meteor shower":
                case "meteorshower":
                case "meteor":
                    return "meteor";

                case "dust clouds":
                case "dustclouds":
                case "dust":
                    return "dust";

                case "none":
                    return null;
            }

            return null;
        }
    }
}
